using DeviceSD1.Controls;

namespace DeviceSD1.Controls
{
    /// <summary>  
    /// Defines an event type overlay finish arguments  
    /// </summary>  
    public delegate void OverlayFinishMethodEventHandler(object sender, uDPI.UI.IMethodPage currentPage);
}
