/*
 * Hosts a method widget inside a popup-style user control. The constructor loads an icon from the
 * device package and subscribes to language changes. LaunchMethodWidget looks up a method widget
 * definition by name, has the device's control factory build the widget in online or offline mode,
 * places it in popupContent, starts it and sets a localized title. When the widget reports that
 * its method finished, the overlay raises CloseMethodOverlayClicked so its owner can close it, and
 * Dispose detaches both handlers and empties the content host.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using uDPI.Observable;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using uDPI.Common;
using uDPI.Localization;
using uDPI.Exceptions;
using uDPI.Core;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    public partial class MethodOverlay : UserControl, IDisposable
    {
        #region Member Declaration        
        /// <summary>
        /// Backing delegate for the explicit event accessors; OnMethodFinish invokes it directly.
        /// </summary>
        private CloseMethodOverlayEventHandler _CloseMethodOverlayClicked = null;
        private IClientDevice _Device = null;
        private ILogger Logger = null;
        #endregion

        #region Properties
        public IDPIContainer _Container { get; set; }
        #endregion

        #region Events
        public event CloseMethodOverlayEventHandler CloseMethodOverlayClicked
        {
            add { this._CloseMethodOverlayClicked += value; }
            remove { this._CloseMethodOverlayClicked -= value; }
        }
        #endregion

        #region Constructors
        public MethodOverlay(IClientDevice device, ILogger log)
        {
            InitializeComponent();

            _Device = device;
            // Logger must be assigned before SetIcon runs, because SetIcon logs when the device or
            // the stream is unavailable.
            Logger = log;
            this.SetIcon(@"SD_1_Device.ico");
            this._Device.ResourceProvider.LanguageChanged += new LanguageChangedDelegate(this.OnLanguageChanged);
        }
        #endregion

        #region Public Member Functions
        private void OnLanguageChanged(string culture)
        {
            return;
        }
        protected void SetIcon(string fileName)
        {
            if (_Device == null || _Device.Package == null)
            {
                Logger.Error("MethodOverlay::SetIcon: Failed to initialize Icon. Invalid device Icon");
                return;
            }
            // The stream may be null, which is logged below instead of throwing.
            using (Stream stream = _Device.Package.GetFileStream(fileName))
            {
                if (stream != null)
                {
                    // BitmapCacheOption.OnLoad decodes the whole image now, so the image stays
                    // usable after the using block closes the stream.
                    imgIcon.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                    return;
                }
                Logger.Error($"OverlayPopup::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {fileName}");
            }
        }
        public void LaunchMethodWidget(string widgetName, string mode)
        {
            // Each dependency used below is checked up front; any missing one is logged and the
            // launch is abandoned with no widget shown.
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                Logger.Error($"MethodOverlayWidget :: LaunchMethodWidget : Failed to launch method widget for {widgetName}. Device or Configuration is Null");
                return;
            }
            MethodWidgetDefinition definition = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;
            if (definition == null)
            {
                Logger.Error($"MethodOverlayWidget :: LaunchMethodWidget : Failed to create MethodWidgetDefinition.");
                return;
            }
            // Only the exact, case-sensitive string "Online" selects online mode; for example
            // "online" or null both give Offline.
            OperationMode opMode = mode == "Online"? OperationMode.Online : OperationMode.Offline;
            MethodWidget widget = _Device.ControlFactory.CreateWidget(_Device, definition, opMode) as MethodWidget;
            if (widget == null)
            {
                Logger.Error($"MethodOverlayWidget :: LaunchMethodWidget : Failed to create method widget.");
                return;
            }
            // This subscription links the widget's finish signal to CloseMethodOverlayClicked
            // through OnMethodFinish; Dispose removes it.
            widget.FinishMethodClicked += new OverlayFinishMethodEventHandler(this.OnMethodFinish);
            widget.Logger = this.Logger;
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            this.popupContent.Content = widget;
            widget.Launch();
            widget.ActivateWidget();
            // The definition label is passed to SetTitle, which treats it as a resource key when a
            // provider exists and otherwise shows it unchanged.
            this.SetTitle(definition.Label);
        }
        private void SetTitle(string title)
        {
            if (_Device != null && _Device.ResourceProvider != null)
                this.txtTitle.Text = this._Device.ResourceProvider.GetString(title);
            else
                this.txtTitle.Text = title;
        }
        #endregion

        #region Event Handling
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            // Forwards only the sender to subscribers; the current page is not passed on. The null
            // check skips the call when nobody subscribed.
            if (this._CloseMethodOverlayClicked != null)
                this._CloseMethodOverlayClicked(sender);
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            // Releases the widget and handlers first, then forces a garbage collection.
            this.Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }
        private void Dispose(bool isDisposable)
        {
            if (!isDisposable)
                return;
            // A hosted widget is always unsubscribed, but it is disposed only when its Controller
            // is non-null.
            if (this.popupContent.Content is MethodWidget)
            {
                MethodWidget widget = this.popupContent.Content as MethodWidget;
                if (widget != null)
                {
                    // A newly created delegate still removes the earlier handler, because
                    // delegates compare equal by target and method.
                    widget.FinishMethodClicked -= new OverlayFinishMethodEventHandler(this.OnMethodFinish);
                    if (widget.Controller != null)
                    {
                        widget.Dispose();
                        widget = null;
                    }
                }
            }
            // Unsubscribing drops the resource provider's reference to this overlay.
            if (this._Device != null && this._Device.ResourceProvider != null)
                this._Device.ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(this.OnLanguageChanged);
            if (this.popupContent != null)
                this.popupContent.Content =null;
        }
        #endregion
    }
}
