/*
 * Hosts a set of child widgets as tabs, one tab per widget, built from a named element of the
 * device's UI configuration. BuildWidget reads the "widgetSection" section, creates and registers
 * a controller, then has the device's control factory create each child, which AddWidget wraps in
 * a TabItem whose visibility follows the child's IncludeIf feature check. _WidgetStack tracks the
 * added widgets so the dirty check, enable state, visibility refresh, hot-color clearing and
 * removal can walk them. On each tab selection change the previous widget's tab is colored and
 * that widget deactivated, then the newly selected one is activated. TabControlWidgetCollection is
 * a separate keyed widget collection that disposes its items.
 */
namespace DeviceSD1.Controls {
  using System;
  using System.Diagnostics;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Threading;
  using uDPI.Common;
  using uDPI.Device;
  using uDPI.Configuration;
  using uDPI.Log;
  using uDPI.UI;

  /// <summary>
  /// Interaction logic for TabControlWidget.xaml
  /// </summary>
  
  public partial class TabControlWidget : TabControl, IWidget {
    #region Property Declarations
    public virtual bool EnableCloseWidget { get; set; }
    #endregion

    #region IWidget Member
    public string WidgetName { get; set; }

    public ControlDefinition Definition { get; set; }

    public IWidgetController Controller { get; set; }

    public IClientDevice Device { get; set; }

    public ILogger Logger { get; set; }

    /// <summary>
    /// Subscribers are stored in _WidgetHotStateChanged and invoked by OnWidgetHotStateChanged
    /// whenever any child added through AddWidget raises its own hot-state event.
    /// </summary>
    public event WidgetHotStateChangeDelegate WidgetHotStateChanged {
      add { _WidgetHotStateChanged += value; }
      remove { _WidgetHotStateChanged -= value; }
    }
    /// <summary>
    /// Holds the widgets in the order AddWidget appended them; Dispose sets it to null, after which
    /// Widgets returns null.
    /// </summary>
    private UIWidgetCollection _WidgetStack;
    public UIWidgetCollection Widgets {
      get { return _WidgetStack; }
    }

    public OperationMode Mode { get; set; }
    #endregion
    
    #region Local Variables Declaration
    private BrushConverter _BrushConverter;
    private WidgetHotStateChangeDelegate _WidgetHotStateChanged;
    /// <summary>
    /// Content of the currently selected tab, set by UpdateActiveWidget and used on the next
    /// selection change to recolor and deactivate that tab's widget.
    /// </summary>
    private IWidget _ActiveWidget;

    public bool _Enabled;
    #endregion

    #region Constructors
    public TabControlWidget() {
      InitializeComponent();
      _WidgetStack = new UIWidgetCollection();
      _BrushConverter = new BrushConverter();
    }
    #endregion
    
    #region  Event Methods
    /// <summary>
    /// True as soon as one tracked widget reports dirty; an empty stack, or one nulled by Dispose,
    /// gives false.
    /// </summary>
    public bool IsDirty {
        get {
          if (_WidgetStack != null) {
            if (_WidgetStack.Where(widget => widget.IsDirty).FirstOrDefault() != null) return true;
            else return false;
          }
          return false;
        }
    }
    #endregion

    #region Common Methods
    public void Initialize()
    {
    }

    internal void OnTabWidgetSelectionChanged(object sender, SelectionChangedEventArgs e){
      // SelectionChanged bubbles up from selectors inside the tab content, such as list or combo
      // boxes, so only events raised by a TabControl change the active widget.
      if (e.Source is TabControl) {
        UpdateActiveWidget();
      }
    }

    /// <summary>
    /// Builds the widget.
    /// </summary>
    /// <param name="tabName"></param>
    public void BuildWidget(string tabName) {
      // Device, its UIConfiguration and Logger must be set before this call; each early return
      // leaves the control with no tabs.
      if (Device == null || Device.UIConfiguration == null) { Logger.Error("TabControlWidget :: BuildWidget : Device is Null.", LogType.FILE);return; }
      uDPI.Configuration.Section section = Device.UIConfiguration.GetSection("widgetSection");
      if (section == null) { Logger.Error("TabControlWidget :: BuildWidget : Section is Null.", LogType.FILE); return; }
      IConfigurationElement configurationElement = section.GetElement(tabName);
      if (configurationElement == null) { Logger.Info("TabControlWidget :: BuildWidget : TabWidgetDefination is Null.", LogType.FILE);return; }

      // The controller gets its definition and this control as its widget, and it is registered
      // with the device before the factory check, so it stays registered even when no children are
      // created.
      Controller = Device != null ? new WidgetController(Device, Device.Logger) : null;
      if (Controller != null) {
        Controller.Device = Device;
        Controller.Initialize();
        Controller.Definition = configurationElement as WidgetDefinition;
        Controller.Widget = this;
      }
      Device.AddWidget(Controller);

      if (Device.ControlFactory == null) { Logger.Info("TabControlWidget :: BuildWidget : Device.ControlFactory is Null.", LogType.FILE); return; }

      foreach (IConfigurationElement consoleWidget in configurationElement.Children) {
        WidgetDefinition childDefinition = (WidgetDefinition)consoleWidget;
        if (childDefinition == null) { Logger.Info("TabControlWidget :: BuildWidget : WidgetDefinition is Null.", LogType.FILE); continue; }

        IWidget widget = Device.ControlFactory.CreateWidget(Device, childDefinition, Mode);
        if (widget == null) { Logger.Error("TabControlWidget :: BuildWidget : widget is not loading.", LogType.FILE); continue; }

        // Continue lets the Tab key move focus out of the child into the next element instead of
        // cycling inside it.
        KeyboardNavigation.SetTabNavigation(widget as UIElement, KeyboardNavigationMode.Continue);
        // Every child receives the parent's tab name, so Remove matches children by
        // Definition.Name rather than by WidgetName.
        widget.WidgetName = tabName;
        widget.EnableCloseWidget = true;
        AddWidget(widget);
      }

      // The handler is attached once all tabs exist; each further call to BuildWidget adds another
      // subscription.
      this.SelectionChanged += new SelectionChangedEventHandler(OnTabWidgetSelectionChanged);
    }

    /// <summary>
    /// Adds the Widget to the TabWidget. This widget would be loaded with TabItem Header specified in UI.xml
    /// </summary>
    /// <param name="widget">IWidget</param>
    public void AddWidget(IWidget widget) {
      if (widget == null) { Logger.Error("TabControlWidget :: AddWidget : Widget is Null.", LogType.FILE); return; }
      IControl widgetControl = widget as IControl;
      if (widgetControl == null || widgetControl.Definition == null || Device == null) { Logger.Error("TabControlWidget :: AddWidget : widgetControl loading failed.", LogType.FILE); return; }

      // An empty IncludeIf always shows the tab; otherwise the device's feature set must match it.
      // A non-matching tab is collapsed but still kept in Items and _WidgetStack, so
      // RefreshTabItems can show it later.
      bool isVisible = string.IsNullOrEmpty(widgetControl.Definition.IncludeIf) || Device.IsFeatureSetMatch(widgetControl.Definition.IncludeIf);
      widget.WidgetHotStateChanged += new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);

      TabItem tabItem = new TabItem() {
        Header = (Device.ResourceProvider != null) ? Device.ResourceProvider.GetString(widgetControl.Definition.Label) : widgetControl.Definition.Label,
        Content = widget,
        Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed
      };

      KeyboardNavigation.SetTabNavigation(tabItem, KeyboardNavigationMode.Continue);
      // Items and _WidgetStack grow together; later lookups find a widget's tab by comparing
      // TabItem.Content with the widget.
      _WidgetStack.Add(widget); //keep track of all widget on this tabwidget
      this.Items.Add(tabItem);
    }

    private void OnWidgetHotStateChanged() {
      // The delegate is null while nobody has subscribed to WidgetHotStateChanged.
      if (_WidgetHotStateChanged != null) _WidgetHotStateChanged();
    }

    //This method enable Tab Widget
    public void SetControlState(bool state) {
      // Called off the UI thread, the call is reposted asynchronously with BeginInvoke, so it
      // returns before any child's state has changed.
      if (this.Dispatcher.CheckAccess()) {
        //Enable the TabWidgetstatus
        foreach (IWidget widget in _WidgetStack) {
          if (widget == null) {
            Logger.Error("TabControlWidget :: SetControlState :Failed to get widget from UI Widget Collection. Widget is Null", LogType.FILE);
            continue;
          }
          widget.SetEnableState(state);
        }
      }
      else
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => SetControlState(state)));
    }

    private Brush GetBrush() {
      // A frozen brush cannot be modified and may be shared across threads; the color matches the
      // one ClearTabItemHotStyle restores.
      Brush brush = (Brush)_BrushConverter.ConvertFrom("#d4d0c8");
      brush.Freeze();
      return brush;
    }

    //This clears hot item in the tab control
    public void ClearTabItemHotStyle(IWidget widget) {
      if (widget == null) {
        Logger.Error("TabControlWidget :: ClearTabItemHotStyle :Failed to Clear Tab HotItem. widget is Null", LogType.FILE);
        return;
      }
      // Only clean widgets get their tab reset, so a dirty tab keeps its highlight.
      if(!widget.IsDirty) {
        // SingleOrDefault throws if two tabs hold the same widget, and Cast throws if any item is
        // not a TabItem.
        TabItem currentTab = Items.Cast<TabItem>().Where(t => t.Content == widget).SingleOrDefault();
        if (currentTab != null) {
          Brush tabItemColor = (Brush)_BrushConverter.ConvertFrom("#d4d0c8"); //set to normal color
          currentTab.Background = tabItemColor;
        }
      }
    }

    public void Remove(string widgetName) {
      // The first widget whose definition name matches is deactivated and closed, but it stays in
      // _WidgetStack and in Items.
      IWidget widget = _WidgetStack.Where(candidate => candidate != null && candidate.Definition != null && candidate.Definition.Name == widgetName).FirstOrDefault();
      if (widget == null) { Logger.Error(string.Format("TabControlWidget :: Remove : Widget {0} is not found.", widgetName), LogType.FILE); return; }
      widget.DeactivateWidget();
      widget.Close();
    }

    public void RemoveAll() {
      if (_WidgetStack != null) {
        // Each element is cast to WidgetControl, so every tracked widget must be one.
        foreach (WidgetControl widgetControl in _WidgetStack) {
          if (widgetControl != null) {
            widgetControl.DeactivateWidget();
            widgetControl.Close();
          }
        }
      }
    }

    /// <summary>
    /// Re-evaluates every child's IncludeIf against the current device feature set, shows or
    /// collapses its tab, and resets the color of clean tabs.
    /// </summary>
    public void RefreshTabItems() {
      if (_WidgetStack == null) {
        Logger.Error("TabControlWidget :: RefreshTabItems: Failed to Refresh Tab Items. WidgetStack is Null", LogType.FILE);
        return;
      }
      foreach (IWidget widget in _WidgetStack) {
        if (widget == null) {
          Logger.Error("TabControlWidget :: RefreshTabItems: Failed to get Widget from UI Widget Collection. Widget is Null", LogType.FILE);
          continue;
        }
        WidgetDefinition widgetDefinition = widget.Definition as WidgetDefinition;
        if (widgetDefinition == null) {
          Logger.Error(string.Format("TabControlWidget :: RefreshTabItems: Failed to typecast Widget {0} as Widget Definition. Widget Definition is Null", widget.Definition), LogType.FILE);
          continue;
        }
        bool isVisible = string.IsNullOrEmpty(widgetDefinition.IncludeIf) || Device.IsFeatureSetMatch(widgetDefinition.IncludeIf);
        RefreshTabItem(widget, isVisible);
        ClearTabItemHotStyle(widget);
      }
      // Re-renders the item views so the visibility changes show.
      Items.Refresh();
    }

    private void RefreshTabItem(IWidget widget, bool isVisible) {
      TabItem tabItem = Items.Cast<TabItem>().Where(t => t.Content == widget).SingleOrDefault();
      if (tabItem == null) return;
      // Unlike SetControlState, the cross-thread case uses a synchronous Invoke, so visibility is
      // set before the method returns.
      if (this.Dispatcher.CheckAccess())
        tabItem.Visibility = (isVisible) ? Visibility.Visible : Visibility.Collapsed;
      else
        this.Dispatcher.Invoke(new Action(() => tabItem.Visibility = (isVisible) ? Visibility.Visible : Visibility.Collapsed));
    }

    public void ClearTabControlHotStyle(){
      if (_WidgetStack == null) {
        Logger.Error("TabControlWidget :: ClearTabControlHotStyle : Failed to Clear TabControl HotStyle. WidgetStack is Null", LogType.FILE);
        return;
      }
      foreach (IWidget widget in _WidgetStack) {
        if (widget == null) {
          Logger.Error("TabControlWidget :: ClearTabControlHotStyle: Failed to get Widget from UI Widget Collection. Widget is Null", LogType.FILE);
          continue;
        }
           ClearTabItemHotStyle(widget);
      }
    }

    /// <summary>
    /// Deactivate and Activate every time a new TabItem Selected.
    /// </summary>
    private void UpdateActiveWidget() {
      // The tab being left stays yellow if its widget is dirty and otherwise gets the normal
      // brush, then its widget is deactivated.
      if (_ActiveWidget != null) {
        TabItem oldTabItem = Items.Cast<TabItem>().Where(tabItem => tabItem.Content == _ActiveWidget).SingleOrDefault();
        if (oldTabItem != null) {
            oldTabItem.Background = _ActiveWidget.IsDirty ? Brushes.Yellow : GetBrush();
        }
        _ActiveWidget.DeactivateWidget();
      }
      // With no selection the old widget is deactivated, but _ActiveWidget still refers to it.
      if (this.SelectedItem == null) return;
      TabItem activeTabItem = this.SelectedItem as TabItem;
      if (activeTabItem == null) { Logger.Info("TabControlWidget :: UpdateActiveWidget : Selected TabItem is null.", LogType.FILE); return; }
      _ActiveWidget = activeTabItem.Content as IWidget;
      if (_ActiveWidget == null) { Logger.Info("TabControlWidget :: UpdateActiveWidget : ActiveWidget is null.", LogType.FILE); return; }
      _ActiveWidget.ActivateWidget();
      if (Device == null) { Logger.Debug("TabControlWidget :: UpdateActiveWidget : Device is null", LogType.FILE); return; }
      // Runs after activation; on an observer device the newly active widget is then disabled.
      Device.RefreshWidgets();
      if (Device.IsObserver)
        _ActiveWidget.SetEnableState(false);
    }

    //This property used to get the active tab widget
    public IWidget ActiveWidget {
      get { return _ActiveWidget; }
    }

    #region Object Life Cycle Events
    /// <summary>
    /// The backing field is set first, and the IsEnabled update is marshalled synchronously when
    /// called off the UI thread.
    /// </summary>
    public bool Enabled {
      get { return _Enabled; }
      set {
        _Enabled = value;
        if (!this.Dispatcher.CheckAccess())
          this.Dispatcher.Invoke(new Action(() => { this.IsEnabled = _Enabled; }));
        else
          this.IsEnabled = _Enabled;
      }
    }
    public bool _Visible;
    /// <summary>
    /// Like Enabled, except that false collapses the control instead of hiding it.
    /// </summary>
    public bool Visible {
      get { return _Visible; }
      set {
        _Visible = value;
        if(!this.Dispatcher.CheckAccess())
            this.Dispatcher.Invoke(new Action(() => {this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;}));
        else
            this.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// These IWidget members do nothing here; children are handled through SetControlState, Remove,
    /// RemoveAll and the hot-style methods.
    /// </summary>
    public void SetHeaderLabel(string str) {}
    public void CancelChanges() {}
    public void ActivateWidget() {}
    public void DeactivateWidget() {}
    public void ClearHotItems() { }
    public void SetEnableState(bool state) { }
    public void Close() {}

    /// <summary>
    /// This method performs the final cleanup after tbe object goes out of scope.
    /// </summary>
    public void Dispose() {
      // Removing a new delegate instance works because delegates are equal when their target and
      // method match.
      this.SelectionChanged -= new SelectionChangedEventHandler(OnTabWidgetSelectionChanged);
      if(_WidgetStack != null) {
        foreach(IWidget widget in _WidgetStack) {
          widget.WidgetHotStateChanged -= new WidgetHotStateChangeDelegate(OnWidgetHotStateChanged);
        }
        // Once the stack is null, IsDirty returns false and most other methods log an error and
        // return.
        _WidgetStack.Dispose();
        _WidgetStack = null;
      }
      _ActiveWidget = null;
      this.Items.Clear();
     }
    #endregion

    #endregion
  }

  /// <summary>
  /// Keyed by each widget's Name, so adding two widgets with the same Name throws
  /// ArgumentException. Dispose disposes every non-null widget and then empties the collection.
  /// </summary>
  public class TabControlWidgetCollection : System.Collections.ObjectModel.KeyedCollection<string, IWidget>, IDisposable {
    protected override string GetKeyForItem(IWidget item) {
      return item.Name;
    }

    #region IDisposable Member

    public void Dispose() {
      Dispose(true);
    }

    private void Dispose(bool disposable) {
      if (disposable) {
        foreach(IWidget widget in this) {
          if(widget != null) {
            widget.Dispose();
          }
        }
        this.Clear();
      }
    }

    #endregion
  }
}
