/*
 * Hosts a device widget inside a tab launcher and drives its Apply, Apply All and Close buttons.
 * Launch builds the widget from the device's UI configuration, wraps it in a TabControlWidget when
 * needed, and subscribes to selection and hot-state changes that recompute which buttons are
 * enabled. Apply and Apply All first list any invalid items in a message box, then write each
 * dirty widget asynchronously, counting pending writes in _NoOfWidgetsBeingWritten. Close asks
 * whether to apply unsaved changes. While a close is pending, the write callback that brings the
 * count to zero raises CloseOverlay, which OnCloseWindow forwards to CloseOverlayClicked
 * subscribers. Launch must run before the button handlers, and Dispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Core;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using MessageBoxResult = uDPI.Common.MessageBoxResult;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for Overlay.xaml
    /// </summary>
    public partial class Overlay : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region Properties
        #region Data Members
        /// <summary>
        /// Backing field for CloseOverlayClicked; OnCloseWindow raises it with this overlay as the
        /// argument.
        /// </summary>
        private CloseOverlayEventHandler _CloseOverlayClicked;
        private string _ApplyLabel = string.Empty;
        private string _ApplyAllLabel = string.Empty;
        private string _CloseLabel = string.Empty;
        private bool _IsApplyButtonEnabled = false;
        private bool _IsApplyAllButtonEnabled = false;
        private string _Title = string.Empty;

        private BitmapFrame _Icon = null;
        private ILogger _Log = null;
        private IClientDevice _Device = null;
        private TabControlWidget _SelectedLauncher = null;
        /// <summary>
        /// Number of WriteHotItemsAsync calls whose callbacks have not yet run; each apply resets
        /// it to zero, and the close check in the write callback compares it with zero.
        /// </summary>
        private int _NoOfWidgetsBeingWritten = 0;
        /// <summary>
        /// Set by Close. It makes IsInvalidHotItemsExist revert invalid items and makes the last
        /// write callback close the overlay; only choosing Cancel in the prompt clears it again.
        /// </summary>
        private bool _IsCloseRequestFired = false;
        #endregion
        #region Public

        public event CloseOverlayEventHandler CloseOverlayClicked
        {
            add { _CloseOverlayClicked += value; }
            remove { _CloseOverlayClicked -= value; }
        }
        public string ApplyLabel
        {
            // The label is read again from the resource provider on every get, so it follows the
            // current language; without a provider the cached value is returned, which starts out
            // empty.
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                    _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
                

                return _ApplyLabel;
            }
        }
        public string ApplyAllLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                    _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
               

                return _ApplyAllLabel;
            }
        }
        public string CloseLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                    _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
               
                return _CloseLabel;
            }
        }
        public bool IsApplyButtonEnabled
        {
            get { return _IsApplyButtonEnabled; }
            // Raising PropertyChanged lets the bound button update; SetButtonEnableStatus always
            // sets this to false first and then recomputes it.
            set
            {
                _IsApplyButtonEnabled = value;
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }
        public bool IsApplyAllButtonEnabled
        {
            get { return _IsApplyAllButtonEnabled; }
            set
            {
                _IsApplyAllButtonEnabled = value;
                OnPropertyChanged("IsApplyAllButtonEnabled");
            }
        }
        public string Title
        {
            get { return _Title; }
        }
        public BitmapFrame Icon
        {
            get { return _Icon; }
        }
        /// <summary>
        /// Returns the same instance as SelectedLauncher, typed as FrameworkElement.
        /// </summary>
        public FrameworkElement Launcher
        {
            get { return _SelectedLauncher; }
        }
        public TabControlWidget SelectedLauncher
        {
            get { return _SelectedLauncher; }
            // Assigning here does not subscribe to the new launcher's events; only Launch makes
            // those subscriptions.
            set
            {
                _SelectedLauncher = value;
            }
        }
        #endregion
        #endregion

        #region Interface
        #region Constructors
        /// <summary>
        /// The device and its resource provider are dereferenced here, so neither may be null;
        /// Dispose removes the LanguageChanged subscription.
        /// </summary>
        public Overlay(IClientDevice device, ILogger log)
        {
            InitializeComponent();
            _Log = log;
            _Device = device;
            svOverlay.PreviewMouseWheel += new MouseWheelEventHandler(OnPreviewMouseWheel);
            _Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }
        /// <summary>
        /// Refreshes the cached labels; it raises no PropertyChanged notification.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
            _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
            _CloseLabel = _Device.ResourceProvider.GetString("res_Close");

        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// When any element other than a ComboBox holds mouse capture, the wheel event is swallowed
        /// and raised again on the scroll viewer, so the overlay scrolls instead of the captured
        /// control; a captured ComboBox keeps its normal wheel handling.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.MouseDevice != null && e.MouseDevice.Captured != null)
            {
                Type type = e.MouseDevice.Captured.GetType();
                if (type != null && !type.Equals(typeof(ComboBox)))
                {
                    e.Handled = true;
                    // A fresh args object is built because the original is now marked handled, and
                    // RoutedEvent must be set before RaiseEvent can route it.
                    MouseWheelEventArgs eventarg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventarg.RoutedEvent = UIElement.MouseWheelEvent;
                    svOverlay.RaiseEvent(eventarg);
                }
            }
        }
        /// <summary>
        /// Writes only the active tab's widget. Both buttons are disabled first; the write callback
        /// and later hot-state or selection changes recompute them through SetButtonEnableStatus.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            IsApplyButtonEnabled = IsApplyAllButtonEnabled = false;

            _NoOfWidgetsBeingWritten = 0;
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Select launcher is Null");
                return;
            }

            if (_SelectedLauncher.ActiveWidget == null)
            {
                _Log.Error("Overlay::OnApply: Failed to write widget items. Active Widget is Null");
                return;
            }

            List<IWidget> widgetSet = new List<IWidget>();
            widgetSet.Add(_SelectedLauncher.ActiveWidget);
            StringBuilder errorMsg;
            // Invalid items are only reported here; the write below still goes ahead.
            if (IsInvalidHotItemsExist(widgetSet, out errorMsg))
            {
                string invalidItem = errorMsg.ToString();
                ShowInvalidItems(invalidItem);
            }

            WriteWidgetItem(_SelectedLauncher.ActiveWidget);
        }
        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            IsApplyButtonEnabled = IsApplyAllButtonEnabled = false;
            OnApplyAll();
        }
        /// <summary>
        /// On Yes, all widgets are written and the overlay closes at once only if nothing is dirty
        /// any more. On No, it closes without writing. Cancel clears the close request and leaves
        /// the overlay open.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupWindow::OnCancel: Failed to close popup window. Select launcher is Null");
                return;
            }

            // Must be set before OnApplyAll runs so that IsInvalidHotItemsExist reverts invalid
            // items instead of keeping them as pending edits.
            _IsCloseRequestFired = true;
            if (_SelectedLauncher != null && _SelectedLauncher.IsDirty)
            {
                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                string messageContent = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
                var result = _Device.ShowMessageBox(messageContent, applicationTitle, MessageButtons.YesNoCancel, MessageType.Warning, MessageBoxResult.Yes);

                if (result == MessageBoxResult.Yes)
                {
                    OnApplyAll();
                    // Writes are asynchronous, so if the launcher is still dirty here, closing is
                    // left to the last write callback, which checks _IsCloseRequestFired.
                    if (_SelectedLauncher != null && !_SelectedLauncher.IsDirty)
                    {
                        if (_CloseOverlay != null)
                        {
                            _CloseOverlay();
                            return;
                        }
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    if (_CloseOverlay != null)
                    {
                        _CloseOverlay();
                        return;
                    }
                }
                else
                {
                    _IsCloseRequestFired = false;
                    return;
                }
            }
            else
            {
                if (_CloseOverlay != null)
                    _CloseOverlay();
            }
        }
        #endregion
        /// <summary>
        /// Creates the widget named by widgetName and makes it the launcher content, in the
        /// operation mode given by mode.
        /// </summary>
        public void Launch(string widgetName, string mode)
        {
            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("OverLayPopup::Launch :Failed to launch widget, Widget name is Null or Empty");
                return;
            }

            InitializeIcon();

            if (string.IsNullOrEmpty(widgetName))
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Widget name is null or Empty.");
                return;
            }

            if (_Device == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. Device object is null.");
                return;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("Overlay :: Launch : Failed to launch widget. UI Configuration is null.");
                return;
            }

            WidgetDefinition widgetDefinition = _Device.UIConfiguration.GetWidgetDefinition(widgetName) as WidgetDefinition;
            if (widgetDefinition == null)
            {
                _Log.Error("Overlay :: Launch : Failed to get widget definition. WidgetDefinition is null.");
                return;
            }

            // The comparison is exact and case sensitive, so "online" or an empty string gives
            // Offline.
            OperationMode operationMode = (mode == "Online") ? OperationMode.Online : OperationMode.Offline;
            IWidget widget = _Device.ControlFactory.CreateWidget(_Device, widgetDefinition, operationMode);
            if (widget == null)
            {
                _Log.Error("Overlay :: Launch : Failed to Create widget. widget is null.");
                return;
            }

            widget.Logger = _Log;

            // A TabControlWidget from the factory builds its own tabs from the widget name. Any
            // other widget gets a new launcher that holds it as its single tab, and that
            // launcher's own selection handler is wired first.
            if (widget is TabControlWidget)
            {
                _SelectedLauncher = widget as TabControlWidget;
                _SelectedLauncher.BuildWidget(widgetName);
            }
            else
            {
                _SelectedLauncher = new TabControlWidget() { Device = _Device };
                _SelectedLauncher.SelectionChanged += _SelectedLauncher.OnTabWidgetSelectionChanged;
                _SelectedLauncher.AddWidget(widget);
            }

            _SelectedLauncher.SelectionChanged += OnWidgetSelectionChanged;
            _SelectedLauncher.WidgetHotStateChanged += OnWidgetHotStateChanged;
            // Lets the XAML bindings to the labels, enable flags, icon and launcher resolve
            // against this control.
            DataContext = this;

            InitializeTitle(widgetDefinition.Label);
            SetButtonEnableStatus();

            txtTitle.Text = Title;
            // Routes CloseOverlay, which Close and the write callback raise, to
            // CloseOverlayClicked through OnCloseWindow.
            CloseOverlay += OnCloseWindow;
        }
        /// <summary>
        /// Resets the icon first, so any early return leaves no icon. With BitmapCacheOption.OnLoad
        /// the image is fully decoded during Create, so the stream can be closed straight
        /// afterwards.
        /// </summary>
        private void InitializeIcon()
        {
            _Icon = null;
            if (_Device == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. Device object is Null");
                return;
            }

            if (_Device.DeviceDefinition == null)
            {
                _Log.Error("Overlay::InitializeIcon: Failed to initialize Icon. device definition is Null");
                return;
            }

            using (Stream stream = _Device.Package.GetFileStream("SD_1_Device.ico"))
            {
                if (stream != null)
                {
                    _Icon = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                    return;
                }
                else
                {
                    _Log.Error(string.Format("Overlay::InitializeIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", "devicesmall.ico"));
                    return;
                }
            }

        }
        /// <summary>
        /// The label is used as a resource key and prefixed with the device name; for example, a
        /// device named "Dev" and a label that resolves to "Setup" give "Dev - Setup".
        /// </summary>
        private void InitializeTitle(string windowName)
        {
            _Title = _Device == null || _Device.ResourceProvider == null ? windowName : _Device.ResourceProvider.GetString(windowName);

            if (_Device != null && _Device.DeviceDefinition != null)
            {
                if (!string.IsNullOrEmpty(_Device.DeviceDefinition?.Name))
                {
                    _Title = String.Format("{0} - {1}", _Device.DeviceDefinition?.Name, _Title);
                }
            }
        }
        /// <summary>
        /// Checks every widget in the launcher for invalid items, reports them in one message, then
        /// writes each dirty widget; null entries are logged and skipped.
        /// </summary>
        public virtual void OnApplyAll()
        {
            var isHot = false;
            if (_SelectedLauncher == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Select launcher is Null");
                return;
            }

            if (_SelectedLauncher.Widgets == null)
            {
                _Log.Error("Overlay::OnApplyAll: Failed to write all widget items. Widgets is Null");
                return;
            }

            List<IWidget> widgetSet = _SelectedLauncher.Widgets;
            StringBuilder errorMsg = null;
            _NoOfWidgetsBeingWritten = 0;
            if (widgetSet != null)
            {
                isHot = IsInvalidHotItemsExist(widgetSet, out errorMsg);
            }

            if (isHot)
            {
                string hotMessageString = errorMsg.ToString();

                ShowInvalidItems(hotMessageString);
            }

            foreach (IWidget widget in widgetSet)
            {
                if (widget == null)
                {
                    _Log.Error("Overlay::OnApplyAll: Failed to get widget from widgetSet. Widget is Null");
                    continue;
                }
                WriteWidgetItem(widget);
            }
        }
        /// <summary>
        /// Clean widgets return before the counter is incremented, so they never produce a
        /// callback. The increment happens before the asynchronous call so that the callback's
        /// decrement balances it.
        /// </summary>
        private void WriteWidgetItem(IWidget widget)
        {
            if (widget == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget object is Null");
                return;
            }
            if (!widget.IsDirty) 
            {
                return;
            }

            if (widget.Controller == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Widget Controller object is Null");
                return;
            }

            if (_Device == null)
            {
                _Log.Error("Overlay::WriteWidgetItem: Failed to write the parameters. Device object is Null");
                return;
            }
            _NoOfWidgetsBeingWritten++;

            widget.Controller.WriteHotItemsAsync(Priorities.HostService, (writeResponse) =>
            {
                // The decrement comes first, so a null response still counts as a finished write.
                _NoOfWidgetsBeingWritten--;
                if (writeResponse == null)
                {
                    _Log.Error(string.Format("Overlay::WriteWidgetItem: Failed to write widget items for {0}. Write response is Null", widget));
                    return;
                }
                
                if (widget != null && widget.Controller != null)
                {
                    // Clears the hot items named in the response. The names are then used to drop
                    // the invalid flag from any matching items still marked invalid.
                    widget.Controller?.ClearHotItems(writeResponse);

                    var widgetResponses = writeResponse.Select(result => result.Name).ToList();

                        
                        if (widget.Controller.BindableItemCollection != null && widgetResponses != null)
                        {
                            foreach (IDataItem dataitem in widget.Controller.BindableItemCollection)
                            {
                                if (dataitem == null) continue;
                                if (dataitem.IsInvalidData)
                                {
                                    if (widgetResponses.Contains(dataitem.Name))
                                    {
                                        dataitem.IsInvalidData = false;
                                    }
                                }
                            }
                        }


                    widget.Controller?.HandleErrorWarningMessages(writeResponse);


                    // The callback may run off the UI thread, so the tab style and button updates
                    // run directly only on the dispatcher thread and are otherwise queued with
                    // BeginInvoke.
                    if (this.Dispatcher.CheckAccess())
                    { 
                        if (!widget.IsDirty && _SelectedLauncher != null)
                        {
                            _SelectedLauncher.ClearTabItemHotStyle(widget);
                            SetButtonEnableStatus();
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (!widget.IsDirty && _SelectedLauncher != null)
                            {
                                _SelectedLauncher.ClearTabItemHotStyle(widget);
                                SetButtonEnableStatus();
                            }
                        }));

                    }
                    // When a close has been requested, the callback that brings the count down to
                    // zero closes the overlay.
                    if (_IsCloseRequestFired && _NoOfWidgetsBeingWritten == 0)
                    {
                        _CloseOverlay?.Invoke();
                    }
                }
            });

        }
        /// <summary>
        /// Adds one "Parameter : label" line for each DataItem flagged IsInvalidData and returns
        /// true if any were found. Each element of widgets must be a Widget, because the foreach
        /// casts to that type.
        /// </summary>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            var isHot = false;
            errorMsg = new StringBuilder();

            if (widgets == null) return isHot;
            foreach (Widget widget in widgets)
            {
                if (widget == null || widget.Controller == null || widget.Controller.BindableItemCollection == null)
                {
                    _Log.Error("Overlay::IsInvalidHotItemsExist: Failed to get widget from widgetSet. Widget is Null");
                    continue;
                }

                List<IDataItem> invalidItems = widget.Controller.BindableItemCollection.Where(item => item is DataItem && (item as DataItem).IsInvalidData).ToList();
                if (invalidItems == null)
                {
                    _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid items from widget {0}. Invalid Items is Null", widget));
                    continue;
                }

                foreach (DataItem parameterItem in invalidItems)
                {
                    if (parameterItem == null)
                    {
                        _Log.Error(string.Format("Overlay::IsInvalidHotItemsExist: Failed to get invalid item from invalid items for widget {0}. Invalid Item is Null", widget));
                        continue;
                    }

                    string baseKey = "res_Parameter";

                    // The definition's label is preferred over the item name, and either one is
                    // then used as a resource key.
                    string itemKey = (parameterItem.Definition == null) ? parameterItem.Name : parameterItem.Definition.Label;
                    if (_Device != null && _Device.ResourceProvider != null)
                    {
                        baseKey = _Device.ResourceProvider.GetString(baseKey);
                        itemKey = _Device.ResourceProvider.GetString(itemKey);
                    }

                    errorMsg.Append(string.Format("{0} : {1} \n", baseKey, itemKey));

                    if (!isHot)
                        isHot = true;

                    // During a close, an invalid item goes back to its device value when one
                    // exists, and its hot flag and validation error are cleared, so the invalid
                    // edit is dropped rather than kept.
                    if (_IsCloseRequestFired)
                    {
                        if (parameterItem.DeviceValue != null)
                            parameterItem.Value = parameterItem.DeviceValue;

                        parameterItem.IsHot = false;

                        parameterItem.ValidationError = null;
                    }
                }
            }

            return isHot;

        }
        /// <summary>
        /// The message box appears only when a resource provider exists; otherwise nothing is
        /// shown.
        /// </summary>
        private void ShowInvalidItems(string invalidItems)
        {
            string title = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
            {
                title = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");
                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                _Device.ShowMessageBox(string.Format("{0} \n\n {1}", title, invalidItems), applicationTitle, MessageButtons.OK, MessageType.Error, MessageBoxResult.Cancel);
            }
        }
        /// <summary>
        /// Apply follows the active widget's dirty state. Apply All is enabled only when the
        /// launcher holds more than one widget and at least one is dirty; for example, three tabs
        /// with only the second dirty enable it. In observer mode both stay false. A call from
        /// another thread resets both flags there and recomputes them through BeginInvoke.
        /// </summary>
        private void SetButtonEnableStatus()
        {
            IsApplyButtonEnabled = false;
            IsApplyAllButtonEnabled = false;
            if (_Device != null && _Device.IsObserver) // read only mode.
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                if (_SelectedLauncher != null)
                {
                    if (_SelectedLauncher.ActiveWidget != null)
                    {
                        var widget = _SelectedLauncher.ActiveWidget;
                        if (widget != null || !string.IsNullOrEmpty(widget.WidgetName))
                        {
                            IsApplyButtonEnabled = widget.IsDirty;
                        }
                    }

                    if (_SelectedLauncher.Widgets != null && _SelectedLauncher.Widgets.Count > 1)
                    {
                        foreach (IWidget widget in _SelectedLauncher.Widgets)
                        {
                            if (widget != null && widget.IsDirty)
                            {
                                IsApplyAllButtonEnabled = widget.IsDirty;
                                break;
                            }
                        }
                    }
                }


            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetButtonEnableStatus();
                }));
            }


        }
        private void OnWidgetHotStateChanged()
        {
            SetButtonEnableStatus();
        }
        private void OnWidgetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonEnableStatus();
        }
        /// <summary>
        /// Removes this overlay's handlers from the launcher before disposing it, so the disposed
        /// launcher no longer calls back into the overlay.
        /// </summary>
        public void DisposeTabControlWidget()
        {
            if (_SelectedLauncher != null)
            {
                _SelectedLauncher.SelectionChanged -= OnWidgetSelectionChanged;
                _SelectedLauncher.WidgetHotStateChanged -= OnWidgetHotStateChanged;
                _SelectedLauncher.Dispose();
                _SelectedLauncher = null;
            }
        }
        #region IDisposable
        /// <summary>
        /// After releasing subscriptions and named elements, this forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();

        }
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // disposing eventhandlers

                if (svOverlay != null)
                    svOverlay.PreviewMouseWheel -= OnPreviewMouseWheel;

                CloseOverlay -= OnCloseWindow;
                DisposeTabControlWidget();
                if (_Device != null && _Device.ResourceProvider != null)
                    _Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                // Clears the content binding and removes both named elements from the name scope.
                // Because svOverlay is set to null here, a second Dispose skips this block.
                if (svOverlay != null)
                {
                    BindingOperations.ClearBinding(popupContent, ContentControl.ContentProperty);
                    UnregisterName("popupContent");
                    popupContent = null;
                    UnregisterName("svOverlay");
                    svOverlay = null;
                }
            }
        }
        #endregion

        #region Property Changed Notification
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            _PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region Close Overlay
        /// <summary>
        /// Forwards the internal CloseOverlay event to CloseOverlayClicked subscribers, passing
        /// this overlay as the argument.
        /// </summary>
        private void OnCloseWindow()
        {
            if (_CloseOverlayClicked != null)
                _CloseOverlayClicked(this);
        }
        /// <summary>
        /// Raised by Close and by the last write callback; Launch subscribes OnCloseWindow to it.
        /// </summary>
        public delegate void CloseOverlayDelegate();
        private CloseOverlayDelegate _CloseOverlay;
        public event CloseOverlayDelegate CloseOverlay
        {
            add { _CloseOverlay += value; }
            remove { _CloseOverlay -= value; }
        }
        #endregion
        #endregion
    }
}
