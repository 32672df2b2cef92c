/*
 * Panel that builds a wrapping row or column of widget controls from a WrapLayoutDefinition. A
 * caller sets Definition, Device, Controller and Logger, then calls Initialize. Initialize
 * applies, in order, orientation, alignment, width limits, the child controls made by the device's
 * control factory, margin and enabled state. Enabled and Visible may be set from any thread: off
 * the UI thread the visual change is posted to the dispatcher, and PropertyChanged is raised on
 * the caller's thread either way. Dispose disposes the IControl children, including those wrapped
 * in a ScrollViewer, then empties the panel.
 */
namespace DeviceSD1.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Input;
    
    using uDPI.Common;
    using uDPI.UI;
    using uDPI.Log;
    using uDPI.Device;
    using uDPI.Configuration;

    /// <summary>
    /// Wrap layout for building wrap layout based widgets
    /// </summary>
    public class WrapLayout : WrapPanel, IControl, IDisposable
    {
        #region Protected Attributes

        /// <summary>
        /// Backing value for Enabled; writing this public field directly skips IsEnabled and
        /// PropertyChanged.
        /// </summary>
        public bool _Enabled;
        /// <summary>
        /// Backing value for Visible; writing it directly leaves Visibility unchanged and raises
        /// nothing.
        /// </summary>
        public bool _Visible;
        /// <summary>
        /// Backing delegate for PropertyChanged, invoked by OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the control definition for WrapLayout
        /// </summary>
        public ControlDefinition Definition
        {
            set;
            get;
        }

        /// <summary>
        /// Passed to the control factory for every child; AddControl builds nothing while it is
        /// null.
        /// </summary>
        public IWidgetController Controller
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Device Object
        /// </summary>
        public IClientDevice Device
        {
            get;
            set;
        }

        /// <summary>
        /// Sets and Gets Logger Object
        /// </summary>
        public ILogger Logger
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets Wrap layout control Enabled
        /// </summary>
        public bool Enabled
        {
            set
            {
                _Enabled = value;
                // Off the UI thread the change is posted at ApplicationIdle. The posted action
                // reads _Enabled when it runs, so after several quick calls the last value wins.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }

                // Raised at once on the caller's thread, possibly before IsEnabled has actually
                // changed.
                OnPropertyChanged("Enabled");
            }
            get
            {
                return _Enabled;
            }
        }

        /// <summary>
        /// Gets or Sets WrapLayout Visisble
        /// </summary>
        public bool Visible
        {
            set
            {
                _Visible = value;
                // Unlike Enabled, the posted action uses this call's own value, so queued calls
                // apply in order. Collapsed, not Hidden, is used, so a hidden layout takes no
                // space.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                }

                OnPropertyChanged("Visible");
            }
            get
            {
                return _Visible;
            }
        }
        #endregion

        #region Constructors

        public WrapLayout()
        {
        }

        #endregion

        #region Public Event

        /// <summary>
        /// This event get fired whenever a bindable property set and not matching the current value of WrapLayout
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

        #endregion

        #region Protected Methods

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Initialize WrapLayout control
        /// </summary>
        public void Initialize()
        {
            // Logger must be set before Initialize, because every failure path logs through it.
            if (Definition == null)
            {
                Logger.Error("WrapLayout::Initialize: Failed to Initialize Wrap Layout. Definition is null");
                return;
            }

            WrapLayoutDefinition wrapLayoutDefinition = Definition as WrapLayoutDefinition;
            if (wrapLayoutDefinition == null)
            {
                Logger.Error("WrapLayout::Initialize: Failed to Initialize Wrap Layout. Unable to typecast Definition to WrapLayoutDefinition");
                return;
            }

            SetOrientation(wrapLayoutDefinition);
            SetAlignments(wrapLayoutDefinition);

            // -1 in the definition keeps the current Width and MinWidth, and 0 does the same for
            // MaxWidth. Example: Width 300, MinWidth -1, MaxWidth 0 changes only Width, to 300.
            this.Width = (wrapLayoutDefinition.Width != -1) ? wrapLayoutDefinition.Width : this.Width;
            this.MinWidth = (wrapLayoutDefinition.MinWidth != -1) ? wrapLayoutDefinition.MinWidth : this.MinWidth;
            this.MaxWidth = (wrapLayoutDefinition.MaxWidth != 0) ? wrapLayoutDefinition.MaxWidth : this.MaxWidth;

            // Each child is created through the device's control factory; a failed child is logged
            // and skipped inside AddControl.
            BuildLayout(wrapLayoutDefinition);

            SetMargin(wrapLayoutDefinition);
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);

            // IsEnabled is set directly from the definition, so _Enabled and PropertyChanged are
            // left unchanged.
            this.IsEnabled = Definition.Enabled;
        }

        private void SetOrientation(WrapLayoutDefinition wrapLayout)
        {
            // Case-sensitive: only the exact text "Vertical" gives a vertical flow; any other
            // text, including "vertical", stays horizontal.
            Orientation = (wrapLayout.Orientation == "Vertical") ? Orientation.Vertical : Orientation.Horizontal;
        }

        private void SetAlignments(WrapLayoutDefinition layout)
        {
            // Vertical alignment is compared case-insensitively and changes only for center or
            // bottom; any other value keeps the current alignment.
            if (layout.VerticalAlignment.ToLower() == "center")
            {
                this.VerticalAlignment = VerticalAlignment.Center;
            }
            else if (layout.VerticalAlignment.ToLower() == "bottom")
            {
                this.VerticalAlignment = VerticalAlignment.Bottom;
            }

            // Horizontal alignment always gets a value: right or left, otherwise Center.
            if (layout.HorizontalAlignment.ToLower() == "right")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else if (layout.HorizontalAlignment.ToLower() == "left")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            else
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Set margin property for the control
        /// </summary>
        /// <param name="ctrlDefinition">Control Definition</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Margin has the form "left,top,right,bottom". A missing or unparsable part leaves the
            // existing Margin unchanged and logs at debug level.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("WrapLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double left, top, right;
            double bottom = 0;

            // Empty entries are dropped, so "5,,0,5,10" still yields four parts, and entries past
            // the fourth are ignored. Example: "5,0,5,10" becomes Thickness(5,0,5,10). Parsing
            // uses the current culture.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count() < 4)
            {
                Logger.Debug("WrapLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            if (!double.TryParse(margins[0].ToString(), out left))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }

            if (!double.TryParse(margins[1].ToString(), out top))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }

            if (!double.TryParse(margins[2].ToString(), out right))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("WrapLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }

            this.Margin = new Thickness(left, top, right, bottom);
        }

        private void BuildLayout(LayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Children control definition is null ");
                return;
            }

            // Without a Device no child is created at all.
            if (Device == null)
            {
                Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Device object is null");
                return;
            }

            foreach (IConfigurationElement element in layout.Children)
            {
                // The cast throws for an element that is not a ControlDefinition. A null element
                // ends the loop early, and the children already added stay in place.
                ControlDefinition childCtrlDefinition = (ControlDefinition)element;
                if (childCtrlDefinition == null)
                {
                    Logger.Error("WrapLayout::BuildLayout: Failed to build Wrap Layout. Children control definition is null");
                    return;
                }

                AddControl(childCtrlDefinition);

                // A WaveOptionSet is added itself, then each of its children is added directly to
                // this panel after it, flattening one level. A Height other than -1 on the set
                // also fixes this panel's Height.
                if (childCtrlDefinition.TypeOf == "WaveOptionSet" && childCtrlDefinition.Children.Count > 0)
                {
                    WaveOptionSetDefinition waveOptionSetDefinition = childCtrlDefinition as WaveOptionSetDefinition;
                    if (waveOptionSetDefinition != null && waveOptionSetDefinition.Height != -1)
                    {
                        this.Height = waveOptionSetDefinition.Height;
                    }

                    foreach (IConfigurationElement child in childCtrlDefinition.Children)
                    {
                        ControlDefinition WaveOptionDefinition = (ControlDefinition)child;
                        AddControl(WaveOptionDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Add a control to the Wrap layout
        /// </summary>
        /// <param name="controlDefinition">Control definition to be build</param>
        private void AddControl(ControlDefinition controlDefinition)
        {
            // A missing Device, factory or Controller skips only this control with an error;
            // building continues with the next definition.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("WrapLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            IControl controlObj = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (controlObj == null)
            {
                Logger.Error(string.Format("WrapLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }
            this.Children.Add(controlObj as UIElement);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///  Dispose all wrap layout members
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Children created by the factory are IControl, and a ScrollViewer child counts
                // when its Content is an IControl. Other elements are not disposed but are still
                // removed by Clear.
                if (this.Children != null)
                {
                    foreach (UIElement element in this.Children)
                    {
                        if (element != null)
                        {
                            IControl control = null;

                            if (element is IControl)
                            {
                                control = element as IControl;
                            }
                            else if (element is ScrollViewer)
                            {
                                var scrollViewer = element as ScrollViewer;
                                if (scrollViewer != null)
                                {
                                    control = scrollViewer.Content as IControl;
                                }
                            }

                            if (control != null)
                            {
                                control.Dispose();
                                control = null;
                            }
                        }
                    }

                    // Cleared after the loop, because changing the collection while it is
                    // enumerated throws.
                    this.Children.Clear();
                }

                // Only Device is dropped; Controller, Definition and Logger stay set.
                Device = null;
            }
        }
        #endregion
    }
}
