/*
 * Arranges several child controls along the edges of a WPF DockPanel, as described by a
 * DockLayoutDefinition. Callers set Definition, Device, Controller and Logger, then call
 * Initialize. Initialize builds each child through the device's control factory in definition
 * order and docks it by the name in its Dock field. It then applies tab navigation, margin and the
 * definition's enabled state. Enabled and Visible mirror their fields onto the WPF properties on
 * the UI thread and raise PropertyChanged. Dispose runs on the UI thread, disposes each child that
 * is an IControl or a ScrollViewer holding one, and drops the panel's references.
 */
namespace DeviceSD1.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using uDPI.Common;
    using uDPI.Configuration;
    using uDPI.Device;
    using uDPI.Log;
    using uDPI.UI;
    
    /// <summary>
    /// Class definition to handle Dock Layout
    /// </summary>
    public class DockLayout : DockPanel, IControl
    {
        /// <summary>
        /// Private variable to store the control definition
        /// </summary>
        private ControlDefinition _Definition;

        /// <summary>
        /// Private variable to store the device client
        /// </summary>
        private IClientDevice _Device;

        /// <summary>
        /// Private variable to store the widget controller
        /// </summary>
        private IWidgetController _Controller;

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
        /// Private variable to store the dock (right,left,top,bottom) key value pair
        /// </summary>
        private Dictionary<string, Dock> _DockDictionary;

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
        /// Gets or sets the widget controller
        /// </summary>
        public IWidgetController Controller
        {
            get { return _Controller; }
            set { _Controller = value; }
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
                // Off the UI thread, the field and PropertyChanged change immediately, while the
                // IsEnabled update is queued at ApplicationIdle priority. The queued action reads
                // _Enabled when it runs, so it applies the latest value, not necessarily the one
                // passed here.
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
                    // Here the lambda captures the value passed in, so each queued update applies
                    // its own value. False collapses the panel so it takes no layout space.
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

        #region Constructor
        /// <summary>
        /// Constructor to create the instance and initialize the dock dictionary
        /// </summary>
        public DockLayout()
        {
            // Keys are matched case-sensitively against the Dock text in each child definition, so
            // only Left, Right, Top and Bottom with this capitalisation dock a child; anything
            // else falls back to DockPanel's default.
            _DockDictionary = new Dictionary<string, Dock>();
            _DockDictionary["Left"] = Dock.Left;
            _DockDictionary["Right"] = Dock.Right;
            _DockDictionary["Top"] = Dock.Top;
            _DockDictionary["Bottom"] = Dock.Bottom;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Event Handler for Property Changed event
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
            // Handlers run synchronously on the thread that changed the property, which may not be
            // the UI thread.
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Method to initialize the dock layout
        /// </summary>
        public void Initialize()
        {
            // Logger must be assigned before this call, since the failure paths here and in the
            // helpers log through it without a null check.
            if (Definition == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Definition is null");
                return;
            }

            DockLayoutDefinition layout = Definition as DockLayoutDefinition;
            if (layout == null)
            {
                Logger.Error("DockLayout::Initialize: Failed to Initialize Dock Layout. Unable to typecast Definition to DockLayoutDefinition");
                return;
            }

            // Children are built first. Margin and enabled state are applied afterwards, even if
            // building stopped early.
            BuildLayout(layout);
            // Continue lets Tab move focus through each child and leave the panel at either end.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);
            SetMargin(layout);
            // This sets IsEnabled directly rather than through Enabled, so _Enabled keeps its old
            // value and no PropertyChanged is raised.
            IsEnabled = Definition.Enabled;
        }

        #region Internal Private Methods

        /// <summary>
        /// Sets the margin based on the control definition
        /// </summary>
        /// <param name="ctrlDefinition">Control definition</param>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Any failure below returns without changing Margin, so the previous margin stays.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("DockLayout::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            // Empty entries are dropped and only the first four are read, in the order left, top,
            // right, bottom: "0,5,0,5" gives Thickness(0, 5, 0, 5).
            string[] margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (margin.Count() < 4)
            {
                Logger.Debug("DockLayout::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            double left;
            double top;
            double right;
            double bottom = 0;

            // Each field is parsed with the current culture; the first one that fails is logged,
            // and the margin is left as it was.
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]));
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margin[1]));
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margin[2]));
                return;
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("DockLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margin[3]));
                return;
            }

            Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Method to build the Dock Layout
        /// </summary>
        /// <param name="layout">Layout definition</param>
        private void BuildLayout(DockLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Layout Definition is null");
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null ");
                return;
            }

            // LastChildFill is applied before the Device check, so it takes effect even when no
            // children get built. When true, the last child added fills the remaining space,
            // whatever its Dock value.
            LastChildFill = layout.IsLastChildFill;
            if (Device == null)
            {
                Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Device object is null");
                return;
            }

            // Children are added in definition order. This matters because a DockPanel docks each
            // child into the space the earlier ones left.
            foreach (IConfigurationElement configElement in layout.Children)
            {
                // The direct cast throws if an element is not a ControlDefinition. A null element
                // stops the loop, so later children are not built, while the children already
                // added stay.
                ControlDefinition controlDefinition = (ControlDefinition)configElement;
                if (controlDefinition == null)
                {
                    Logger.Error("DockLayout::BuildLayout: Failed to build Dock Layout. Children control definition is null");
                    return;
                }

                AddControl(controlDefinition);
            }
        }

        /// <summary>
        /// Adds the controls to the dock layout
        /// </summary>
        /// <param name="controlDefinition">control definition</param>
        private void AddControl(ControlDefinition controlDefinition)
        {
            // This is checked for every child, so a missing factory or controller logs one error
            // per child definition.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name));
                return;
            }

            // The factory receives the shared controller with each definition. A null result skips
            // only this child, and the loop in BuildLayout continues with the next.
            IControl uiElement = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (uiElement == null)
            {
                Logger.Error(string.Format("DockLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name));
                return;
            }

            // A missing or unknown Dock name is only logged; the child is still added, and
            // DockPanel docks it to the left by default.
            if (!string.IsNullOrEmpty(controlDefinition.Dock) && _DockDictionary.ContainsKey(controlDefinition.Dock))
            {
                DockPanel.SetDock(uiElement as UIElement, _DockDictionary[controlDefinition.Dock]);
            }
            else
            {
                Logger.Debug(string.Format("DockLayout::AddControl: Failed to set the Dock for {0} ", controlDefinition.Name));
            }

            Children.Add(uiElement as UIElement);
        }

        /// <summary>
        /// This function will call the dispose method
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// This method will used to dispose the created resources
        /// </summary>
        /// <param name="disposable">This property contains true/false value based on this the existing resource will be disposed.</param>
        private void Dispose(bool disposable)
        {
            // Children belong to the UI thread, so a call from another thread re-enters this
            // method synchronously through Dispatcher.Invoke and returns once disposal has
            // finished there.
            if (disposable && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => this.Dispose(disposable)));
                return;
            }
            if (disposable)
            {
                if (Children != null)
                {
                    foreach (UIElement element in Children)
                    {
                        if (element != null)
                        {
                            IControl control = null;
                            // A child wrapped in a ScrollViewer is reached through its Content;
                            // any other element type is removed without being disposed.
                            if (element is IControl)
                            {
                                control = element as IControl;
                            }
                            else if (element is ScrollViewer)
                            {
                                ScrollViewer scrollViewer = element as ScrollViewer;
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

                    // Clearing after the loop avoids changing the collection while it is being
                    // enumerated.
                    this.Children.Clear();
                }

                if (_DockDictionary != null)
                {
                    _DockDictionary.Clear();
                }

                // Because Device, Controller and Definition are nulled, the panel cannot be
                // initialized again until they are set anew.
                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion
    }
}
