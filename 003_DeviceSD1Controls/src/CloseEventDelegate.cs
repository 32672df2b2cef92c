using DeviceSD1.Controls;
namespace DeviceSD1.Controls
{
    /// <summary>
    /// Represents the method that will handle close event.
    /// </summary>
    public delegate void CloseEventDelegate();

    /// <summary>
    /// Defines an event type with close overlay arguments
    /// </summary>
    public delegate void CloseOverlayEventHandler(object sender);

    /// <summary>
    /// Defines an event type with close overlay of method 
    /// </summary>
    public delegate void CloseMethodOverlayEventHandler(object sender);
}
