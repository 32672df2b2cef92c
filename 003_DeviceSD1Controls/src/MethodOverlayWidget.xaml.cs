/*
 * Hosts a method widget inside an overlay and turns its finish into a close request. The
 * constructor loads the overlay icon from the device package. LaunchMethodWidget resolves a
 * MethodWidgetDefinition by name, builds the widget through the device control factory in Online
 * or Offline mode, places it in popupContent, launches it and sets a localized title. When the
 * widget reports finish, CloseMethodOverlayClicked is raised for the owner; Dispose detaches the
 * widget and releases it.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using uDPI.Localization;
using uDPI.UI;
using uDPI.Device;
using uDPI.Log;
using uDPI.Common;
using System.Windows.Media.Imaging;
using System.IO;

namespace DeviceSD1.Controls
{
    public partial class MethodOverlayWidget : UserControl
    {
        #region Attributes
        /// <summary>
        /// Backing delegate for the explicit CloseMethodOverlayClicked event; OnMethodFinish
        /// invokes it.
        /// </summary>
        private CloseMethodOverlayEventHandler _CloseMethodOverlayClicked;
        private IClientDevice _Device;
        private ILogger Logger;
        #endregion

        #region Properties
        public uDPI.Core.IDPIContainer _Container { get; set; }

        public event CloseMethodOverlayEventHandler CloseMethodOverlayClicked
        {
            add { this._CloseMethodOverlayClicked += value; }
            remove { this._CloseMethodOverlayClicked -= value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The logger has to be supplied, because SetIcon already logs through it when the device
        /// or icon stream is missing.
        /// </summary>
        public MethodOverlayWidget(IClientDevice device, ILogger log)
        {
            InitializeComponent();
            _Device = device;
            Logger = log;
            SetIcon("devicesmall.ico");
        }
        #endregion

        #region Methods
        protected void SetIcon(string fileName)
        {
            if (_Device == null || _Device.Package == null)
            {
                Logger.Error(string.Format("OverlayPopup :: GetImageSource : Failed to load Image Source {0}. Device is Null", fileName));
                return;
            }
            // The using block disposes the stream on every path, including when the stream is null
            // and only the error is logged.
            using (Stream stream = this._Device.Package.GetFileStream(fileName))
            {
                if (stream != null)
                {
                    this.imgIcon.Source = BitmapFrame.Create(stream);
                    stream.Close();
                    return;
                }
                Logger.Error(string.Format("OverlayPopup::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
            }
        }


        public void LaunchMethodWidget(string widgetName, string mode)
        {
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                Logger.Error(string.Format("MethodOverlayWidget :: LaunchMethodWidget : Failed to launch method widget for {0}. Device or Configuration is Null", widgetName));
                return;
            }
            MethodWidgetDefinition definition = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;
            if (definition == null)
            {
                Logger.Error("MethodOverlayWidget :: LaunchMethodWidget : Failed to create MethodWidgetDefinition.");
                return;
            }

            // Any mode text other than exactly "Online" selects Offline; for example "online"
            // gives Offline.
            OperationMode operationMode = mode == "Online" ? OperationMode.Online : OperationMode.Offline;
            MethodWidget methodWidget = _Device.ControlFactory.CreateWidget(_Device, definition, operationMode) as MethodWidget;
            if (methodWidget == null)
            {
                Logger.Error("MethodOverlayWidget :: LaunchMethodWidget : Failed to create method widget.");
                return;
            }
            // The finish handler is attached before Launch, so a finish raised during launch still
            // reaches the overlay. Dispose removes this handler.
            methodWidget.FinishMethodClicked += OnMethodFinish;
            methodWidget.Logger = Logger;
            methodWidget.WidgetName = widgetName;
            methodWidget.EnableCloseWidget = true;
            // The widget is placed in the overlay before Launch runs.
            this.popupContent.Content = methodWidget;
            methodWidget.Launch();
            SetTitle(definition.Label);
        }

        private void SetTitle(string title)
        {
            if (this._Device != null && this._Device.ResourceProvider != null)
            {
                // The label is treated as a resource key; without a resource provider the key
                // itself is shown.
                this.txtTitle.Text = this._Device.ResourceProvider.GetString(title);
            }
            else
            {
                this.txtTitle.Text = title;
            }
        }

        /// <summary>
        /// Releases the hosted widget, then forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        private void Dispose(bool isDisposable)
        {
            if (!isDisposable)
            {
                return;
            }
            // The finish handler is always removed, but the widget is disposed only when it has a
            // controller. The content is cleared in both cases.
            if(this.popupContent.Content is MethodWidget)
            {
                MethodWidget methodWidget = this.popupContent.Content as MethodWidget;
                if(methodWidget != null)
                {
                    methodWidget.FinishMethodClicked -= OnMethodFinish;
                    if(methodWidget.Controller != null)
                    {
                        methodWidget.Dispose();
                        methodWidget = null;
                    }
                }
            }
            if (this.popupContent != null)
            {
                this.popupContent.Content = null;
            }
        }

        /// <summary>
        /// Forwards the finish to the overlay's subscribers with the method widget as sender;
        /// currentPage is not passed on.
        /// </summary>
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            _CloseMethodOverlayClicked(sender);
        }
        #endregion
    }
}
