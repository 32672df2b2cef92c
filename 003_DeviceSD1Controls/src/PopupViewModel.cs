/*
 * Backs a popup window that hosts a tab-control launcher of widgets and writes their changed
 * ("hot") items to a device. Apply writes only the active widget and Apply All writes every
 * widget; both first gather items flagged as invalid data into one message box, then still start
 * the writes. Each write runs asynchronously: a pending-write counter and a close-request flag set
 * by OnCancel let the last finishing write close the window. The view drives the window through
 * four delegate-backed events. Button enablement is recomputed on the launcher's dispatcher after
 * tab selection changes, hot-state changes and completed writes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uDPI.Log;
using uDPI.Core;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.UI;
using uDPI.Data;
using uDPI.Configuration;
using uDPI.Device;
using uDPI.Delegates;
using System.IO;

using System.Windows.Forms;

using System.Windows.Media.Imaging;
using MessageBoxResult = uDPI.Common.MessageBoxResult;

namespace DeviceSD1.Controls
{
    public class PopupViewModel : DPIBase
    {
        /// <summary>
        /// Parameterless callbacks. The view subscribes to them through the custom events below,
        /// and this class invokes the backing fields directly after a null check.
        /// </summary>
        public delegate void ForegroundWindowDelegate();
        public delegate void CloseWindowDelegate();
        public delegate void ParentWindowHandlerDelegate();
        public delegate void BackWindowToFrontDelegate();

        /// <summary>
        /// The hosted launcher. Its Widgets and ActiveWidget are what gets written, and its
        /// Dispatcher is used to marshal UI updates. Content exposes it, and
        /// DisposeTabControlWidget sets it back to null.
        /// </summary>
        private TabControlWidget _SelectedLauncher;
        /// <summary>
        /// Counts writes that have started but whose callback has not yet run. WriteWidgetItem
        /// increments it before each async write and the callback decrements it. OnApply and
        /// OnApplyAll reset it to 0 before starting a batch.
        /// </summary>
        private int _NoOfWidgetsBeingWritten;
        /// <summary>
        /// Set by OnCancel and cleared only when the user answers No. While true,
        /// IsInvalidHotItemsExist reverts invalid items, and a write callback that brings the
        /// pending count to 0 closes the window.
        /// </summary>
        private bool _IsCloseRequestFired;
        /// <summary>
        /// Cached label text that stays an empty string until a resource provider is available.
        /// </summary>
        private string _ApplyLabel = string.Empty;
        private string _ApplyAllLabel = string.Empty;
        private string _CloseLabel = string.Empty;

        //hack fix to enable/disable the Apply , Apply All buttons based on the changes in the value of item
        private bool _IsApplyButtonEnabled = false;
        private bool _IsApplyAllButtonEnabled = false;
        private string _Title = string.Empty;
        private BitmapFrame _Icon;
        //_Device used to get resource file
        public IClientDevice _Device;
        public ILogger _Log;
        private ForegroundWindowDelegate _ForegroundWindowChanged;
        private CloseWindowDelegate _CloseWindow;
        private ParentWindowHandlerDelegate _ParentWindowHandler;
        private BackWindowToFrontDelegate _BackWindowToFront;

        /// <summary>
        /// Looks the label up again on every read. When the device or its resource provider is
        /// null, it returns the last value looked up, which is initially empty. ApplyAllLabel and
        /// CloseLabel follow the same pattern with their own keys.
        /// </summary>
        public string ApplyLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyLabel = _Device.ResourceProvider.GetString("res_Apply");
                }

                return _ApplyLabel;
            }
            
        }

        public string ApplyAllLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _ApplyAllLabel = _Device.ResourceProvider.GetString("res_ApplyAll");
                }
                return _ApplyAllLabel;
            }           
        }

        public string CloseLabel
        {
            get
            {
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    _CloseLabel = _Device.ResourceProvider.GetString("res_Close");
                }
                return _CloseLabel;
            }            
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// SetButtonEnableStatus sets both flags to false before recomputing them, so a bound
        /// button can see false and then true within one update.
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get 
            {
                return _IsApplyButtonEnabled; 
            }
            set 
            {
                _IsApplyButtonEnabled = value;
                OnPropertyChanged("IsApplyButtonEnabled");
            }
        }

        public bool IsApplyAllButtonEnabled
        {
            get
            {
                return _IsApplyAllButtonEnabled;
            }
            set
            {
                _IsApplyAllButtonEnabled = value;
                OnPropertyChanged("IsApplyAllButtonEnabled");
            }
        }

        /// <summary>
        /// No change notification is raised for Title or Icon, so a binding sees whatever
        /// InitializeTitle or InitializeIcon stored before it read the value.
        /// </summary>
        public string Title
        {
            get { return _Title; }
        }

        public BitmapFrame Icon
        {
            get { return _Icon; }
        }

        /// <summary>
        /// Exposes the launcher as a FrameworkElement so the window can place it directly as its
        /// content.
        /// </summary>
        public FrameworkElement Content
        {
                get { return _SelectedLauncher; }
        }

        /// <summary>
        /// Invoke this event to bring the popup window to foreground. This window should get active from minimized state or non active state.
        /// </summary> 
        public event ForegroundWindowDelegate ForegroundWindowChanged
        {
            // Custom accessors keep subscribers in private fields, so the class can test for null
            // and invoke the delegate itself.
            add
            {
                _ForegroundWindowChanged += value;
            }
            remove
            {
                _ForegroundWindowChanged -= value;
            }
        }

        /// <summary>
        /// Invoke this event to close the popup window.
        /// </summary>
        public event CloseWindowDelegate CloseWindow
        {
            add
            {
                _CloseWindow += value;
            }
            remove
            {
                _CloseWindow -= value;
            }
        }

        /// <summary>
        /// Invoke this event to retain the parent window(ASV) in focus.
        /// </summary>
        public event ParentWindowHandlerDelegate ParentWindowHandler
        {
            add
            {
                _ParentWindowHandler += value;
            }
            remove
            {
                _ParentWindowHandler -= value;
            }
        }

        /// <summary>
        /// Invoke this event to place the popup window in the second level z-order when the focus lies in the Main window.
        /// </summary>
        public event BackWindowToFrontDelegate BackWindowToFront
        {
            add
            {
                _BackWindowToFront += value;
            }
            remove
            {
                _BackWindowToFront -= value;
            }
        }

        /// <summary>
        /// Passes null to DPIBase. The public fields _Device and _Log are assigned by the creator
        /// after construction, and every method here logs failures through _Log.
        /// </summary>
        public PopupViewModel() : base(null)
        {
        }

        /// <summary>
        /// Resets the icon to null first, so a failed load never leaves an earlier icon in place.
        /// Each failure path logs and returns.
        /// </summary>
        private void InitializeIcon()
        {
            _Icon = null;
            if (_Device == null)
            {
                _Log.Error("PopupViewModel::InitializeIcon: Failed to initialize Icon. Device object is Null", LogType.FileAndEvent);
                return;
            }

            if (_Device.Package == null)
            {
                _Log.Error("PopupViewModel::InitializeIcon: Failed to initialize Icon. Package object is Null", LogType.FileAndEvent);
                return;
            }

            // The using block disposes the stream on every path, including the early return after
            // a successful load.
            using (Stream stream = _Device.Package.GetFileStream("devicesmall.ico"))
            {
                if (stream != null)
                {
                    // BitmapCacheOption.OnLoad decodes the whole image while it is being created.
                    // That is why closing the stream right afterwards does not invalidate the
                    // icon.
                    _Icon = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    stream.Close();
                    return;
                }

                _Log.Error(String.Format("PopupViewModel::InitializeIcon:Failed to load Image Source. Unable to get stream object for the resource {0}", @"devicesmall.ico"), LogType.FileAndEvent);
            }
        }

        /// <summary>
        /// Treats windowName as a resource key when a resource provider exists, and otherwise uses
        /// it unchanged. If the device definition has a non-empty name, that name is put in front.
        /// For example, definition name "X" and resolved title "Y" give "X - Y".
        /// </summary>
        private void InitializeTitle(string windowName)
        {
            _Title = (_Device == null || _Device.ResourceProvider == null) ? windowName : _Device.ResourceProvider.GetString(windowName);

            if (_Device != null)
            {
                if (!string.IsNullOrEmpty(_Device?.DeviceDefinition?.Name))
                {
                    //adding package name as post-fix to the title
                    _Title = string.Format("{0} - {1}", _Device?.DeviceDefinition?.Name, _Title);
                }
            }
        }

        /// <summary>
        /// Invoke when BtnApplyAll button is clicked, iterate through all the active hot items and write it to device
        /// Handle warning and error messages
        /// </summary>
        public virtual void OnApplyAll()
        {
            // Both launcher checks log and return before any write starts. The null check on
            // widgets below is therefore always true at that point.
            bool hasInvalidItem = false;
            List<IWidget> widgets;
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupViewModel::OnApplyAll: Failed to write all widget items. Select launcher is Null", LogType.FileAndEvent);
                return;
            }

            if(_SelectedLauncher.Widgets == null)
            {
                _Log.Error("PopupViewModel::OnApplyAll: Failed to write all widget items. Widgets is Null", LogType.FileAndEvent);
                return;
            }

            widgets = _SelectedLauncher.Widgets;

            StringBuilder errorMsgForinvalidItems = null;
            // Resets the counter so that the close check in the write callbacks counts only the
            // writes started by this call.
            _NoOfWidgetsBeingWritten = 0;
            if (widgets != null)
            {
                // Invalid items are reported but do not stop the loop below. Every non-null widget
                // is still passed to WriteWidgetItem.
                hasInvalidItem = IsInvalidHotItemsExist(widgets, out errorMsgForinvalidItems);
            }

            if (hasInvalidItem)
            {
                string invalidItems = errorMsgForinvalidItems.ToString();
                ShowInvalidItems(invalidItems);
            }

            foreach (IWidget widget in widgets)
            {
                if (widget == null)
                {
                    _Log.Error("PopupViewModel::OnApplyAll: Failed to get widget from widgetSet. Widget is Null", LogType.FileAndEvent);
                    continue;
                }

                // WriteWidgetItem returns at once for widgets that are not dirty, so only changed
                // widgets start a device write.
                WriteWidgetItem(widget);
            }
        }

        /// <summary>
        /// Invoke when BtnApply button is clicked, it retrieves the active widget and writes the Hot items to device
        /// Handle warning and error messages
        /// </summary>
        public virtual void OnApply()
        {
            // Does the same as OnApplyAll, but only for the active widget.
            _NoOfWidgetsBeingWritten = 0;
            StringBuilder errorMsgForinvalidItems = null;

            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupViewModel::OnApply: Failed to write widget items. Select launcher is Null", LogType.FileAndEvent);
                return;
            }

            if (_SelectedLauncher.ActiveWidget == null)
            {
                _Log.Error("PopupViewModel::OnApply: Failed to write widget items. Active Widget is Null", LogType.FileAndEvent);
                return;
            }
            // Wraps the active widget in a one-element list so that IsInvalidHotItemsExist can be
            // reused unchanged.
            var widgets = new List<IWidget>();
            widgets.Add(_SelectedLauncher.ActiveWidget);

            if (IsInvalidHotItemsExist(widgets , out errorMsgForinvalidItems))
            {
                string invalidItems = errorMsgForinvalidItems.ToString();
                ShowInvalidItems(invalidItems);                
            }

            WriteWidgetItem(_SelectedLauncher.ActiveWidget);
        }

        /// <summary>
        /// Invoke when BtnCancel button is clicked, it closes the popup window
        /// </summary>
        public virtual void OnCancel()
        {
            if (_SelectedLauncher == null)
            {
                _Log.Error("PopupWindow::OnCancel: Failed to close popup window. Select launcher is Null", LogType.FileAndEvent);
                return;
            }

            // Set before the prompt so that OnApplyAll reverts invalid items instead of leaving
            // them pending, and so that the write callbacks close the window once the last write
            // finishes.
            _IsCloseRequestFired = true;
            // When nothing in the launcher is dirty, the window closes at once without a prompt.
            if (_SelectedLauncher.IsDirty)
            {
                string appTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                MessageBoxResult dialogResult = _Device.ShowMessageBox("res_ApplyMsgbox", appTitle, MessageButtons.YesNoIgnore, MessageType.Question, MessageBoxResult.Yes);

                // Yes starts writes for all dirty widgets. If the launcher is already clean
                // afterwards, the window closes here. Otherwise closing is left to the write
                // callbacks, which close it when the pending count reaches 0.
                if (dialogResult == MessageBoxResult.Yes)
                {
                    OnApplyAll();
                    if (!_SelectedLauncher.IsDirty)
                    {
                        if (_CloseWindow != null)
                        {
                            _CloseWindow();
                        }
                    }

                    if (_BackWindowToFront != null)
                    {
                        _BackWindowToFront();
                    }
                }
                else if (dialogResult == MessageBoxResult.No)
                {
                    // No cancels the close: clearing the flag stops later write callbacks from
                    // closing the window, and the parent handler is invoked.
                    _IsCloseRequestFired = false;
                    if (_ParentWindowHandler != null)
                    {
                        _ParentWindowHandler();
                    }
                }
                else
                {
                    // Any other answer, such as Ignore, closes the window without writing
                    // anything.
                    if (_CloseWindow != null)
                    {
                        _CloseWindow();
                    }

                    if (_BackWindowToFront != null)
                    {
                        _BackWindowToFront();
                    }
                }
            }
                else
                {
                // Launcher not dirty: close immediately.
                if (_CloseWindow != null)
                {
                    _CloseWindow();
                }
            }
            }  

        /// <summary>
        /// Starts one asynchronous write of a widget's hot items. It returns without writing when
        /// the widget is null, not dirty, has no controller, or there is no device. Only the last
        /// three of those checks log nothing for the not-dirty case.
        /// </summary>
        private void WriteWidgetItem(IWidget widget)
        {
                if (widget == null)
                {
                _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Widget object is Null", LogType.FileAndEvent);
                    return;
                }

            if (!widget.IsDirty)
            {
                return;
            }
            if (widget.Controller == null)
                {
                    _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Widget Controller object is Null", LogType.FileAndEvent);
                    return; 
                }

            if( _Device == null)
            { 
                _Log.Error("PopupViewModel::WriteWidgetItem: Failed to write the parameters. Device object is Null", LogType.FileAndEvent);
                return;
                }
                    
            // Incremented before the async call, so the count already includes this write when its
            // callback runs.
            _NoOfWidgetsBeingWritten++;
            // The dispatcher is captured now so the callback can reach the UI thread even if
            // _SelectedLauncher is set to null by DisposeTabControlWidget before the write
            // completes.
            Dispatcher dispatcher = _SelectedLauncher.Dispatcher;

            // The callback can run on any thread. Everything that touches the UI goes through the
            // captured dispatcher.
            widget.Controller.WriteHotItemsAsync(Priorities.HIGH, (DpiList<WriteResult> writeResponse) =>
            {
                // Decremented before the null-response check, so a failed write still counts as
                // finished for the close logic below.
                _NoOfWidgetsBeingWritten--;
                if (writeResponse == null)
                {
                    _Log.Error(String.Format("PopupViewModel::WriteWidgetItem: Failed to write widget items for {0}. Write response is Null", widget), LogType.FileAndEvent);
                    return;
                }

                // Lets the controller report errors and warnings from the response. The returned
                // flag decides whether the window is brought to the foreground.
                bool errorExist = widget.Controller.HandleErrorWarningMessages(writeResponse);
                
                // On the UI thread the updates run inline. Otherwise they are queued with
                // BeginInvoke and run later, after the close check and ClearHotItems below have
                // already executed.
                if (dispatcher.CheckAccess())
                {
                    if (errorExist && _ForegroundWindowChanged != null)
                    {                        
                        _ForegroundWindowChanged();
                    }

                    // The tab's hot styling is cleared and the buttons are recomputed only once
                    // the widget has nothing left pending.
                    if (!widget.IsDirty && _SelectedLauncher != null)
                    {
                        _SelectedLauncher.ClearTabItemHotStyle(widget);
                        SetButtonEnableStatus();
                    }
                }
                else
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (errorExist && _ForegroundWindowChanged != null)
                        {
                            _ForegroundWindowChanged();
                        }
                        
                        if (!widget.IsDirty && _SelectedLauncher != null)
                        {
                            _SelectedLauncher.ClearTabItemHotStyle(widget);
                            SetButtonEnableStatus();
                        }
                    }));
                }

                // Closes only when a close was requested and this is the last outstanding write.
                // For example, if three dirty widgets are written, the counter goes 3, 2, 1, 0,
                // and only the third callback closes the window.
                if (_IsCloseRequestFired)
                {
                    if (_NoOfWidgetsBeingWritten == 0)
                    {
                        if (_CloseWindow != null)
                        {
                            _CloseWindow();
                        }
                    }
                }
                
                if (widget != null && widget.Controller != null)
                {
                    // Passes the response back so the controller can clear the hot items that were
                    // written.
                    widget.Controller.ClearHotItems(writeResponse);
                }

            });
        }

        /// <summary>
        /// Builds one "tag : label" line per invalid item and returns true if at least one item was
        /// found. errorMsg is always a new builder, even when widgets is null, so callers can call
        /// ToString on it safely.
        /// </summary>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
            {
            bool hasInvalidItem = false;
            errorMsg = new StringBuilder();
            if (widgets == null)
            {
                return hasInvalidItem;
            }

            // Each element is cast to Widget. Null widgets and widgets without a controller or
            // item collection are logged and skipped.
            foreach (Widget widget in widgets)
            {
                if (widget == null || widget.Controller == null || widget.Controller.BindableItemCollection == null)
                {
                    _Log.Error("PopupViewModel::IsInvalidHotItemsExist: Failed to get widget from widgetSet. Widget is Null", LogType.FileAndEvent);
                    continue;
                }

                // Picks only the DataItem entries whose IsInvalidData is true. Other item types
                // are ignored.
                var invalidHotItems = widget.Controller.BindableItemCollection.Where(item => (item is DataItem && (item as DataItem).IsInvalidData)).ToList();

                if (invalidHotItems == null)
                {
                    _Log.Error(String.Format("PopupViewModel::IsInvalidHotItemsExist: Failed to get invalid items from widget {0}. Invalid Items is Null", widget), LogType.FileAndEvent);
                    continue;
                }

                foreach(DataItem invalidHotItem in invalidHotItems)
                {
                    if (invalidHotItem == null)
                    {
                        _Log.Error(String.Format("PopupViewModel::IsInvalidHotItemsExist: Failed to get invalid item from invalid items for widget {0}. Invalid Item is Null", widget), LogType.FileAndEvent);
                        continue;
                    }

                    string paraTag = "res_Parameter";
                    // Uses the definition's Label when there is a definition and the item Name
                    // otherwise. When a resource provider exists, both the tag and the label are
                    // then translated as resource keys.
                    string parameterLabel= invalidHotItem.Definition == null ? invalidHotItem.Name: invalidHotItem.Definition.Label;

                    // retrieve the corresponding resources from the resource provider
                    if (_Device != null && _Device.ResourceProvider != null)
                    {
                        paraTag = _Device.ResourceProvider.GetString(paraTag);
                        parameterLabel = _Device.ResourceProvider.GetString(parameterLabel);
                    }
                    
                    errorMsg.Append(String.Format("{0} : {1} \n", paraTag, parameterLabel));

                    if (!hasInvalidItem)
                    {
                        hasInvalidItem = true;
                    }

                    // During a close request, each invalid item gets its device value back when
                    // one exists, and its hot flag and validation error are cleared.
                    if (_IsCloseRequestFired)
                    { 
                        // if the data property is already initialized, retrieve the value and set to the value property, so that a new value is displayed
                        if (invalidHotItem.DeviceValue != null)
                        {
                            invalidHotItem.Value = invalidHotItem.DeviceValue;
                        }
                        
                        invalidHotItem.IsHot = false;
                        invalidHotItem.ValidationError = null;                        
                    }                
                }
            }

            return hasInvalidItem;
        }

        /// <summary>
        /// Shows the translated header, a blank line and then the item list, all in one OK box.
        /// Without a resource provider no box is shown, but the parent-window handler is still
        /// invoked.
        /// </summary>
        private void ShowInvalidItems(string invalidItems)
        {
            string errorMsg = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
            {
                errorMsg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");
                string appTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");

                _Device.ShowMessageBox(string.Format("{0} \n\n{1}", errorMsg, invalidItems), appTitle, MessageButtons.OK, MessageType.Information, MessageBoxResult.Ok);
                    }
 
            if (_ParentWindowHandler != null)
                    {
                _ParentWindowHandler();
                    }
                    }

        /// <summary>
        /// Enable apply/apply all buttons
        /// </summary>
        private void SetButtonEnableStatus()
            {
            // Both flags are reset first. With no launcher, or when there is nothing dirty, they
            // stay false.
            IsApplyButtonEnabled = false;
            IsApplyAllButtonEnabled = false;

            // When called off the launcher's UI thread, the method re-queues itself through
            // BeginInvoke so that it reads widget state on that thread.
            if (_SelectedLauncher == null || _SelectedLauncher.Dispatcher.CheckAccess())
            {
                if(_SelectedLauncher != null)
                {
                    if (_SelectedLauncher.ActiveWidget != null)
                {
                        IWidget widget = _SelectedLauncher.ActiveWidget;
                    if(widget != null || !string.IsNullOrEmpty(widget.WidgetName))
                        {
                            // Apply mirrors the active widget's dirty state.
                            IsApplyButtonEnabled = widget.IsDirty;
                        }
                    }

                    // Apply All is enabled only when there is more than one widget and at least
                    // one of them is dirty. The loop stops at the first dirty widget. For example,
                    // with two widgets where the second is dirty, Apply All becomes true; with a
                    // single widget it stays false.
                    if (_SelectedLauncher.Widgets != null && _SelectedLauncher.Widgets.Count > 1)
                    {
                        foreach(IWidget widget in _SelectedLauncher.Widgets)
                        {
                            if (widget != null && widget.IsDirty)
                            {
                                IsApplyAllButtonEnabled = widget.IsDirty;
                                return;
                            }
                        }
            } 
        }
    }
            else
            {
                _SelectedLauncher.Dispatcher.BeginInvoke(new Action(() =>
                {                    
                    SetButtonEnableStatus();
                }));
            }
        }

        /// <summary>
        /// Launch a widget set based on the name passed as argument and hook up the launcher events.
        /// </summary>
        /// <param name="widgetSetName">Widget set name that needs to be opened</param>
        public bool Launch(string widgetSetName)
            {
            // The icon is loaded before validation, so it is attempted even when Launch later
            // returns false.
            InitializeIcon();
            if (string.IsNullOrEmpty(widgetSetName))
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. Widget name is null or Empty.", LogType.FileAndEvent);
                return false;
            }

            if (_Device == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. Device object is null.", LogType.FileAndEvent);
                return false;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("PopupViewModel :: Launch : Failed to launch widget. UI Configuration is null.", LogType.FileAndEvent);
                return false;
                    }

            //Adding selection changed event handler for active tab item in widget
            _SelectedLauncher.SelectionChanged += OnWidgetSelectionChanged;

            //Adding Command for Widget level hot state change for Apply/Apply All button enable or disable
            _SelectedLauncher.WidgetHotStateChanged += new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);

            // Sets the initial button state once the handlers are attached.
            SetButtonEnableStatus();

            return true;
        }

        private void OnWidgetHotStateChanged()
        {
            SetButtonEnableStatus();
        }

        private void OnWidgetSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetButtonEnableStatus();
        }

        /// <summary>
        /// Detaches both handlers before disposing the launcher. Setting the field to null makes
        /// pending write callbacks skip their launcher work, because they check for null.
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
    }
}
