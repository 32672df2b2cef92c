/*
 * Converter that yields true when the bound TreeViewItem is the last item of its parent
 * ItemsControl, found by comparing its container index with the item count.
 */
namespace DeviceSD1.Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class TreeViewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(item);
            return ic.ItemContainerGenerator.IndexFromContainer(item) == ic.Items.Count - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always yields false.
            return false;
        }
    }
}
