/*
 * Hosts Windows Forms controls in WPF: the host of the chart's toolbar and viewer in MultilineChart.
 */
using System.Windows.Forms.Integration;

namespace DeviceSD1.Controls
{
    public class WindowsFormsHostExtended : WindowsFormsHost
    {
    }
}
