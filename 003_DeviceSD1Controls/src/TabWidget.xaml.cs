/*
 * A widget whose content is one control built from the first child of its definition's View, shown
 * as a tab control without headers. Initialize runs the base setup, initializes the controller,
 * builds the layout and only then subscribes the controller, and it stops when no controller
 * exists. Dispose disposes the created content before the base cleanup.
 */
namespace DeviceSD1.Controls {
  using System;
  using System.Linq;
  using System.Windows;
  using uDPI.Common;
  using uDPI.Device;
  using uDPI.Log;
  using uDPI.UI;

  /// <summary>
  /// Interaction logic for TabWidget.xaml
  /// </summary>
  public partial class TabWidget : WidgetControl {
    #region Object Properties
    /// <summary>
    /// Returns null when Definition holds any other definition type.
    /// </summary>
    public TabWidgetDefinition WidgetDefinition {
      get {
        return Definition as TabWidgetDefinition;
      }
      set { this.Definition = value; }
    }
    #endregion

    public TabWidget() {
      InitializeComponent();
    }

    /// <summary>
    /// Returns null when no device is set, which makes Initialize log an error and stop.
    /// </summary>
    protected override IWidgetController  CreateDeviceWidget() {
      return Device != null ? new WidgetController(Device, Logger) : null;
    }


    public override void Initialize() {
      base.Initialize();

      if (Controller == null) { Logger.Error("TabWidget :: Initialize :  Failed to initialize. Controller is Null", LogType.FILE); return; }

      // The controller is initialized before the layout is built, and Subscribe runs only once the
      // content exists.
      Controller.Initialize();
      BuildLayout();
      Controller.Subscribe();
    }

    /// <summary>
    /// Build TabControl without any header, content will look like a single control.
    /// </summary>
    private void BuildLayout() {
      if (this.WidgetDefinition != null && this.WidgetDefinition.View != null) {
        // Only the first child of the view is used; any further children are ignored.
        TabControlDefinition tabControlDefinition = this.WidgetDefinition.View.Children.FirstOrDefault() as TabControlDefinition;

        if (tabControlDefinition == null) { Logger.Error(string.Format("TabWidget:: BuildLayout : Failed to typecast Widget definition children {0} as TabControl Definition. TabControl Definition is Null", this.WidgetDefinition.View.Children.FirstOrDefault()), LogType.FILE); return; }
        if (Device == null || Device.ControlFactory == null || Controller == null) { Logger.Error(string.Format("TabWidget:: BuildLayout : Failed to Build Layout for {0}. Device or Controller is Null", tabControlDefinition), LogType.FILE); return; }

        IControl uiControl = Device.ControlFactory.CreateControl(Controller, tabControlDefinition);
        // When the factory returns null, the previous content is kept.
        if (uiControl != null) Content = uiControl;
      }
    }

    protected override void Dispose(bool isDisposable) {
      if (isDisposable && this.Content != null) {
        // The created control is disposed before the base cleanup runs.
        IControl disposableContent = this.Content as IControl;
        if (disposableContent != null) {
          disposableContent.Dispose();
          disposableContent = null;
        }
      }
      base.Dispose(isDisposable);
    }

    public void OnCultureChanged(string culture) {
    }
  }
}
