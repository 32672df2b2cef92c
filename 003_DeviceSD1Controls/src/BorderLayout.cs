/*
 * Hosts exactly one child control inside a thin black border, built from a BorderLayoutDefinition.
 * Callers set Definition, Device, Controller and Logger first and then call Initialize. Initialize
 * checks the definition type, asks the device's control factory to create the first child
 * definition, applies size and margin from the definition, and turns off Tab navigation inside the
 * border. Enabled and Visible keep their own fields, push the state onto the WPF IsEnabled and
 * Visibility properties on the UI thread, and raise PropertyChanged. Dispose disposes the hosted
 * child when it is itself an IControl.
 */
namespace DeviceSD1.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using uDPI.Common;
    using uDPI.Device;
    using uDPI.Log;
    using uDPI.UI;

    /// <summary>
    /// Class definition to handle Border Layout
    /// </summary>
    public class BorderLayout : Border, IControl
    {
        /// <summary>
        /// Private variable to store the widget controller
        /// </summary>
        private IWidgetController _WidgetController = null;

        /// <summary>
        /// Private variable to store the control definition
        /// </summary>
        private ControlDefinition _Definition;

        /// <summary>
        /// Private variable to store the device client
        /// </summary>
        private IClientDevice _Device;

        /// <summary>
        /// Private variable to store the logger
        /// </summary>
        private ILogger _Logger;

        /// <summary>
        /// Variable to store the enabled state
        /// </summary>
        public bool _Enabled;

        /// <summary>
        /// Variable to store the visible state
        /// </summary>
        public bool _Visible;

        /// <summary>
        /// Protected variable to store the property changed handler
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #region Properties

        /// <summary>
        /// Gets or sets the control definition
        /// </summary>
        public ControlDefinition Definition
        {
            get { return _Definition; }
            set { _Definition = value; }
        }

        /// <summary>
        /// Gets or sets the device client
        /// </summary>
        public IClientDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        /// <summary>
        /// Gets or sets the logger
        /// </summary>
        public ILogger Logger
        {
            get { return _Logger; }
            set { _Logger = value; }
        }

        /// <summary>
        /// Gets or sets the widget controller
        /// </summary>
        public IWidgetController Controller
        {
            get { return _WidgetController; }
            set { _WidgetController = value; }
        }

        /// <summary>
        /// Gets or sets the enabled/disabled state
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }

            set
            {
                _Enabled = value;
                // Off the UI thread, the field and the PropertyChanged event change at once on the
                // caller's thread, while IsEnabled is applied later at ApplicationIdle priority.
                // The queued action reads _Enabled when it runs, so two quick sets both end with
                // the last value.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.IsEnabled = _Enabled;
                        }),
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Gets or sets the visible/invisible state
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }

            set
            {
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    // Unlike Enabled, the queued action captures the value passed to this set, so
                    // each queued update applies its own value in order. False maps to Collapsed,
                    // which removes the border from layout rather than only hiding it.
                    this.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                        }),
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }

                OnPropertyChanged("Visible");
            }
        }
        #endregion

        #region Event Handler Methods
        /// <summary>
        /// Event Handler for property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _PropertyChanged += value;
            }

            remove
            {
                _PropertyChanged -= value;
            }
        }

        /// <summary>
        /// Method to raise the property changed event
        /// </summary>
        /// <param name="info">string data</param>
        protected void OnPropertyChanged(string info)
        {
            // Handlers run synchronously on whichever thread set the property; with no subscribers
            // nothing happens.
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Method to initialize the Border Layout
        /// </summary>
        public void Initialize()
        {
            // Logger must be set before this call, because every failure path here and in the
            // helpers writes to it without a null check. A failed check leaves the border without
            // a child and unsized.
            if (Definition == null)
            {
                Logger.Error("BorderLayout::Initialize: Failed to Initialize Border Layout. Definition is null");
                return;
            }

            BorderLayoutDefinition layout = Definition as BorderLayoutDefinition;
            // Definition must be a BorderLayoutDefinition; a plain ControlDefinition is rejected
            // here.
            if (layout == null)
            {
                Logger.Error("BorderLayout::Initialize: Failed to Initialize Border Layout. Unable to typecast Definition to BorderLayoutDefinition");
                return;
            }

            // The border styling is fixed in code and is not taken from the definition.
            Background = new SolidColorBrush(Colors.Transparent);
            BorderBrush = new SolidColorBrush(Colors.Black);
            BorderThickness = new System.Windows.Thickness(0.5, 0.5, 0.5, 0.5);
            // The child is created before size and margin are applied. A failure in BuildLayout is
            // only logged, so sizing and margin still run.
            BuildLayout(layout);
            // A value of -1 in the definition means keep the current size: Width -1 leaves Width
            // as it is (NaN, meaning auto, by default), while 200 fixes it at 200.
            Width = Definition.Width != -1 ? Definition.Width : Width;
            Height = Definition.Height != -1 ? Definition.Height : Height;
            SetMargin(layout);
            // Mode None keeps Tab from moving focus among the elements inside this border.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
        }

        /// <summary>
        /// Sets the margin based on the control definition
        /// </summary>
        /// <param name="ctrlDefinition">Control definition</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Any failure below returns without touching Margin, so the previous margin stays.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("BorderLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            // Empty entries are dropped, so "1,,2,3,4" still yields four values; entries past the
            // fourth are ignored.
            string[] margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (margin.Count() < 4)
            {
                Logger.Debug("BorderLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            double left;
            double top;
            double right;
            double bottom = 0;

            // double.TryParse uses the current culture and allows surrounding spaces, so "5, 10,
            // 5, 10" gives Thickness(5, 10, 5, 10).
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                Logger.Debug(string.Format("BorderLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]));
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                Logger.Debug(string.Format("BorderLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margin[1]));
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                Logger.Debug(string.Format("BorderLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margin[2]));
                return;
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margin[3]));
                return;
            }

            Margin = new Thickness(left, top, right, bottom);
        }
        #endregion

        #region Internal Private Methods

        /// <summary>
        /// Method to build the Border Layout
        /// </summary>
        /// <param name="layout">Layout definition</param>
        private void BuildLayout(BorderLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("BorderLayout::BuildLayout: Failed to build Border Layout. Layout Definition is null");
                return;
            }

            // A null layout or a missing children list is logged and leaves the border empty.
            if (layout.Children == null)
            {
                Logger.Error("BorderLayout::BuildLayout: Failed to build Border Layout. Children control definition is null ");
                return;
            }

            // Only the first child definition is used; any further children in the layout are
            // ignored.
            ControlDefinition controlDefinition = layout.Children.FirstOrDefault() as ControlDefinition;
            if (controlDefinition == null)
            {
                Logger.Error("BorderLayout::BuildLayout: Failed to build Border Layout. Children control definition is null ");
                return;
            }

            // Controller is passed to the factory together with the definition, so Device, its
            // ControlFactory and Controller must all be set before Initialize.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("BorderLayout::BuildLayout: Failed to build Border Layout. Device or ControlFactory or Controller object is null");
                return;
            }

            IControl uiElement = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (uiElement == null)
            {
                Logger.Error(string.Format("BorderLayout::BuildLayout: Failed to build Border Layout. Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }

            // If the created control is not a UIElement, the cast yields null and the border ends
            // up with no child.
            Child = uiElement as UIElement;
        }
        #endregion

        #region "Dispose Method"
        /// <summary>
        /// This method used to release all allocated memory
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose method (disposes the child control)
        /// </summary>
        /// <param name="disposable">indicates whter to dispose all object</param>
        public virtual void Dispose(bool disposable)
        {
            // Only the hosted child is disposed, and Child itself is not cleared. Clearing Device
            // means a later Initialize cannot rebuild the content.
            if (disposable)
            {
                IControl control = Child as IControl;
                if (control != null)
                {
                    control.Dispose();
                    control = null;
                }

                Device = null;
            }
        }
        #endregion
    }
}
