using DeviceSD1.Controls;
using System.Windows.Controls;
namespace DeviceSD1.Controls
{
    /// <summary>
    /// Defines an event type with selection changed arguments
    /// </summary>
    public delegate void SelectionChangedDelegate(object sender, SelectionChangedEventArgs e);
}
