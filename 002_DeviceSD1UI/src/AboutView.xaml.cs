/*
 * Shows a device name and version, read from the device's resource provider, and lets its host
 * close it. Initialize fills both labels through ApplyLabel. OnCancel raises the Close event to
 * whoever subscribed. Dispose releases the image element's source. The online-state, refresh and
 * release callbacks of IDeviceUIView do no work here.
 */
using DeviceSD1.Controls;
using System;
using System.Windows.Controls;
using uDPI.Device;
using uDPI.Log;

namespace DeviceSD1.UI
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl, IDeviceUIView, IDisposable
    {
        #region Event Handler
        /// <summary>
        /// Subscriptions are kept in the private _OnClose delegate, which OnCancel invokes with no
        /// arguments.
        /// </summary>
        public event CloseEventDelegate Close { add { _OnClose += value; } remove { _OnClose -= value; } }
        #endregion

        #region Private members
        private String _InvokeId = String.Empty;
        private ILogger _Log;
        private IClientDevice _Device;
        #endregion

        #region Events
        private CloseEventDelegate _OnClose;
        #endregion
        /// <summary>
        /// The device must be set before Initialize is called, because ApplyLabel reads its
        /// ResourceProvider.
        /// </summary>
        public AboutView(IClientDevice device, ILogger log)
        {
            InitializeComponent();
            _Log = log;
            _Device = device;
        }
        #region Public Methods

        /// <summary>
        /// Initial the AboutView
        /// </summary>
        /// <param name="menuName">menu name</param>
        /// <returns>if everything is success, return true, otherwise, return false</returns>
        public Boolean Initialize(String menuName)
        {
            Boolean result = false;
            #region Apply label
            // A false result is logged with both resource keys named and is then returned to the
            // caller.
            result = ApplyLabel();
            if (!result)
            {
                _Log.Error(String.Format("AboutView::Initialize: Failed to initialize About View, failed to get string for {0} and {1}", "res_DeviceName", "res_Version"), LogType.VerboseLog);
                return result;
            }
            #endregion
            return result;
        }

        private Boolean ApplyLabel()
        {
            // Whatever GetString returns is shown as it is, and this method reports true in every
            // case.
            deviceName.Text = _Device.ResourceProvider.GetString("res_DeviceName");
            version.Text = _Device.ResourceProvider.GetString("res_Version");
            return true;
        }

        #region IDeviceUIView Members

        public void OnOnlineStateChanged(Boolean state)
        {
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Returns true unconditionally, so this view never holds up its own release.
        /// </summary>
        public bool PrepareToRelease()
        {
            return true;
        }
        #endregion
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Work is done only when the flag is true. The image's source is cleared before the field
        /// is nulled, so the element no longer holds the picture.
        /// </summary>
        protected void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                if (null != image)
                {
                    if (null != image.Source)
                    {
                        image.Source = null;
                    }
                    image = null;
                }
            }
        }
        #endregion

        #region Event
        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // The null check avoids invoking a delegate with no subscribers, which would throw.
            if (null != _OnClose)
            {
                _OnClose();
            }
        }
        #endregion
    }
}
