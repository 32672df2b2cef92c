/*
 * Owns the device object and its view for one UI session and builds both on the dispatcher of the
 * thread that created the model. Load and unload follow the Begin/End asynchronous pattern. Each
 * Begin runs a delegate on a pool thread and passes that delegate as the async state, and End
 * recovers it from there to call EndInvoke. Between load and unload, online-state, language and
 * upload notifications are forwarded to whichever of the view and device exist. InitializeLogger
 * must be called before anything that logs.
 */
using System;
using System.IO;
using System.Windows.Controls;
using ProgressBar = System.Windows.Controls.ProgressBar;
using System.Windows.Threading;

using DeviceSD1.Controls;

using uDPI.Core;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Interfaces;
using uDPI.Log;
using uDPI.Util;

using uDTM.Common;
using uDTM.Core;
using uDPI.Common;

using uDTMBase.Common;
using uDTMBase.DeviceDtm.DeviceModel;

namespace DeviceSD1.UI
{
    public class UIDeviceModel : IUDeviceDtmUIModel, IDisposable
    {
        private IClientDevice _Device;

        private ILogger _Log;

        private DtmInfo _DtmInfo;

        private IUDtmUIConnector _DtmUIConnector;

        private IDeviceUIView _View;

        public OperationMode OperationMode { get; set; }

        /// <summary>
        /// Used only for its Dispatcher, which belongs to the thread that ran the constructor; the
        /// load worker marshals view creation onto it.
        /// </summary>
        private ProgressBar _ProgressBar;


        public UIDeviceModel(IUDtmUIConnector dtmUIConnector)
        {
            _DtmUIConnector = dtmUIConnector;
            _ProgressBar = new ProgressBar();
        }

        /// <summary>
        /// Logs go to a DeviceSD1 subfolder of the local application data folder; the logger is
        /// kept for this model's own errors and returned to the caller.
        /// </summary>
        public ILogger InitializeLogger()
        {
            string logpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeviceSD1");
            _Log = new Logger("DPI", logpath);
            return _Log;
        }

        /// <summary>
        /// Either target may be null before a load or after an unload, so each is notified only if
        /// present.
        /// </summary>
        public void OnlineStateChanged(bool state)
        {
            if (_View != null)
            {
                _View.OnOnlineStateChanged(state);
            }

            if (_Device != null)
            {
                _Device.OnOnlineStateChange(state);
            }
        }

        /// <summary>
        /// Logs and returns false when the device, its definitions, its language list or the
        /// matching language's culture is missing.
        /// </summary>
        public bool LanguageChanged(int languageId)
        {
            if (_Device == null
                        || _Device.ResourceProvider == null
                        || _Device.DeviceDefinition == null)
            {
                _Log.Error("UIDeviceMode::LanguageChanged: Failed to update the language, Device instance is null");
                return false;
            }

            if (_Device.DeviceDefinition.SupportedLanguages == null
                        || _Device.DeviceDefinition.SupportedLanguages.Lanuguages == null)
            {
                _Log.Error("UIDeviceMode::LanguageChanged: Failed to update the language, Supported language is not defined for loaded device dtm");
                return false;
            }

            // Codes are compared as strings, so language id 1033 matches only a language whose
            // Code is exactly "1033".
            Language selectedLanguage = _Device.DeviceDefinition?.SupportedLanguages.Lanuguages.Find(L => L.Code.Equals(languageId.ToString()));
            if (selectedLanguage == null || selectedLanguage.Culture == null)
            {
                _Log.Error($"UIDeviceMode::LanguageChanged: Failed to update the language, Unable to get the Culture code for language Id {languageId}");
                return false;
            }

            _Device.ResourceProvider.LoadLanguageCulture(selectedLanguage.Culture);
            return true;
        }

        public bool OnDeviceDisconnect(bool result)
        {
            return true;
        }

        /// <summary>
        /// The view is refreshed whether or not the upload succeeded.
        /// </summary>
        public void OnUploadFinished(bool uploadSuccess)
        {
            if (_View != null)
            {
                _View.Refresh();
            }
        }

        public IUDtmBOConnector GetDtmBOConnector()
        {
            return new DeviceSD1BOConnector(this);
        }

        public IAsyncResult BeginLoadDeviceUI(string invokeId, DtmInfo dtmInfo, string menu, LoadViewCallback loadViewCallback, AsyncCallback callBack, object asyncState)
        {
            // Runs on a pool thread but does all its work through a synchronous Dispatcher.Invoke,
            // so result is set before the worker returns; the calling thread must keep its
            // dispatcher pumping meanwhile.
            Func<bool> worker = new Func<bool>(() =>
            {
                bool result = false;
         
                _ProgressBar.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    // Intialize the Device object for the requestd invokeId
                    InitializeDevice(dtmInfo);

                    // The menu text "About" selects the about view; any other menu goes to the
                    // general device view.
                    if (menu == "About")
                    {
                        _View = new AboutView(_Device, _Log);
                    }
                    else
                    {
                        _View = new DeviceSD1.Controls.DeviceUIView(_Device, _Log);
                    }

                    result = _View.Initialize(menu);

                    if (result)
                    {
                        loadViewCallback(_View);

                        return;
                    }
                    else
                    {
                        // On failure the callback still runs, with null, so the caller knows no
                        // view was produced.
                        _Device?.ShowMessageBox("Failed to initialize the view");
                    }

                    loadViewCallback(null);
                }));

                return result;
            });

            // The worker itself is passed as the async state, and EndLoadDeviceUI relies on this
            // to find the delegate.
            return worker.BeginInvoke(callBack, worker);
        }

        public bool EndLoadDeviceUI(IAsyncResult asyncResult)
        {
            // Only an IAsyncResult from the matching Begin call carries the worker; EndInvoke
            // waits for it and rethrows any exception it raised.
            Func<bool> worker = asyncResult.AsyncState as Func<bool>;

            return worker.EndInvoke(asyncResult);
        }

        public IAsyncResult BeginUnloadDeviceUI(Guid invokeId, AsyncCallback callBack, object asyncState)
        {
            // Only the device is released here, and the view stays until Dispose; the worker
            // always reports true.
            Func<bool> worker = new Func<bool>(() =>
            {
                if (_Device != null)
                {
                    _Device.Dispose();
                    _Device = null;
                }

                return true;
            });

            return worker.BeginInvoke(callBack, worker);
        }

        public bool EndUnloadDeviceUI(IAsyncResult asyncResult)
        {
            Func<bool> worker = asyncResult.AsyncState as Func<bool>;

            return worker.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Reads _DtmInfo.Path, so _DtmInfo must be set first, as InitializeDevice does.
        /// </summary>
        private AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            return new AssemblyPackageInformation("DeviceSD1.Package", "1.0.4.0", "a0dc82c0906bc0ae", _DtmInfo.Path);
        }

        private bool InitializeDevice(DtmInfo dtmInfo)
        {
            _DtmInfo = dtmInfo;

            AssemblyPackageInformation assemblyPackageInfo = GetPackageAssemblyInfo();
            DeviceSD1FrameUi deviceFrameUI = new DeviceSD1FrameUi(_DtmUIConnector, _Log);


            _Device = DeviceFactory.CreateDevice(_DtmInfo.LanguageID, _DtmInfo?.Name, assemblyPackageInfo, deviceFrameUI);
            if (_Device == null)
            {
                _Log.Error("UIDeviceModel::IntializeDevice:Failed to create the IClient Device instance, devicefactory return null");
                return false;
            }

            // A device that fails its own Initialize stays assigned; the failure is logged and
            // returned.
            bool result = _Device.Initialize();

            if (!result)
            {
                _Log.Error("UIDeviceModel :: IntializeDevice: Build Device Failed.");
            }

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the view before the device and clears fields, so a second call finds them null
        /// and disposes nothing again.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_View != null)
                {
                    _View.Dispose();
                    _View = null;
                }

                if (_Device != null)
                {
                    _Device.Dispose();
                    _Device = null;
                }

                _DtmInfo = null;
                _Log = null;
   
            }
        }
    }
}
