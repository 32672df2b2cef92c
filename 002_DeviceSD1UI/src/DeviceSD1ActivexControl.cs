/*
 * Hosts a WPF device view inside a COM-visible WinForms control that a frame application drives
 * through IDtmActiveXControl. Init connects the control to the DTM through a UIDeviceModel and
 * asks the DTM which menu to show. The model then builds the view on this thread's dispatcher, and
 * the view is docked into the panel. The view's Close event goes back to the frame container as a
 * close request. PrepareToRelease unloads the device before telling the DTM the control is
 * released, and it and Dispose rely on the model that Init creates.
 */
using Jigfdt.Fdt100;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows;

using System.Runtime.Remoting;
using System.Windows.Interop;
using System.Windows.Threading;

using DeviceSD1.Controls;

using uDTMBase.Common;
using uDTMBase.DeviceDtm.DeviceDtmModel;
using uDTMBase.DeviceDtm.DeviceModel;
using uDTM.Common;
using uDTM.Core;

using uDPI.Common;
using uDPI.Log;
using uDPI.Util;


namespace DeviceSD1.UI
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients reach the control only
    /// through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("7cb997d0-06fe-4234-920d-75d92b6ed3d7")]
    [ProgId("TalvoTix-DeviceSD1.UI.V10")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceSD1ActivexControl : UserControl, Jigfdt.Fdt100.IDtmActiveXControl
    {
        private DTMUIElementHost _ElementHost;

        protected IDeviceUIView _View;

        /// <summary>
        /// Given by the frame at Init; it names this control in the close request and in the
        /// release notice to the DTM.
        /// </summary>
        private string _InvokeID;

        private IUDtmUIConnector _DtmUIConnector;

        protected ILogger _Log;

        private DtmInfo _DtmInfo;

        /// <summary>
        /// Filled by OnActiveXInit and used only by OnClose to ask the frame to close this control.
        /// </summary>
        private IFdtContainer _FdtContainer;

        private UIDeviceModel _UIDeviceModel;

        private OperationMode _OperationMode;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel;

        public DeviceSD1ActivexControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when every check passes and the model reports the view was built; an
        /// early failure returns false before the dispatcher loop starts.
        /// </summary>
        public bool Init(string invokeId, string functionCall, IDtm dtm)
        {
            bool result = false;
            _DtmUIConnector = dtm as IUDtmUIConnector;
            _InvokeID = invokeId;

            _UIDeviceModel = new UIDeviceModel(_DtmUIConnector);
            _Log = _UIDeviceModel.InitializeLogger();
            if (_Log == null)
            {
                return result;
            }

            if (dtm == null)
            {
                _Log.Error("DeviceSD1ActivexControl::Init: IDtm is null");
                return result;
            }

            if (!(dtm is IUDtmUIConnector))
            {
                _Log.Error("DeviceSD1ActivexControl::Init: IDtm is not type of IUDtmUIConnector");
                return result;
            }

            // As an out argument this value is always replaced by what OnActiveXInit assigns.
            int mode = 2;
            IUDtmBOConnector dtmBOConnector = _UIDeviceModel.GetDtmBOConnector();
            string menu = _DtmUIConnector.OnActiveXInit(invokeId, functionCall, dtmBOConnector, out _FdtContainer, out mode);

            // validate the menu to be shown.
            if (string.IsNullOrEmpty(menu))
            {
                _Log.Error("DeviceSD1ActivexControl::Init:Menu not available");
                return false;
            }

            // Enum.Parse accepts the decimal text of a number, so a mode of 2 becomes the
            // OperationMode value 2.
            _OperationMode = (OperationMode)Enum.Parse(typeof(OperationMode), mode.ToString());
            string strDtmInfo = _DtmUIConnector.GetDtmInfo();
            if (strDtmInfo == null)
            {
                _Log.Error("DeviceSD1ActivexControl::Init:DtmInfo is null");
                return false;
            }
            _DtmInfo = Serializer<DtmInfo>.Deserialize(strDtmInfo);
            _UIDeviceModel.OperationMode = _OperationMode;


            // The load worker marshals its work onto this thread with a blocking
            // Dispatcher.Invoke, so a plain wait here would deadlock; the pushed frame keeps the
            // dispatcher pumping until the completion callback clears Continue.
            DispatcherFrame loadFrame = new DispatcherFrame();
            // Runs on this thread's dispatcher once the device is built; a null view means the
            // load failed and nothing is hosted.
            IAsyncResult asyncResult = _UIDeviceModel.BeginLoadDeviceUI(invokeId, _DtmInfo, menu, (view) =>
            {
                if (view == null)
                {
                    return;
                }

                _View = view as IDeviceUIView;

                _ElementHost = new DTMUIElementHost();
                _ElementHost.Child = _View as System.Windows.FrameworkElement;
                _ElementHost.Dock = DockStyle.Fill;

                panel.Controls.Add(_ElementHost);

                _View.Close += OnClose;
            },
            loadResult =>
            {
                // Fires after the worker finishes and ends the nested dispatcher loop, so Init can
                // continue.
                loadFrame.Continue = false;
            }, null);

            // the view is built on this thread's dispatcher: keep it running until the load ends
            Dispatcher.PushFrame(loadFrame);

            // EndInvoke returns the worker's result, or rethrows an exception the worker raised.
            result = _UIDeviceModel.EndLoadDeviceUI(asyncResult);

            return result;
        }



        /// <summary>
        /// Lets the view release its resources, then unloads the device; only if unloading reports
        /// success is the DTM told this control instance is gone.
        /// </summary>
        public bool PrepareToRelease()
        {
            if ((_ElementHost != null) && (_ElementHost.Child != null))
            {
                IDeviceUIView view = _ElementHost.Child as IDeviceUIView;

                if (view != null)
                {
                    view.PrepareToRelease();
                }
            }


            IAsyncResult asyncResult = _UIDeviceModel.BeginUnloadDeviceUI(Guid.NewGuid(), unloadResult =>
            {
            }, null);

            // The unload worker makes no dispatcher call of its own, so a plain blocking wait is
            // used here rather than a pushed frame.
            asyncResult.AsyncWaitHandle.WaitOne();

            bool unloaded = _UIDeviceModel.EndUnloadDeviceUI(asyncResult);

            if (unloaded)
            {
                _DtmUIConnector.OnActiveXRelease(_InvokeID);
            }

            return unloaded;
        }



        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Dispose the view
                _ElementHost = null;
                if (_View != null)
                {
                    _View.Dispose();
                    _View = null;
                }

                _Log = null;
                _DtmUIConnector = null;

                _UIDeviceModel.Dispose();
                _UIDeviceModel = null;
            }
        }

        /// <summary>
        /// Handler for the view's Close event; the frame decides whether to close, and a refusal is
        /// only logged.
        /// </summary>
        private void OnClose()
        {
            if (_FdtContainer == null)
            {
                _Log.Error($"DeviceSD1ActivexControl::OnActivexClose:Frame Container pointer is Null.Unable to release the ActivexControl {_InvokeID}");
                return;
            }
            IFdtActiveX fdtActiveX = _FdtContainer as IFdtActiveX;
            if (fdtActiveX == null)
            {
                _Log.Error("DeviceSD1ActivexControl::OnActivexClose : IFdtActiveX is NULL. Not able to close the ActiveX control.");
                return;
            }

            if (!fdtActiveX.CloseActiveXControlRequest(_InvokeID))
            {
                _Log.Error($"DeviceSD1ActivexControl::OnActivexClose: Frame container rejecting CloseActiveXControlRequest for the invoke ID: {_InvokeID}");
            }
        }


        /// <summary>
        /// Builds one 750 by 600 panel docked to fill the control, which later receives the element
        /// host.
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(750, 600);
            this.panel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(750, 600);
            this.panel.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DeviceSD1ActivexControl";
            this.Controls.Add(this.panel);
            this.ResumeLayout(false);

        }
    }
}
