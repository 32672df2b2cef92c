/*
 * Hosts a device's parameter screen: a navigator bar of menus next to a view host where the view
 * model launches widgets. The constructor takes a device and logger and merges the packaged theme
 * into the control's resources. Initialize then builds the DeviceViewModel for one menu group and
 * binds both the control and the navigator bar to it. Tree and tab events from the navigator pass
 * a chosen menu to the MenuSelected event, whose handler launches its widget, first asking whether
 * to write any unsaved edits. Mouse and selection handlers share the _CheckNavigation and
 * _CheckTreeNavigation flags and the menus' IsMenuItem and IsLauncher marks to decide which
 * selection events should launch a widget.
 */
namespace DeviceSD1.Controls
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    

    using uDPI.Log;
    using uDPI.Core;
    using uDPI.Device;
    using uDPI.Common;
    using uDPI.Delegates;
    using uDPI.UI;
    using uDPI.DataTypes;

    using MessageBoxResult = uDPI.Common.MessageBoxResult;

    /// <summary>
    /// Interaction logic for DeviceUIView.xaml
    /// </summary>
    public partial class DeviceUIView : UserControl, IDeviceUIView, IDisposable
    {
        #region Protected Attributes

        /// <summary>
        /// Copied from navigatorBar.SelectedIndex on each preview left mouse press.
        /// </summary>
        private int _SelectedIndex;
        /// <summary>
        /// Set true when a deferred apply prompt starts. While it is true, OnTreeViewSelected and
        /// OnNavigatorBarSelectionChanged ignore selections. Only OnPreviewMouseLeftButtonDown
        /// clears it.
        /// </summary>
        private bool _CheckNavigation;
        /// <summary>
        /// Set by any left mouse press and consumed once by OnTreeViewSelected. When a group node
        /// with children is selected, it moves the launcher mark to the group's first child instead
        /// of raising MenuSelected.
        /// </summary>
        private bool _CheckTreeNavigation;
        private IClientDevice _Device;
        private ILogger _Log;
        private IDPIPackage _Package;
        /// <summary>
        /// Backing delegate for Close; OnCancel invokes it with no arguments.
        /// </summary>
        private CloseEventDelegate _OnClose;
        /// <summary>
        /// Backing delegate for MenuSelected. The parameterless constructor subscribes
        /// OnNavigatorBarMenuSelected, so raising it launches a widget.
        /// </summary>
        private OutlookBarTreeView_Selected _MenuSelected;
        private DeviceViewModel _ViewModel;

        public event CloseEventDelegate Close
        {
            add
            {
                _OnClose += value;
            }
            remove
            {
                _OnClose -= value;
            }
        }

        public delegate void OutlookBarTreeView_Selected(MenuDefinitionData menuSelected);

        public event OutlookBarTreeView_Selected MenuSelected
        {
            add
            {
                _MenuSelected += value;
            }
            remove
            {
                _MenuSelected -= value;
            }
        }

        #endregion

        #region public Definitions

        public DeviceViewModel ViewModel
        {
            get
            {
                return _ViewModel;
            }

            set
            {
                // A null value is ignored, so the current view model and both DataContext bindings
                // stay in place.
                if (value != null)
                {
                    _ViewModel = value;
                    this.DataContext = value;
                    navigatorBar.DataContext = value;
                }
            }
        }

        private bool IsDirty
        {
            get
            {
                // No model or no selected launcher counts as clean, so PrepareToRelease releases
                // without prompting.
                if (ViewModel == null || ViewModel.SelectedLauncher == null)
                {
                    return false;
                }
                // The launcher is read through IWidget here, while navigation reads the same
                // object as TabControlWidget.
                return (ViewModel.SelectedLauncher as IWidget).IsDirty;
            }
        }

        #endregion

        /// <summary>
        /// Constructors
        /// </summary>
        public DeviceUIView()
        {
            InitializeComponent();
            // Routes this control's own MenuSelected event to the widget-launching handler;
            // Dispose removes this subscription.
            MenuSelected += new OutlookBarTreeView_Selected(OnNavigatorBarMenuSelected);
            // Tab focus wraps from the last focusable element inside this control back to the
            // first.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        }

        public DeviceUIView(IClientDevice device, ILogger logger)
            : this()
        {
            _Log = logger;
            _Device = device;
            // The device must be non-null, because its Package is read at once.
            _Package = _Device.Package;
            // Runs at construction, before Initialize creates any view model.
            InitializeControlDictionary();
        }

        /// <summary>
        ///  Initialize device view
        /// </summary>
        /// <param name="menuName">Name of the menu group to show</param>
        /// <returns>True if the view was initialized</returns>
        public bool Initialize(string menuName)
        {
            // Each failure path logs and returns false without touching ViewModel, so any earlier
            // view model stays bound.
            bool bResult = false;
            if (_Device == null)
            {
                _Log.Error("DeviceView::Initialize: Failed to initialize the view. Device Pinter is null");
                return bResult;
            }

            if (_Device.UIConfiguration == null)
            {
                _Log.Error("DeviceView::Initialize: Failed to initialize the view. UI Configuration Pinter is null");
                return bResult;
            }

            // menuName selects one menu group from the device's UI configuration; an unknown name
            // yields null and a false result.
            MenuGroupDefinition menuGroupDefinition = _Device.UIConfiguration.GetMenuGroupDefinition(menuName);
            if (menuGroupDefinition == null)
            {
                _Log.Error(string.Format("DeviceView::Initialize: Failed to initialize the view. MenuGroupDefinition is not found for the menu {0}", menuName));
                return bResult;
            }

            bResult = true;
            // Setting ViewModel also rebinds DataContext on this control and on navigatorBar. The
            // header section is loaded only after that binding.
            ViewModel = new DeviceViewModel(menuGroupDefinition, _Device, _Log);
            ViewModel.LoadHeaderSection();

            return bResult;
        }

        /// <summary>
        /// Invoke refresh on current widget
        /// </summary>
        public void Refresh()
        {
            if (ViewModel != null)
            {
                ViewModel.Refresh();
            }
        }

        /// <summary>
        /// Prepare for Release
        /// </summary>
        /// <returns>True - the view can be released</returns>
        public bool PrepareToRelease()
        {
            bool result = true;
            // A clean or absent launcher releases at once with no prompt.
            if (!IsDirty)
            {
                return result;
            }
            // Without a resource provider the prompt text cannot be fetched, so release proceeds
            // without writing the edits.
            if (_Device == null || _Device.ResourceProvider == null)
            {
                return result;
            }
            string applyText = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
            string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");

            // Yes/No prompt with Yes as the default. Only Yes writes; any other answer writes
            // nothing and still lets release go ahead.
            MessageBoxResult confirmResult = _Device.ShowMessageBox(applyText, applicationTitle, MessageButtons.YesNo, MessageType.Information, MessageBoxResult.Yes);

            if (confirmResult == MessageBoxResult.Yes)
            {
                if (ViewModel != null && ViewModel.SelectedLauncher != null)
                {
                    // Only the dirty child widgets of the selected launcher are written, each with
                    // its own hot items and its own operation mode.
                    foreach (IWidget widget in (ViewModel.SelectedLauncher as IWidget).Widgets)
                    {
                        if (widget != null && widget.IsDirty)
                        {
                            DpiList<WriteSpecifier> hotItems = widget.Controller.GetHotItems();
                            OperationContext ctxt = new OperationContext
                            {
                                OperationMode = widget.Mode,
                                Priority = Priorities.Low
                            };

                            // The write is issued at low priority with an empty callback, so this
                            // method returns without waiting for or checking the results.
                            _Device.Write(ctxt, hotItems, (DpiList<WriteResult> writeResult) => { });
                        }
                    }
                }
            }
            // Always true: the user cannot veto release from this prompt.
            return result;
        }

        /// <summary>
        /// Firing online state change events widget
        /// </summary>
        /// <param name="state">connection status</param>
        public void OnOnlineStateChanged(bool state)
        {
            // These flags are set on the caller's thread. The widget updates below are posted to
            // the control's dispatcher and run later on the UI thread.
            ViewModel.IsOnlineStateChangeFired = true;
            ViewModel.IsEnabled = state;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Every tab widget set in the launcher map is switched to the new state, then
                // every widget owned by the device.
                foreach (TabControlWidget widgetSet in ViewModel.WidgetSetLauncherMap)
                {
                    if (widgetSet != null)
                    {
                        widgetSet.SetControlState(state);
                    }
                }

                if (_Device != null && _Device.WidgetCollection != null)
                {
                    foreach (IWidgetController widgetController in _Device.WidgetCollection)
                    {
                        if (widgetController != null && widgetController.Widget != null)
                        {
                            var widget = widgetController.Widget as IWidget;
                            if (widget == null)
                            {
                                _Log.Error("DeviceView::OnOnlineStateChanged: Failed to typecast widget as IWidget. Widget is Null");
                                continue;
                            }
                            widget.SetEnableState(state);
                        }
                    }
                }
            }));
        }

        #region Private Methods

        /// <summary>
        /// Initialize Controls Resource Dictionary for and from Theme.xaml
        /// </summary>
        private void InitializeControlDictionary()
        {
            // The theme is loaded only when device, definition, package and package info are all
            // present; otherwise nothing is merged and nothing is logged.
            if (_Device != null && _Device.DeviceDefinition != null && _Device.Package != null && _Device.DeviceDefinition.PacakgeInfo != null)
            {
                using (Stream themeStream = _Device.Package.GetFileStream(_Device.DeviceDefinition.PacakgeInfo.Theme))
                {
                    if (themeStream != null)
                    {
                        // The theme file must have a ResourceDictionary root. XamlReader.Load
                        // throws on malformed XAML, and the cast throws for any other root type.
                        ResourceDictionary resourceDictionary = (ResourceDictionary)XamlReader.Load(themeStream);
                        // Added to MergedDictionaries rather than replacing Resources, so
                        // resources declared in the control's own XAML stay available.
                        this.Resources.MergedDictionaries.Add(resourceDictionary);
                        themeStream.Close();
                    }
                    else
                    {
                        _Log.Error(string.Format("DeviceView:: InitializeControlDictionary : Failed to load Theme file."));
                    }
                }
            }
        }

        private void OnNavigatorBarMenuSelected(MenuDefinitionData currentMenu)
        {
            // A menu with children is a group, not a launchable page, so nothing is launched for
            // it.
            if (currentMenu != null && currentMenu.Children != null && currentMenu.Children.Count > 0)
            {
                // When the previous selection was also a group, the launcher mark moves to this
                // group's first child and off the previous group.
                if (ViewModel.SelectedMenu != null && ViewModel.SelectedMenu.Children != null && ViewModel.SelectedMenu.Children.Count > 0)
                {
                    currentMenu.Children[0].IsLauncher = true;
                    ViewModel.SelectedMenu.IsLauncher = false;
                }
                return;
            }

            // Called before the dirty check, so it runs whether the widget is launched now or
            // after the prompt.
            ViewModel.SetTabItemIndex();
            try
            {
                if (ViewModel.SelectedLauncher != null)
                {
                    {
                        // Dirty launcher: the prompt is posted to the current dispatcher rather
                        // than shown inline. This handler returns first, and the new widget is
                        // launched only after the user answers.
                        if ((ViewModel.SelectedLauncher as TabControlWidget).IsDirty)
                        {
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Blocks the tree and tab selection handlers while the prompt is
                                // pending. The flag stays set until the next preview mouse press.
                                _CheckNavigation = true;
                                if (_Device == null || _Device.ResourceProvider == null)
                                {
                                    return;
                                }
                                string applyText = _Device.ResourceProvider.GetString("res_ApplyMsgbox");
                                string applicationTitle = _Device.ResourceProvider.GetString("res_ApplicationTitle");

                                MessageBoxResult confirmResult = _Device.ShowMessageBox(applyText, applicationTitle, MessageButtons.YesNo, MessageType.Information, MessageBoxResult.Yes);

                                // No clears the pending hot items and launches directly, skipping
                                // RemoveAll on the old launcher.
                                if (confirmResult == MessageBoxResult.No)
                                {
                                    ViewModel.ClearHotItems();
                                    ViewModel.LaunchWidget(currentMenu);
                                    return;
                                }
                                else if (confirmResult == MessageBoxResult.Yes)
                                {
                                    // Yes writes every widget's items, then falls through to
                                    // RemoveAll and the launch.
                                    ViewModel.WriteAllWidgetItems();
                                }
                                else
                                {
                                    // Any other answer clears hot items and resets the tab hot
                                    // style once the launcher reports clean, then also replaces
                                    // the widget.
                                    ViewModel.ClearHotItems();
                                    var widget = ViewModel.SelectedLauncher as TabControlWidget;
                                    if (widget != null && !widget.IsDirty)
                                    {
                                        widget.ClearTabControlHotStyle();
                                    }
                                }

                                (ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                                // The old launcher's content is removed before the new menu is
                                // launched.
                                ViewModel.LaunchWidget(currentMenu);
                            }));
                        }
                        else
                        {
                             (ViewModel.SelectedLauncher as TabControlWidget).RemoveAll();
                             // Clean launcher: it is replaced immediately, with no prompt.
                             ViewModel.LaunchWidget(currentMenu);
                        }
                    }
                }
                else
                {
                    // No launcher exists yet, so the menu is launched directly.
                    ViewModel.LaunchWidget(currentMenu);
                }
            }
            catch (Exception ex)
            {
                // The try covers only the synchronous path; exceptions inside the posted prompt
                // action are not caught here. The inner exception's message is logged when there
                // is one.
                _Log.Fatal("DeviceView :: NavigatorBar_MenuSelected : Exception while navigating " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }
        }


        private void OnTreeViewSelected(object sender, RoutedEventArgs e)
        {
            // The widget stack is cleared on every tree selection, before any check of
            // _MenuSelected or _CheckNavigation.
            ViewModel.WidgetStack.Clear();
            if (_MenuSelected != null)
            {
                TreeView tree = e.Source as TreeView;
                if (tree != null)
                {
                    if (tree.SelectedItem != null)
                    {
                        if (ViewModel != null)
                        {
                            // Selections made while a deferred apply prompt is pending are
                            // ignored.
                            if (!_CheckNavigation)
                            {
                                MenuDefinitionData currentMenu = tree.SelectedItem as MenuDefinitionData;
                                if (currentMenu != null)
                                {
                                    // Menu items launch directly through MenuSelected.
                                    if (currentMenu.IsMenuItem)
                                    {
                                        _MenuSelected(currentMenu);
                                    }
                                    else
                                    {
                                        // A group node selected by a mouse press only moves the
                                        // launcher mark: all children are unmarked, the first is
                                        // marked, and the previous menu's mark is removed, without
                                        // raising MenuSelected. The flag is consumed, so the next
                                        // selection of the group launches its first child.
                                        if (currentMenu.Children.Count > 0 && _CheckTreeNavigation)
                                        {
                                            _CheckTreeNavigation = false;
                                            currentMenu.Children.ForEach(child => { child.IsLauncher = false; });
                                            currentMenu.Children[0].IsLauncher = true;
                                            ViewModel.SelectedMenu.IsLauncher = false;
                                            return;
                                        }
                                        if (!currentMenu.IsMenuItem)
                                        {
                                            // Otherwise a group node launches its first child.
                                            _MenuSelected(currentMenu.Children[0]);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            // Both apply actions are disabled before the write starts.
            ViewModel.ApplyEnable = ViewModel.ApplyAllEnable = false;
            ViewModel.WriteActiveWidgetItems();
        }

        private void OnApplyAll(object sender, RoutedEventArgs e)
        {
            ViewModel.ApplyEnable = ViewModel.ApplyAllEnable = false;
            ViewModel.WriteAllWidgetItems();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Nothing happens when there are no subscribers.
            if (_OnClose != null)
            {
                _OnClose();
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Records the navigator's selected tab index at the moment of the press.
            _SelectedIndex = navigatorBar.SelectedIndex;
            // Reset on each press, so navigation handling resumes after an earlier deferred
            // prompt.
            _CheckNavigation = false;
            TabControl tabControl = e.Source as TabControl;

            if (tabControl != null)
            {
                if (tabControl.SelectedContent != null)
                {
                    if (ViewModel != null)
                    {
                        if (!_CheckNavigation)
                        {
                            MenuDefinitionData selectedMenu = tabControl.SelectedContent as MenuDefinitionData;
                            if (selectedMenu != null)
                            {
                                // The tab content under the press is marked as a menu item.
                                // OnNavigatorBarSelectionChanged later clears the mark on
                                // whichever tab becomes selected.
                                selectedMenu.IsMenuItem = true;
                            }
                        
                        }
                    }
                }
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arms the one-shot flag that OnTreeViewSelected reads for group nodes.
            _CheckTreeNavigation = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Tab and Ctrl+Shift+Tab are swallowed so the keyboard cannot switch tabs. The
            // modifier test is exact, so combinations with extra modifiers such as Alt pass
            // through.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Tab)
            {
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        private void OnNavigatorBarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = e.Source as TabControl;

            if (tabControl != null)
            {
                if (tabControl.SelectedContent != null)
                {
                    if (ViewModel != null)
                    {
                        // Skipped while a deferred apply prompt is pending, so the menu's existing
                        // mark is kept.
                        if (!_CheckNavigation)
                        {
                            MenuDefinitionData selectedMenu = tabControl.SelectedContent as MenuDefinitionData;
                            if (selectedMenu != null)
                            {
                                selectedMenu.IsMenuItem = false;
                            }
                        }
                    }
                }
            }
        }

        private void OntvNavigationLoaded(object sender, RoutedEventArgs e)
        {
            // The tree lives in the navigator bar's template, so it is found by name; without that
            // part the method returns.
            TreeView treeView = navigatorBar.Template.FindName("tvNavigation", navigatorBar) as TreeView;
            if (treeView == null)
            {
                return;
            }

            // Only the first root item is used. ContainerFromIndex returns null if its container
            // has not been generated yet, and then nothing is selected.
            TreeViewItem firstTreeItem = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromIndex(0);
            if (firstTreeItem == null)
            {
                return;
            }

            // Two levels below the first root are scanned. Each child marked IsFirstInGroup is
            // selected and raised through MenuSelected, so several groups can each trigger a
            // launch.
            foreach (object item in firstTreeItem.Items)
            {
                TreeViewItem treeItem = firstTreeItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeItem != null && treeItem.Items.Count > 0)
                {
                    foreach (object menuItem in treeItem.Items)
                    {
                        TreeViewItem childItem = treeItem.ItemContainerGenerator.ContainerFromItem(menuItem) as TreeViewItem;
                        if (childItem != null && ((menuItem as MenuDefinitionData).IsFirstInGroup))
                        {
                            childItem.IsSelected = true;
                            _MenuSelected(menuItem as MenuDefinitionData);
                        }
                    }
                }
            }
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The template lookup and the unsubscriptions need navigatorBar, so they run
                // before it is removed and nulled below.
                if (navigatorBar != null)
                {
                    TreeView treeView = navigatorBar.Template.FindName("tvNavigation", navigatorBar) as TreeView;
                    if (treeView != null)
                    {
                        // Only the container of the items view's current item is unhooked from
                        // OnTreeViewSelected.
                        TreeViewItem currentItem = treeView.ItemContainerGenerator.ContainerFromItem(treeView.Items.CurrentItem) as TreeViewItem;
                        if (currentItem != null)
                        {
                            currentItem.Selected -= new RoutedEventHandler(OnTreeViewSelected);
                        }
                    }

                    MenuSelected -= new OutlookBarTreeView_Selected(OnNavigatorBarMenuSelected);
                    navigatorBar.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                    navigatorBar.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
                }

                // Named elements are removed from the grid and unregistered from this control's
                // name scope before their fields are nulled.
                if (gdParameter != null)
                {
                    gdParameter.Children.Remove(navigatorBar);
                    this.UnregisterName("navigatorBar");
                    navigatorBar = null;

                    gdParameter.Children.Remove(viewHost);
                    this.UnregisterName("viewHost");
                    viewHost = null;

                    this.UnregisterName("gdParameter");
                    gdParameter = null;
                }

                // The view model is disposed only after the navigator and view host have been
                // detached.
                if (ViewModel != null)
                {
                    ViewModel.Dispose();
                    ViewModel = null;
                }

                // After this, calling Initialize fails its device check and returns false.
                _Device = null;
                _Package = null;
            }
        }

        #endregion
    }
}
