using System;
using DeviceSD1.Controls;
using uDPI;

namespace DeviceSD1.Controls
{
    public interface IDeviceUIView : IDisposable
    {
        /// <summary>
        /// Initializes the view for the given menu.
        /// </summary>
        /// <param name="menuName"></param>
        /// <returns></returns>
        bool Initialize(string menuName);
       /// <summary>
       /// Handles online state change.
       /// </summary>
       /// <param name="state"></param>
        void OnOnlineStateChanged(bool state);
        /// <summary>
        /// Refreshes the view.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Prepares the view to be released.
        /// </summary>
        bool PrepareToRelease();

        event CloseEventDelegate Close;
    }
}
