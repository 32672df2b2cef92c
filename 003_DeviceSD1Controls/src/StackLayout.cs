/*
 * Builds a WPF stack panel from a StackLayoutDefinition. Initialize applies orientation, alignment
 * and size from the definition, creates one child element per child definition through the
 * device's control factory, then applies the margin, tab navigation and enabled state. Child
 * definitions of type WaveOptionSet add their own control plus a control for each of their own
 * children, all placed flat in this panel. Enabled and Visible store a backing field, update
 * IsEnabled or Visibility on the dispatcher thread and raise PropertyChanged. Dispose walks the
 * panel's children, reaching into ScrollViewer content, and disposes any IControl it finds.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using System.Linq;


namespace DeviceSD1.Controls
{
    public class StackLayout : StackPanel, IControl, IDisposable
    {
        public bool _Enabled = false;
        public bool _Visible = false;
        protected PropertyChangedEventHandler _PropertyChanged;

        #region Public Properties
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller{ get; set; }
        public IClientDevice Device { get; set; }
        public ILogger Logger { get; set; }
        #endregion

        #region ILayoutDefinition Implementation
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;

                // Off-thread updates here use BeginInvoke, which returns at once, so
                // PropertyChanged can fire before IsEnabled changes. The queued lambda reads
                // _Enabled when it runs, so two quick sets in a row both apply the later value.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                }
                else
                {
                    this.IsEnabled = _Enabled;
                }

                OnPropertyChanged("Enabled");
            }
        }


        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;

                if (!Dispatcher.CheckAccess())
                {
                    // The lambda captures this call's value, so each queued update applies its own
                    // value in order, whereas Enabled rereads the field when its lambda runs.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }

                OnPropertyChanged("Visible");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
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

        protected void OnPropertyChanged(string info)
        {
            _PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion ILayoutDefinition Implementation


        #region Method
        /// <summary>
        /// Definition, Device, Controller and Logger must be assigned first; if Definition is not a
        /// StackLayoutDefinition, nothing changes beyond the logged error.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error(string.Format("StackLayout::Initialize: Failed to Initialize Stack Layout. Definition is null"));
                return;
            }

            var layout = Definition as StackLayoutDefinition;

            if (layout == null)
            {
                Logger.Error(string.Format("StackLayout::Initialize: Failed to Initialize Stack Layout. Unable to typecast Definition to StackLayoutDefinition"));
                return;
            }

            SetOrientation(layout);
            SetAlignments(layout);
            
            // A value of -1 in the definition means keep the current value. With Height -1 the
            // panel keeps its existing Height, which is NaN (auto-size) unless it was set before.
            Height = Definition.Height != -1 ? Definition.Height : this.Height;
            MinWidth = Definition.MinWidth != -1 ? Definition.MinWidth : this.MinWidth;
            Width = Definition.Width != -1 ? Definition.Width : this.Width;

            // Children are built after the sizes are set, so a WaveOptionSet child whose Height is
            // not -1 overrides the Height chosen above.
            BuildLayout(layout);

            SetMargin(layout);

            // Continue lets Tab move past the last child to the next focusable element outside the
            // panel, instead of stopping or cycling inside it.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            // Assigned to IsEnabled directly, not through Enabled, so initialization updates
            // neither _Enabled nor PropertyChanged.
            IsEnabled = Definition.Enabled;
        }


        /// <summary>
        /// Both alignment strings must be non-null because ToLower is called on them, and matching
        /// ignores case. An unrecognised vertical value leaves VerticalAlignment as it was, while
        /// an unrecognised horizontal value such as "Stretch" falls back to Center.
        /// </summary>
        private void SetAlignments(StackLayoutDefinition stackLayout)
        {
            if(stackLayout.VerticalAlignment.ToLower() == "center")
            {
                this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
            else if (stackLayout.VerticalAlignment.ToLower() == "bottom")
            {
                this.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            }

            if (stackLayout.HorizontalAlignment.ToLower() == "right")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else if (stackLayout.HorizontalAlignment.ToLower() == "left")
            {
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
            else
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        }

        private void SetOrientation(StackLayoutDefinition layout)
        {
            // The comparison is case-sensitive: only the exact string "Horizontal" gives a
            // horizontal stack, and "horizontal", null or anything else gives Vertical.
            Orientation = layout.Orientation == "Horizontal" ? Orientation.Horizontal : Orientation.Vertical;
        }

        /// <summary>
        /// Expects "left,top,right,bottom"; for example "5,10,5,0" gives Thickness(5, 10, 5, 0).
        /// Margin is assigned only after all four parts parse, so any failure leaves the previous
        /// margin in place. Entries beyond the fourth are ignored.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if(string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. No Margin definitions found"));
                return;
            }
    
            double left;
            double top;
            double right;
            double bottom = 0;

            // RemoveEmptyEntries drops empty parts, so "1,,2,3,4" yields four values and is
            // accepted as 1, 2, 3, 4, while "1,2,3" is rejected below.
            var split = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if(split.Count() < 4)
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Margin definition is invalid"));
                return;

            }

            if(!double.TryParse(split[0].ToString(), out left))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", split[0]));
                return;
            }

            if (!double.TryParse(split[1].ToString(), out top))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", split[1]));
                return;
            }

            if (!double.TryParse(split[2].ToString(), out right))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", split[2]));
                return;
            }

            if (!double.TryParse(split[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("StackLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", split[3]));
                return;
            }

            Margin = new System.Windows.Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Children are added in definition order. A null entry stops the loop with earlier
        /// children already added, while a factory failure in AddControl only skips that one entry.
        /// </summary>
        private void BuildLayout(LayoutDefinition layout)
        {
            if(layout == null)
            {
                Logger.Error(string.Format("StackLayout::BuildLayout: Failed to build Stack Layout. Layout Definition is null"));
                return;
            }

            if(layout.Children == null)
            {
                Logger.Error(string.Format("StackLayout::BuildLayout: Failed to build Stack Layout. Children control definition is null "));
                return;
            }

            if(Device == null)
            {
                Logger.Error(string.Format("StackLayout::BuildLayout: Failed to build Stack Layout. Device object is null"));
                return;
            }

            foreach(ControlDefinition controlDefinition in layout.Children)
            {
                if(controlDefinition == null)
                {
                    Logger.Error(string.Format("StackLayout::BuildLayout: Failed to build Stack Layout. Children control definition is null"));
                    return;
                }

                AddControl(controlDefinition);

                // A WaveOptionSet is added as a control itself, then each of its child definitions
                // is added as a separate sibling directly after it in this same panel. Its
                // Children must be non-null for the Count check.
                if(controlDefinition.TypeOf == "WaveOptionSet" && controlDefinition.Children.Count > 0)
                {
                    var waveOptionSetDefinition = controlDefinition as WaveOptionSetDefinition;

                    if(waveOptionSetDefinition != null && waveOptionSetDefinition.Height != -1)
                    {
                        Height = waveOptionSetDefinition.Height;
                    }

                    foreach(var definition in controlDefinition.Children)
                    {
                        var ctrlDefinition = definition as ControlDefinition;
                        AddControl(ctrlDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the Device, ControlFactory and Controller checks on every call, so a missing
        /// factory or controller logs one error for each child definition.
        /// </summary>
        private void AddControl(ControlDefinition controlDefinition)
        {
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("StackLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            var createdControl = Device.ControlFactory.CreateControl(Controller, controlDefinition);

            if (createdControl == null)
            {
                Logger.Error(string.Format("StackLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }

            Children.Add(createdControl as UIElement);
        }
        #endregion Method


        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Children are disposed only when they implement IControl directly or are a ScrollViewer
        /// whose Content does. Other elements are left alone, and the Children collection itself is
        /// not cleared.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if(disposable)
            {
                if(Children != null)
                {
                    foreach(UIElement child in Children)
                    {
                        if(child != null)
                        {
                            IControl iControl = null;

                            if (child is IControl)
                            {
                                iControl = child as IControl;
                            }
                            else if(child is ScrollViewer)
                            {
                                var scrollViewer = child as ScrollViewer;

                                if(scrollViewer != null)
                                {
                                    iControl = scrollViewer.Content as IControl;
                                }
                                
                            }

                            if(iControl != null)
                            {
                                iControl.Dispose();
                                iControl = null;

                            }
                        }
                    }
                }

                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion IDisposable implementation
    }
}
