/*
 * An overlay whose content and Apply, Apply All and Cancel buttons are driven by a PopupViewModel
 * subtype created by reflection in Launch. Launch has to succeed before the buttons are used,
 * because their handlers call straight into _ViewModel. The view model's CloseWindow event is
 * turned into the overlay's CloseOverlayClicked, and Dispose detaches and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using uDPI.Device;
using uDPI.Localization;
using uDPI.UI;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    public partial class OverlayPopup : UserControl
    {
        #region Attributes      
        private CloseOverlayEventHandler _CloseOverlayClicked;        
        private ILogger _Log;
        private IClientDevice _Device;
        private PopupViewModel _ViewModel;
        #endregion

        #region Properties
        public event CloseOverlayEventHandler CloseOverlayClicked
        {
            add { this._CloseOverlayClicked += value; }
            remove { this._CloseOverlayClicked -= value; }
        }
        #endregion       

        #region Constructor
        public OverlayPopup(IClientDevice device, ILogger log)
        {
            InitializeComponent();
            _Log = log;
            _Device = device;
            this.svOverlay.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        /// <summary>
        /// While another element holds mouse capture, the wheel event is marked handled and raised
        /// again on svOverlay, so the overlay scrolls. Type.Equals matches only the exact ComboBox
        /// type, so a captured ComboBox subclass is redirected too.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.MouseDevice != null && e.MouseDevice.Captured != null)
            {
                Type type = e.MouseDevice.Captured.GetType();

                if(type != null && !type.Equals(typeof(ComboBox)))
                {
                    e.Handled = true;
                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    this.svOverlay.RaiseEvent(eventArg);
                }
            }
        }


        #endregion

        #region Event Handlers

        private void OnApply(object sender, RoutedEventArgs e)
        {
            _ViewModel.OnApply();
        }

        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            _ViewModel.OnApplyAll();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _ViewModel.OnCancel();
        }

        #endregion

        #region Methods

        public void Launch(string widgetName, Type viewModelType)
        {
            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("OverLayPopup::Launch :Failed to launch widget, Widget name is Null or Empty");
                return;
            }

            // viewModelType must have a public parameterless constructor; Activator.CreateInstance
            // throws otherwise. A type that is not a PopupViewModel is logged and ignored.
            Object viewModelObject = Activator.CreateInstance(viewModelType);
            if(viewModelObject == null)
            {
                _Log.Error("OverLayPopup::Launch :Failed to create instance of viewmodel, View Model is Null");
                return;
            }
            _ViewModel = viewModelObject as PopupViewModel;
            if(_ViewModel == null)
            {
                _Log.Error(string.Format("OverLayPopup::Launch :Failed to launch widget {0}, View Model is Null", widgetName));
                return;
            }
            // The DataContext, device and logger are all set before the view model's Launch runs.
            this.DataContext = _ViewModel;

            _ViewModel._Device = _Device;
            _ViewModel._Log = _Log;
            // The title is set and CloseWindow subscribed only when the view model reports a
            // successful launch.
            if (_ViewModel.Launch(widgetName))
            {
                this.txtTitle.Text = _ViewModel.Title;
                //Register for Control Close Event.
                _ViewModel.CloseWindow += OnCloseWindow;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this.svOverlay != null)
                {
                    this.svOverlay.PreviewMouseWheel -= OnPreviewMouseWheel;
                }
                if (this._ViewModel != null)
                {
                    this._ViewModel.CloseWindow -= OnCloseWindow;
                    // The tab control widget is disposed before the view model itself.
                    this._ViewModel.DisposeTabControlWidget();
                    this._ViewModel.Dispose();
                    this._ViewModel = null;
                }
                if (this.popupContent != null)
                {
                    this.popupContent.Content = null;
                }
            }
        }

        private void OnCloseWindow()
        {
            // The null-conditional call makes a close with no subscribers do nothing.
            _CloseOverlayClicked?.Invoke(this);
        }
        #endregion
    }
}
