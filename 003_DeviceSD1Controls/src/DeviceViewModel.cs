using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using uDPI;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Core;
using uDPI.Data;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDPI.Localization;
using uDPI.UI;
using System.Windows.Controls;
using System.Text;

using IDataItem = uDPI.Data.IDataItem;
using IDeviceBase = uDPI.Device.IDeviceBase;



namespace DeviceSD1.Controls
{
    /// <summary>
    /// View model for DeviceVew
    /// </summary>
    public class DeviceViewModel : DPIBase
    {

        #region Private Variable

        private object _SelectedPopupLanucher;

        private object _TreeSelectedItem;

        private object _SelectedMethodLanucher;

        private object _SelectedLauncher;

        public bool _ApplyEnable;

        public bool _ApplyAllEnable;

        private int _TabSelectedIndex = 0;

        // Flag for Remeber Online state changed or not.
        private bool _IsOnlineStateChangeFired;

        private bool _IsEnabled;

        // flag for remember this object disposed or not.
        private bool _IsDisposed;

        // Flag for device view controls enable state.
        private bool _DeviceViewEnabled = true;

        //Flag for overlay enable state.
        private bool _OvelayEnable = true;

        //Menu data model object
        private MenuDefinitionData _MenuList;

        //Device object.
        private IClientDevice _Device;

        //Resource provider object.
        private IResourceProvider _ResourceProvider;

        // Dtm UI Application object.
        private IDPIPackage _Package;

        // Overlay object.
        private Overlay _Overlay;

        // Widget stack to remeber  overlays.
        private Stack _WidgetStack;

        //Method Overlay object.
        private MethodOverlay _MethodOverlay;

        // Widget object map.
        private TabControlWidgetCollection _WidgetSetLauncherMap;

        // Selected menu from UI.
        private MenuDefinitionData _SelectedMenu;

        //Mode of the widget
        private string _Mode;

        // Header control.
        private object _HeaderContent;

        // Button contents.
        private string _ApplyBtnContent;

        private string _ApplyAllBtnContent;

        private string _CancelBtnContent;

        #endregion Private Variable

         #region Public Properties

        /// <summary>
        /// Gets/sets Selected Menu.
        /// </summary>
        public MenuDefinitionData SelectedMenu
        {
            get
            {
                return _SelectedMenu;
            }
            set
            {
                _SelectedMenu = value;
            }
        }

        /// <summary>
        /// Gets/sets Tab Selected Index.
        /// </summary>
        public int TabSelectedIndex
        {
            get
            {
                return _TabSelectedIndex;
            }
            set
            {
                _TabSelectedIndex = value;
            }
        }

        /// <summary>
        /// Gets/sets widget stack.
        /// </summary>
        public Stack WidgetStack
        {
            get
            {
                return _WidgetStack;
            }
            set
            {
                _WidgetStack = value;
            }
        }
        /// <summary>
        /// Gets/sets Selected Launcher.
        /// </summary>
        public object SelectedLauncher
        {
            get
            {
                return _SelectedLauncher;
            }
            set
            {
                _SelectedLauncher = value;
                OnPropertyChanged("SelectedLauncher");
            }
        }

        /// <summary>
        /// Gets/sets Selected Method Launcher.
        /// </summary>
        public object SelectedMethodLanucher
        {
            get
            {
                return _SelectedMethodLanucher;
            }
            set
            {
                _SelectedMethodLanucher = value;
                OnPropertyChanged("SelectedMethodLanucher");
            }
        }

        /// <summary>
        /// Gets/sets Selected Popup Launcher.
        /// </summary>
        public object SelectedPopupLanucher
        {
            get
            {
                return _SelectedPopupLanucher;
            }
            set
            {
                _SelectedPopupLanucher = value;
                OnPropertyChanged("SelectedPopupLanucher");
            }
        }

        /// <summary>
        /// Gets/sets Menu List.
        /// </summary>
        public MenuDefinitionData MenuList
        {
            get
            {
                return _MenuList;
            }
            set
            {
                this._MenuList = value;
                OnPropertyChanged("MenuList");
            }
        }

        /// <summary>
        ///  Gets/sets Tree Selected Item.
        /// </summary>
        public object TreeSelectedItem
        {
            get
            {
                return this._TreeSelectedItem;
            }
            set
            {
                this._TreeSelectedItem = value;
                OnPropertyChanged("TreeSelectedItem");
            }
        }

        /// <summary>
        /// Gets/sets DeviceView Controls enable state.
        /// </summary>
        public bool DeviceViewEnabled
        {
            get
            {
                return _DeviceViewEnabled;
            }
            set
            {
                _DeviceViewEnabled = value;
                OnPropertyChanged("DeviceViewEnabled");
            }
        }

        /// <summary>
        /// Gets/sets flag for Online state changed.
        /// </summary>
        public bool IsOnlineStateChangeFired
        {
            get
            {
                return _IsOnlineStateChangeFired;
            }
            set
            {
                _IsOnlineStateChangeFired = value;
            }
        }

        /// <summary>
        /// Gets/sets IsEnable.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                this._IsEnabled = value;
            }
        }

        /// <summary>
        /// Gets/sets Overlay Enable state.
        /// </summary>
        public bool OvelayEnable
        {
            get
            {
                return _OvelayEnable;
            }
            set
            {
                _OvelayEnable = value;
                OnPropertyChanged("OvelayEnable");
            }
        }

        /// <summary>
        /// Gets Or sets flag for Apply button enabled or not.
        /// </summary>
        public bool ApplyEnable
        {
            get
            {
                return this._ApplyEnable;
            }
            set
            {
                this._ApplyEnable = value;
                OnPropertyChanged("ApplyEnable");
            }
        }

        /// <summary>
        /// Gets Or sets flag for Apply All button enabled or not.
        /// </summary>
        public bool ApplyAllEnable
        {
            get
            {
                return this._ApplyAllEnable;
            }
            set
            {
                this._ApplyAllEnable = value;
                OnPropertyChanged("ApplyAllEnable");
            }
        }

        /// <summary>
        /// Gets/sets Apply button content.
        /// </summary>
        public string ApplyBtnContent
        {
            get
            {
                return _ApplyBtnContent;
            }
            set
            {
                _ApplyBtnContent = value;
                OnPropertyChanged("ApplyBtnContent");
            }
        }

        /// <summary>
        /// Gets/sets Apply All button content.
        /// </summary>
        public string ApplyAllBtnContent
        {
            get
            {
                return _ApplyAllBtnContent;
            }
            set
            {
                _ApplyAllBtnContent = value;
                OnPropertyChanged("ApplyAllBtnContent");
            }
        }

        /// <summary>
        /// Gets/sets Close button content.
        /// </summary>
        public string CancelBtnContent
        {
            get
            {
                return _CancelBtnContent;
            }
            set
            {
                _CancelBtnContent = value;
                OnPropertyChanged("CancelBtnContent");
            }
        }

        /// <summary>
        /// Gets/sets widget to launcher map.
        /// </summary>
        public TabControlWidgetCollection WidgetSetLauncherMap
        {
            get
            {
                return _WidgetSetLauncherMap;
            }
            set
            {
                _WidgetSetLauncherMap = value;
            }
        }

        /// <summary>
        /// Gets or sets header control.
        /// </summary>
        public object HeaderContent
        {
            get
            {
                return _HeaderContent;
            }
            set
            {
                _HeaderContent = value;
                OnPropertyChanged("HeaderContent");
            }
        }



        #endregion Public Properties


        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="menuGroup"></param>
        /// <param name="device"></param>
        /// <param name="logger"></param>

        public DeviceViewModel(MenuGroupDefinition menuGroup, IClientDevice device, ILogger logger): base(logger) 
        {
            // 
            // Assign Logger.
            //
            _Log = logger;

            //   
            // Create the rootMenu object.
            //
            _MenuList = new MenuDefinitionData();

            // Get the Device.
            _Device = device;

            // Get Resource Provider.
            _ResourceProvider = _Device.ResourceProvider;

            _Mode = menuGroup.Mode;

            // Get DtmUIApplication object.
            _Package = _Device.Package;

            // construct xml tree
            AddSubElements(_MenuList, menuGroup.Children);

            // Apply labels.
            ApplyLabels();

            // Widget stack to remeber overlay.
            _WidgetStack = new Stack();

            // Widget set object map.
            _WidgetSetLauncherMap = new TabControlWidgetCollection();


            // Register Event For Command Button Events
            _Device.FrameUi.ShowPopup += ShowOverlay;

            // Register Event For Method Button Events
            _Device.FrameUi.ShowMethod += ShowMethodOverlay;

            // Register Event For Language Change.
            _Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }
        #endregion Constrcutors

        #region Public Methods

        /// <summary>
        /// Load header content section(image/DeviceName/TagName)
        /// </summary>

        public void LoadHeaderSection()
        {
            IWidgetLauncher widgetLauncher = new WidgetPlaceHolderControl();
            if (widgetLauncher == null)
            {
                _Log.Error("DeviceView::LoadHeaderSection: widgetLauncher is NULL.");
                return;
            }
            widgetLauncher.Device = this._Device;
            widgetLauncher.Launch("HeaderWidget", _Mode);
            this.HeaderContent = widgetLauncher;
        }

        /// <summary>
        /// Build widget based on the selected group and launch
        /// </summary>
        /// <param name="selectedMenu"></param>

        public void LaunchWidget(MenuDefinitionData selectedMenu)
        {
            TabControlWidget widget = null;
            // get the player model from the selected instance name
            if (this._WidgetSetLauncherMap != null && this._WidgetSetLauncherMap.Contains(selectedMenu.Name))
            {
                // Get widget from map
                widget = this._WidgetSetLauncherMap[selectedMenu.Name] as TabControlWidget;
                widget.Initialize();
                widget.RefreshTabItems();
                widget.ActiveWidget?.ActivateWidget();
            }
            else
            {
                // Build widget 
                widget = new TabControlWidget();
                widget.Name = selectedMenu.Name;
                widget.Logger = _Log;
                widget.Device = _Device;
                widget.Mode = (_Mode == "Online" ? OperationMode.Online : OperationMode.Offline);
                widget.BuildWidget(selectedMenu.Name);
                widget.SelectionChanged += OnSelectionChanged;
                widget.WidgetHotStateChanged += OnWidgetHotStateChanged;
                this._WidgetSetLauncherMap.Add(widget);
                if (_IsOnlineStateChangeFired)
                {
                    widget.SetControlState(_IsEnabled);
                }
            }

            SelectedLauncher = widget;
            SetActionAreaStatus();
            this._SelectedMenu = selectedMenu;
        }

        /// <summary>
        /// show overlay.
        /// </summary>
        /// <param name="popupName"></param>
        private void ShowOverlay(string popupName)
        {
            // Create overlay object
            this._Overlay = new Overlay(_Device, _Log);
            // Launch device overlay
            this._Overlay.Launch(popupName, _Mode);
            // Register overlay close event.
            this._Overlay.CloseOverlayClicked += new CloseOverlayEventHandler(OnOverlayClosed);
            // Selected launcher
            this.SelectedMethodLanucher = this._Overlay;
            // Maintain widget stack for closing overlays
            this._WidgetStack.Push(_Overlay);
            // DeviceView controls disable.
            this.DeviceViewEnabled = false;
        }

        /// <summary>
        /// Show Method Overlay
        /// </summary>
        /// <param name="methodPopupName"></param>
        private void ShowMethodOverlay(string methodPopupName)
        {
            //Validate for non-nulls
            if (_Device == null || _Device.ResourceProvider == null || _Device.UIConfiguration == null || _Device.ControlFactory == null)
            {
                _Log.Error(string.Format("DeviceViewModel :: ShowMethodOverlay : Failed to launch method widget for {0}. Device or Configuration is Null", methodPopupName));
                return;
            }

            // Create Method Overlay
            this._MethodOverlay = new MethodOverlay(_Device, _Log);

            //Launch method widget based on the method name
            this._MethodOverlay.LaunchMethodWidget(methodPopupName, _Mode);

            // Register method overlay event for closing
            this._MethodOverlay.CloseMethodOverlayClicked += OnCloseMethodOverlayClicked;

            //Set the overlay in the popup
            this.SelectedPopupLanucher = this._MethodOverlay;

            // Maintain widget stack for to close method overlays until it becomes null
            this._WidgetStack.Push(this._MethodOverlay);

            //Disable widget controls
            this.DeviceViewEnabled = this.OvelayEnable = false;
        }

        /// <summary>
        /// Refresh the active widget.
        /// </summary>

        public void Refresh()
        {
            if (SelectedLauncher == null || ((SelectedLauncher as TabControlWidget).ActiveWidget == null))
            {
                _Log.Error(string.Format("DeviceViewModel::RefreshActiveWidget:Parameterize View Model is null"));
                return;
            }

            Widget widget = ((SelectedLauncher as TabControlWidget).ActiveWidget) as Widget;
            if (widget == null || (widget.Controller == null))
            {
                _Log.Error(string.Format("DeviceViewModel::RefreshActiveWidget:Parameterize Active Widget is null"));
                return;
            }

            // Refresh Active widget
            widget.Controller.RefreshWidgetItems();

            //private device refresh
            if (_Device != null)
            {
                _Device.RefreshWidgets();
            }
        }
        #endregion Public Methods

        #region Protected Methods
        protected ImageSource GetImageSource(string fileName)
        {
            if (_Package == null)
            {
                _Log.Error("DeviceViewModel::GetImageSource: _DtmUIApplication or _Package Pointer is NULL");
                return null;
            }

            using (var imageStream = _Package.GetFileStream(fileName))
            {
                if (imageStream != null)
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = imageStream;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    imageStream.Close();
                    return bitmap;

                }
            }
            _Log.Error(string.Format("DeviceViewModel::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName));
            return null;

        }

        #endregion Protected Methods


        #region Private Methods

        /// <summary>
        /// Create sub tree elements
        /// </summary>
        /// <param name="menuList"></param>
        /// <param name="menuCollection"></param>
        /// <returns></returns>
        private MenuDefinitionData AddSubElements(MenuDefinitionData menuList, ReadOnlyObservableConfigurationElementCollection menuCollection)
        {
            foreach (IConfigurationElement childElement in menuCollection)
            {
                MenuItemDefinition menuDef = (MenuItemDefinition)childElement;
                MenuDefinitionData subMenuObject = new MenuDefinitionData();

                subMenuObject.Name = menuDef.Name;
                subMenuObject.Label = _ResourceProvider.GetString(menuDef.Label);
                subMenuObject.Children = new List<MenuDefinitionData>();

                if (menuDef.SmallIconPath != null)
                {
                    ImageSource source = GetImageSource(menuDef.SmallIconPath);
                    if (source != null)
                        subMenuObject.ImageSource = source;
                    else
                        _Log.Error("DeviceViewModel::AddSubElements: Failed to load Method small icon path. Image source is Null");
                }

                //Set Is Launcher and Is First In Group For Build ToolBar Button.
                if (menuDef != null && (menuDef.TypeOf != "Menu"))
                {
                    subMenuObject.IsLauncher = menuDef.IsLauncher;
                    subMenuObject.IsFirstInGroup = menuDef.IsFirstInGroup;
                    subMenuObject.IsMenuItem = true;
                }

                // add to the parent
                menuList.Children.Add(subMenuObject);

                if (menuDef is MenuDefinition)
                {
                    AddSubElements(subMenuObject, menuDef.Children);
                }

            }
            return menuList;
        }

        /// <summary>
        /// Handles Widget Options tab selection change event.
        /// It will enable Apply Button if any hot items available.
        /// otherwise Disable Apply Button. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetActionAreaStatus();
            SetTabItemIndex();
            SetFocusedTabItem(_TabSelectedIndex);
        }

        /// <summary>
        /// Handles Widget Hot State Change event.
        /// It will enable Apply Button if any hot items available
        /// otherwise Disable Apply Button
        /// </summary>
        private void OnWidgetHotStateChanged()
        {
            SetActionAreaStatus();
        }

        /// <summary>
        /// Handles Language Change Event
        /// </summary>
        /// <param name="culture"></param>
        private void OnLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Apply Lables on the localization controls.
        /// </summary>
        private void ApplyLabels()
        {
            //Get resources from model
            this.ApplyBtnContent = _Device.ResourceProvider.GetString("res_Apply");
            this.ApplyAllBtnContent = _Device.ResourceProvider.GetString("res_ApplyAll");
            this.CancelBtnContent = _Device.ResourceProvider.GetString("res_Close");
        }

        /// <summary>
        /// Clear hot items for all widget launchers
        /// </summary>
        public void ClearHotItems()
        {
            if (SelectedLauncher == null)
            {
                _Log.Error("DeviceViewModel :: LaunchMethodWidget : ViewModel Or ViewModel.SelectedLauncher is Null");
                return;
            }
            // Validate Widgets
            UIWidgetCollection widgets = (SelectedLauncher as IWidget).Widgets;
            if (widgets != null)
            {
                // Validate for dirty widgets and write them into database.
                foreach (IWidget widget in widgets)
                {
                    if (widget != null)
                        widget.ClearHotItems();
                }
            }
        }

        /// <summary>
        /// Handles Enable/Disable status for Apply and Apply All button
        /// </summary>
        public void SetActionAreaStatus()
        {
            ApplyAllEnable = false;
            ApplyEnable = false;

            if (_Device != null && _Device.IsObserver)
                return;

            if (SelectedLauncher == null)
                return;

            TabItem tabItem = (SelectedLauncher as TabControl).SelectedItem as TabItem;
            if (tabItem != null)
            {
                IWidget widget = tabItem.Content as IWidget;
                if ((widget != null) && (!string.IsNullOrEmpty(widget.WidgetName)))
                {
                    ApplyEnable = widget.IsDirty;
                }
            }
            if ((SelectedLauncher as TabControl).Items.Count > 1)
            {
                foreach (TabItem item in (SelectedLauncher as TabControl).Items)
                {
                    if (item != null)
                    {
                        IWidget widget = item.Content as IWidget;
                        if (widget != null)
                        {
                            if (widget.IsDirty)
                            {
                                ApplyAllEnable = widget.IsDirty;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the tab item index 
        /// </summary>
        public void SetTabItemIndex()
        {
            if (SelectedLauncher == null)
                return;

            TabControlWidget tabControlWidget = SelectedLauncher as TabControlWidget;
            if (tabControlWidget == null || tabControlWidget.Widgets == null || tabControlWidget.Widgets.Count <= 1)
                return;

            IWidget activeWidget = (SelectedLauncher as TabControlWidget).ActiveWidget;
            if (activeWidget == null)
                return;

            var selectedIndex = tabControlWidget.Widgets.Select((item, index) => new { Item = item, Index = index })
                        .First(i => i.Item == activeWidget).Index;
            _TabSelectedIndex = selectedIndex;

        }

        /// <summary>
        /// Set focused Tab item
        /// </summary>
        /// <param name="tabSelectedIndex"></param>
        public void SetFocusedTabItem(int tabSelectedIndex)
        {
            if (SelectedLauncher == null)
                return;

            TabControl tabControl = SelectedLauncher as TabControl;
            if (tabControl == null || tabControl.Items == null || tabControl.Items.Count <= 1)
                return;
            tabControl.SelectedIndex = tabSelectedIndex;
        }

        #endregion Private Methods

        #region Close Overlay

        /// <summary>
        /// Handles Overlay close event.
        /// Closes top most widget in widget stack.
        /// </summary>
        /// <param name="sender"></param>
        private void OnOverlayClosed(object sender)
        {
            // Dispose overlay.
            if (SelectedMethodLanucher != null)
            {
                (SelectedMethodLanucher as Overlay).Dispose();
            }

            // Remove from Widget Stack.
            if (_WidgetStack != null && _WidgetStack.Count > 0)
                _WidgetStack.Pop();

            // When overlay stack is empty. Restore main view.
            if (_WidgetStack.Count == 0)
            {
                SelectedMethodLanucher = null;
                DeviceViewEnabled = true;
            }
            else
            {
                SelectedMethodLanucher = (_WidgetStack.Peek());
            }

            if (SelectedLauncher == null)
                return;
            if (SelectedMethodLanucher != null && SelectedMethodLanucher is Overlay
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher) != null
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher).ActiveWidget != null
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher).ActiveWidget.Controller != null)
            {
                // Setting Widget Controller Active.
                (SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            }
            else if (SelectedLauncher is TabControlWidget
                && (SelectedLauncher as TabControlWidget).ActiveWidget != null
                && (SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                // Setting Widget Controller Active
                (SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }

        /// <summary>
        /// Handles Method  Overlay close event.
        /// Closes top most widget in widget stack.
        /// </summary>
        /// <param name="sender"></param>
        private void OnCloseMethodOverlayClicked(object sender)
        {
            // Dispose overlay.
            if (SelectedPopupLanucher != null)
            {
                (SelectedPopupLanucher as MethodOverlay).Dispose();
            }

            // Remove from Widget Stack.
            if (_WidgetStack != null && _WidgetStack.Count > 0)
                _WidgetStack.Pop();

            // When overlay stack is empty. Restore main view.
            if (_WidgetStack.Count == 0 || _WidgetStack.Peek() is Overlay)
            {
                SelectedPopupLanucher = null;
                DeviceViewEnabled = true;
            }
            else
            {
                SelectedPopupLanucher = _WidgetStack.Peek();
            }
            if (SelectedMethodLanucher == null)
            {
                DeviceViewEnabled = true;
            }

            OvelayEnable = true;
            if (SelectedLauncher == null)
                return;

            if (SelectedMethodLanucher != null && SelectedMethodLanucher is Overlay
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher) != null
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher).ActiveWidget != null
                    && ((SelectedMethodLanucher as Overlay).SelectedLauncher).ActiveWidget.Controller != null)
            {
                // Setting Widget Controller Active.
                (SelectedMethodLanucher as Overlay).SelectedLauncher.ActiveWidget.Controller.Activate();
            }
            else if (SelectedLauncher is TabControlWidget
                    && (SelectedLauncher as TabControlWidget).ActiveWidget != null
                    && (SelectedLauncher as TabControlWidget).ActiveWidget.Controller != null)
            {
                // Setting Widget Controller Active
                (SelectedLauncher as TabControlWidget).ActiveWidget.Controller.Activate();
            }
        }

        #endregion Close Overlay

        #region Write Dirty Widget/Hot items

        /// <summary>
        /// Write all widget items in menu group.
        /// Show invalid items if widget contains invalid items.
        /// </summary>
        public void WriteAllWidgetItems()
        {
            if (SelectedLauncher == null || (SelectedLauncher as TabControlWidget).Widgets == null)
            {
                _Log.Info("DeviceView :: WriteAllWidgetItems : View Model object is null.");
                return;
            }
            // Validate Widgets
            List<IWidget> widgets = (SelectedLauncher as TabControlWidget).Widgets;
            StringBuilder sbErrorItems;
            // Show invalid items if widget contains invalid items.
            if (IsInvalidHotItemsExist(widgets, out sbErrorItems))
            {
                string invalidItems = sbErrorItems.ToString();
                ShowInvalidItems(invalidItems);
            }

            // Validate for dirty widgets and write them into database.
            foreach (IWidget widget in widgets)
            {
                if (widget != null && widget.IsDirty)
                {
                    WriteWidget(widget);
                }
            }
        }

        /// <summary>
        /// Write all hot items in active widget.
        /// Show invalid items if widget contains invalid items.
        /// </summary>
        public void WriteActiveWidgetItems()
        {
            if (SelectedLauncher == null)
            {
                _Log.Error("DeviceView :: WriteActiveWidgetItems : ViewModel Or ViewModel.SelectedLauncher is Null.");
                return;
            }
            // Validate Widgets
            List<IWidget> widgets = new List<IWidget>();
            IWidget activeWidget = (SelectedLauncher as TabControlWidget).ActiveWidget;
            // Add to List
            widgets.Add(activeWidget);

            if (activeWidget != null)
            {
                StringBuilder sbErrorItems;
                // Show invalid items if widget contains invalid items.
                if (IsInvalidHotItemsExist(widgets, out sbErrorItems))
                {
                    string invalidItems = sbErrorItems.ToString();
                    ShowInvalidItems(invalidItems);
                }

                // Validate for dirty widget and write them into database.
                WriteWidget(activeWidget);
            }
        }

        /// <summary>
        /// Show invalid items messages.
        /// </summary>
        /// <param name="invalidItems"></param>
        private void ShowInvalidItems(String invalidItems)
        {
            String messageBoxMsg = "res_CharacterDoesNotMatchInputMask";
            if (_Device != null && _Device.ResourceProvider != null)
                messageBoxMsg = _Device.ResourceProvider.GetString("res_CharacterDoesNotMatchInputMask");

            if (_Device == null || _Device.ResourceProvider == null)
                return;
            string messageBoxCaption = _Device.ResourceProvider.GetString("res_ApplicationTitle");
            _Device.ShowMessageBox(string.Format("{0} \n\n {1}", messageBoxMsg, invalidItems), messageBoxCaption, MessageButtons.OKCancel, MessageType.Warning, MessageBoxResult.Yes);

            // MessageBox Ok/Cancel actions will be done in Dtm software.
            SetActionAreaStatus();
        }

        /// <summary>
        /// Write registers.
        /// </summary>
        /// <param name="widget"></param>
        private void WriteWidget(IWidget widget)
        {
            Widget dtmWidget = widget as Widget;

            if (dtmWidget == null || !dtmWidget.IsDirty)
                return;

            if (dtmWidget.Controller != null)
            {
                // Call write dirty items
                dtmWidget.Controller.WriteHotItemsAsync(Priorities.DeviceConfig, (writeResponse) =>
                {
                    // Check if this object is disposed.
                    if (_IsDisposed)
                        return;

                    if (writeResponse == null)
                        return;

                    // Clear hot items.
                    if (dtmWidget.Controller != null)
                    {
                        dtmWidget.Controller.ClearHotItems(writeResponse);

                        List<string> writtenNames = (from writeResult in writeResponse
                                             select writeResult.Name).ToList();

                        if (dtmWidget.Controller.BindableItemCollection != null && (writtenNames != null))
                        {
                            foreach (IDataItem item in dtmWidget.Controller.BindableItemCollection)
                            {
                                if (item != null && item.IsInvalidData && (writtenNames.Contains(item.Name)))
                                {
                                    item.IsInvalidData = false;
                                }
                            }
                        }
                    }
                    if (!dtmWidget.Controller.HandleErrorWarningMessages(writeResponse))
                    {
                        //Clear Tab items hot styles
                        (SelectedLauncher as TabControlWidget).ClearTabItemHotStyle(widget);
                        SetActionAreaStatus();
                        return;
                    }
                    SetActionAreaStatus();
                });
            }
        }

        /// <summary>
        /// Check wehter invalid hot items exist or not.
        /// </summary>
        /// <param name="widgets"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool IsInvalidHotItemsExist(List<IWidget> widgets, out StringBuilder errorMsg)
        {
            Boolean invalidItemsExist = false;
            errorMsg = new StringBuilder();
            if (widgets == null)
                return invalidItemsExist;
            foreach (Widget widget in widgets)
            {
                if (widget != null && widget.Controller != null && widget.Controller.BindableItemCollection != null)
                {
                    var query = (from item in widget.Controller.BindableItemCollection
                                 where ((item is DataItem) && (item as DataItem).IsInvalidData)
                                 select item).ToList();

                    if (query != null)
                    {
                        foreach (DataItem dataItem in query)
                        {
                            if (dataItem != null)
                            {
                                String messageBoxMsg = "res_Parameter";
                                String label = dataItem.Definition == null ? dataItem.Name : dataItem.Definition.Label;
                                if ((_Device != null) && (_Device.ResourceProvider != null))
                                {
                                    messageBoxMsg = _Device.ResourceProvider.GetString(messageBoxMsg);
                                    label = _Device.ResourceProvider.GetString(label);
                                }
                                errorMsg.Append(string.Format("{0} : {1} \n", messageBoxMsg, label));
                                if (!(invalidItemsExist))
                                    invalidItemsExist = true;
                            }
                        }
                    }
                }
            }
            return invalidItemsExist;
        }


        #endregion Write Dirty Widget/Hot items

        #region Implementing Dispose Methods


        /// <summary>
        /// Dispose resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            _IsDisposed = true;

            if (disposing)
            {
                if (_Device != null && _Device.FrameUi != null)
                {
                    // Unregister event.
                    _Device.FrameUi.ShowPopup -= ShowOverlay;

                    // Unregister event.
                    _Device.FrameUi.ShowMethod -= ShowMethodOverlay;
                }
                if (_Device != null && _Device.ResourceProvider != null)
                {
                    // Unregister event.
                    _Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                if (_Overlay != null)
                {
                    _Overlay.CloseOverlayClicked -= OnOverlayClosed;
                    _Overlay = null;
                }

                if (_MethodOverlay != null)
                {
                    _MethodOverlay.CloseMethodOverlayClicked -= OnCloseMethodOverlayClicked;
                    _MethodOverlay = null;
                }

                if (SelectedLauncher != null)
                {
                    (SelectedLauncher as TabControlWidget).SelectionChanged -= OnSelectionChanged;
                    (SelectedLauncher as TabControlWidget).WidgetHotStateChanged -= OnWidgetHotStateChanged;
                }

                if (_SelectedMenu != null)
                {
                    _SelectedMenu.Dispose();
                    _SelectedMenu = null;
                }

                if (_WidgetStack != null)
                {
                    //Dispose overlays.
                    _WidgetStack.Clear();
                    _WidgetStack = null;
                }

                if (_MenuList != null)
                {
                    // Dispose DeviceView Menu object
                    _MenuList.Dispose();
                    _MenuList = null;
                }

                if (this._WidgetSetLauncherMap != null)
                {
                    // Dispose all widgets.
                    this._WidgetSetLauncherMap.Dispose();
                    this._WidgetSetLauncherMap = null;
                }

                IWidgetLauncher headerLauncher = HeaderContent as IWidgetLauncher;
                if (headerLauncher != null)
                {
                    headerLauncher.Dispose();
                    headerLauncher = null;
                    HeaderContent = null;
                }

                if (this._Device != null)
                {
                    _Device = null;
                }

                _Log = null;

                if (_Package != null)
                {
                    _Package = null;
                }

                if (_ResourceProvider != null)
                {
                    _ResourceProvider = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion Implementing Dispose Methods


    } // end of class DeviceViewModel
}
