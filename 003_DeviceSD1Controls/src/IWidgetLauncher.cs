using System;
using DeviceSD1.Controls;
using uDPI.Device;

namespace DeviceSD1.Controls
{
    public interface IWidgetLauncher : IDisposable
    {
        /// <summary>
        /// Gets/sets Device Object.
        /// </summary>
        IClientDevice Device { get; set; }

        /// <summary>
        /// Launches the widget.
        /// </summary>
        /// <param name="widgetName"> </param>
        /// <param name="mode"></param>
        void Launch(String widgetName, String mode);

        /// <summary>
        ///  Remove Active widget
        /// </summary>
        /// <param name="widgetName"></param>
        void Remove(string widgetName);
        /// <summary>
        /// Removes all widgets.
        /// </summary>
        void RemoveAll();
    }
}
