// Stand-in for the uDPI framework's core enums (uDPI.Core), written from how the project calls them.
namespace uDPI.Core
{
    /// <summary>Priority of a device request; the project spells High both as High and HIGH.</summary>
    public enum Priorities { Low, Normal, High, Highest, DeviceConfig, HostService, HIGH = High }
}
