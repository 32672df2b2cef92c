/*
 * WPF widget that builds its content from a WidgetDefinition's view and manages the data items
 * behind that content. Initialize runs base setup and initializes the controller. BuildLayout then
 * takes the view's first child as a layout definition, asks the device control factory for a
 * control and places it in WidgetGroupInner. Each failure along that path logs an error and leaves
 * the inner content unset. SetEnableState and ClearHotItems act on that content and on the
 * controller's bindable items, and Dispose releases the content control and the language handler.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.UI;
using System.Linq;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Widget Control
    /// </summary>
    public partial class Widget : WidgetControl, IWidget
    {
        /// <summary>
        /// Gets or sets Widget definition
        /// </summary>
        public WidgetDefinition WidgetDefinition { get { return Definition as WidgetDefinition; } set { this.Definition = value; } }
        public Widget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the layout.
        /// </summary>
        private void BuildLayout()
        {
            // WidgetDefinition is Definition cast with as, so a definition of another type also
            // reads as null here.
            if (WidgetDefinition == null || WidgetDefinition.View == null)
            {
                Logger.Error("Widget::BuildLayout: Failed to build Widget. Widget Definition is null");
                return;
            }

            ViewDefinition viewDefinition = this.WidgetDefinition.View;

            // Children must exist. An empty list passes this test and is caught below, because
            // FirstOrDefault then yields null.
            if (viewDefinition == null || viewDefinition.Children == null)
            {
                Logger.Error("Widget::BuildLayout: Failed to build Widget. Widget View Definition is null");
                return;
            }

            // Only the first child is used. Later children are ignored, and a first child that is
            // not a LayoutDefinition fails the cast.
            LayoutDefinition layoutDefinition = viewDefinition.Children.FirstOrDefault() as LayoutDefinition;

            if (layoutDefinition == null)
            {
                Logger.Error(string.Format("Widget::BuildLayout: Failed to build Widget. Unable to typecast View Definition Children for widget definition {0} to LayoutDefinition", WidgetDefinition.Name));
                return;
            }


            // The factory needs both the device's ControlFactory and this widget's Controller, so
            // either one missing stops the build.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("Widget::BuildLayout: Failed to build Widget control for the definition {0}. Device or ControlFactory or Controller object is null", layoutDefinition.Name));
                return;
            }

            // Ignoring the tab navigation for trend dropdowns in widget UI.

            KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.None);

            // The factory builds the control from the layout definition using this widget's
            // controller.
            IControl control = Device.ControlFactory.CreateControl(Controller, layoutDefinition);
            if (control == null)
            {
                Logger.Error(string.Format("Widget::BuildLayout: Failed to build Widget control for the definition {0} ", layoutDefinition.Name));
                return;
            }

            // Content is assigned only for a non-null control, so on failure the inner group keeps
            // whatever it held before.
            WidgetGroupInner.Content = control;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (Controller == null)
            {
                Logger.Error("Widget::Initialize: Failed to Initialize Widget. Controller object is null");
                return;
            }

            // The controller is initialized before BuildLayout, so it is ready when the factory
            // receives it. A null controller ends Initialize with nothing built and no language
            // subscription.
            Controller.Initialize();
            BuildLayout();

            // The handler is removed again in Dispose, provided the controller and its resource
            // provider still exist then.
            Controller.ResourceProvider.LanguageChanged += new uDPI.Localization.LanguageChangedDelegate(OnLanguageChanged);

        }

        /// <summary>
        /// Changes the language for the widget.
        /// </summary>
        /// <param name="culture">culture.</param>
        private void OnLanguageChanged(string culture)
        {

        }

        /// <summary>
        /// Sets the enable state for widget.
        /// </summary>
        /// <param name="state">state.</param>
        public void SetEnableState(bool state)
        {
            // The method can be called from any thread. Off the UI thread the call is queued with
            // BeginInvoke and re-enters on the dispatcher thread, so the caller returns before the
            // state is applied.
            if (this.Dispatcher.CheckAccess())
            {
                if (WidgetGroupInner != null)
                {
                    WidgetGroupInner.IsEnabled = state;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => SetEnableState(state)));
            }
        }

        /// <summary>
        /// Clears the hot items in the widget.
        /// </summary>
        public void ClearHotItems()
        {
            // Nothing is reverted unless the controller reports itself dirty.
            if (Controller != null && Controller.IsDirty)
            {
                foreach (DataItem dataItem in Controller.BindableItemCollection)
                {
                    if (dataItem == null)
                    {
                        Logger.Debug(string.Format("Widget::ClearHotItems: Failed to get DataItem from Bindable ItemCollecction for Widget Controller {0}. DataItem is Null", Controller.Name));
                        continue;
                    }

                    // A hot item is reverted to the device value. If it was edited to 5 while the
                    // device holds 3, Value goes back to 3. If the device value is null, Value
                    // keeps 5, but the flag and the validation error are still cleared.
                    if (dataItem.IsHot)
                    {
                        if (dataItem.DeviceValue != null)
                        {
                            dataItem.Value = dataItem.DeviceValue;
                        }

                        dataItem.IsHot = false;
                        dataItem.ValidationError = null;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the specified disposable.
        /// </summary>
        /// <param name="isDisposable">if set to <c>true</c> [disposable].</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                //Dispose the GroupControl content
                if (WidgetGroupInner != null && WidgetGroupInner.Content != null)
                {
                    // Only content that implements IControl is disposed; any other content is left
                    // as it is.
                    IControl control = WidgetGroupInner.Content as IControl;
                    if (control != null)
                    {
                        control.Dispose();
                        control = null;
                    }
                }

                if (Controller != null && Controller.ResourceProvider != null)
                {
                    // Detaches the language handler that Initialize attached.
                    Controller.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                // Through the property setter, this also clears the inherited Definition.
                WidgetDefinition = null;
            }

            // Base disposal runs after the content and the handler are released.
            base.Dispose(isDisposable);
        }
    }
}
