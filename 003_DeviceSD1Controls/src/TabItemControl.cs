/*
 * Builds a single WPF tab from a TabItemDefinition. Initialize applies MaxWidth, creates the tab's
 * header and body controls through the device's control factory, then applies margin, enabled
 * state and visibility from the definition. The header comes from the first child of the
 * definition's Header element, and the content from the first child of its Body element. Enabled
 * and Visible keep backing fields, forward the value to IsEnabled or Visibility on the dispatcher
 * thread and raise PropertyChanged. Dispose disposes the header and content when they are IControl
 * instances and drops the device, controller and definition references.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using System.Windows;
using System.ComponentModel;

namespace DeviceSD1.Controls
{
    public class TabItemControl : TabItem, IControl, IDisposable
    {
        /// <summary>
        /// Starts true so Enabled reports true before it is set; Initialize's direct IsEnabled
        /// assignment does not touch this field.
        /// </summary>
        public bool _Enabled = true;
        public bool _Visible = false;
        protected PropertyChangedEventHandler _PropertyChanged;

        #region Public Properties
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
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

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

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

                // Off the UI thread the setter blocks in Invoke until the UI thread is idle; the
                // lambda uses the captured value, with true giving Visible and false giving
                // Collapsed.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() =>
                    {
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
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
        /// Virtual so subclasses can change the build sequence; Definition, Device, Controller and
        /// Logger must be assigned first.
        /// </summary>
        public virtual void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error(string.Format("TabItemControl::Initialize: Failed to Initialize TabItemControl. Definition is null"));
                return;
            }

            var layout = Definition as TabItemDefinition;

            if (layout == null)
            {
                Logger.Error(string.Format("TabItemControl::Initialize: Failed to Initialize TabItemControl. Unable to typecast Definition to TabItemDefinition"));
                return;
            }

            MaxWidth = Definition.MaxWidth > 0 ? Definition.MaxWidth : MaxWidth;
            // BuildLayout runs before SetMargin here, and a failure inside it does not stop the
            // margin, enabled state and visibility from being applied.
            BuildLayout(layout);

            SetMargin(layout);

            // Both values are set directly on the WPF properties, not through Enabled and Visible,
            // so _Enabled and _Visible are not updated and no PropertyChanged is raised.
            IsEnabled = Definition.Enabled;
            Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Accepts either one value for all four sides, e.g. "8" gives Thickness(8), or four
        /// comma-separated values, e.g. "2,4,2,4" gives Thickness(2, 4, 2, 4). Two or three values
        /// are rejected, values past the fourth are ignored, and any failure leaves the current
        /// margin.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. No Margin definitions found"));
                return;
            }

            double left;
            double top;
            double right;
            double bottom = 0;

            // Empty parts are dropped, so "8," counts as the single value 8 and is applied to all
            // sides.
            var split = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Count() == 1)
            {
                if (!double.TryParse(split[0].ToString(), out left))
                {
                    Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", split[0]));
                    return;
                }

                Margin = new System.Windows.Thickness(left);

                return;
            }

            if (split.Count() < 4)
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Margin definition is invalid"));
                return;
            }

            if (!double.TryParse(split[0].ToString(), out left))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", split[0]));
                return;
            }

            if (!double.TryParse(split[1].ToString(), out top))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", split[1]));
                return;
            }

            if (!double.TryParse(split[2].ToString(), out right))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", split[2]));
                return;
            }

            if (!double.TryParse(split[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", split[3]));
                return;
            }

            Margin = new System.Windows.Thickness(left, top, right, bottom);
        }

        private void BuildLayout(TabItemDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error(string.Format("TabItemControl::BuildLayout: Failed to build TabItemControl. Layout Definition is null"));
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("TabItemControl::BuildLayout: Failed to build TabItemControl. Device or ControlFactory or Controller object is null"));
                return;
            }

            // The header is looked up by the element name "Header". If it is missing or not a
            // TabHeaderDefinition the method stops, so the body is not built either.
            var header = layout.GetElement("Header") as TabHeaderDefinition;

            if (header == null)
            {
                Logger.Error(string.Format("TabItemControl::BuildLayout: Failed to Get Element Header. Unable to typeCast Header to TabHeaderDefinition"));
                return;
            }

            // The break means only the first header child is used. An empty list leaves Header
            // unchanged, and the factory result is assigned even if it is null.
            foreach (var controlDefinition in header.Children)
            {
                var control = (ControlDefinition)controlDefinition;
                Header = Device.ControlFactory.CreateControl(Controller, control);

                break;
            }

            var body = layout.GetElement("Body") as TabBodyDefinition;

            if (body == null)
            {
                Logger.Error(string.Format("TabItemControl::BuildLayout: Failed to Get Element Body. Unable to typeCast Body to TabBodyDefinition"));
                return;
            }

            // Same pattern for the body: the first child becomes Content and any further children
            // are ignored.
            foreach (var controlDefinition in body.Children)
            {
                var control = (ControlDefinition)controlDefinition;
                Content = Device.ControlFactory.CreateControl(Controller, control);

                break;
            }
        }

        #endregion Method

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Header and Content are each disposed only when they implement IControl; neither property
        /// is cleared, only the local references.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                var headerControl = Header as IControl;

                if (headerControl != null)
                {

                    headerControl.Dispose();
                    headerControl = null;
                }

                var contentControl = Content as IControl;

                if (contentControl != null)
                {
                    contentControl.Dispose();
                    contentControl = null;
                }

                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion IDisposable implementation
    }
}
