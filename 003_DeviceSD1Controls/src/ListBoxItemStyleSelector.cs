using System.Windows;
using System.Windows.Controls;

namespace DeviceSD1.Controls
{
    public class ListBoxItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Get and sets the default select style
        /// </summary>
        public Style DefaultStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the current device item style
        /// </summary>
        private Style CurrentDeviceItemStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the data item
        /// </summary>
        public EnumDataItem DataItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the owner list
        /// </summary>
        public ListBox List
        {
            get;
            set;
        }

        /// <summary>
        /// Overrides the select style
        /// </summary>
        /// <param name="item">the item object</param>
        /// <param name="container">the container for the item</param>
        /// <returns>the style for the item</returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (null != DataItem && !DataItem.IsHot)
            {
                DefaultStyle = List.FindResource("DefaultItemStyle") as Style;
                return DefaultStyle;
            }

            CurrentDeviceItemStyle = List.FindResource("ComboBoxItemStyle") as Style;
            return CurrentDeviceItemStyle;
        }
    }
}
