/*
 * Builds a WPF tab control from a TabControlDefinition. Initialize applies MaxWidth and margin,
 * creates one tab per child definition through the device's control factory, adds each to Items,
 * and finally applies the definition's enabled state. Enabled and Visible keep backing fields,
 * forward the value to IsEnabled or Visibility on the dispatcher thread and raise PropertyChanged.
 * Dispose disposes every tab and clears Items on the UI thread before dropping the device,
 * controller and definition references.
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
    public class TabControlLayout : TabControl, IControl, IDisposable
    {
        /// <summary>
        /// Starts true, so Enabled reports true before it is ever set; _Visible starts false
        /// whatever the element's actual Visibility is.
        /// </summary>
        public bool _Enabled = true;
        public bool _Visible = false;
        protected PropertyChangedEventHandler _PropertyChanged;

        #region Public Properties
        public ControlDefinition Definition { get; set; }
        public IClientDevice Device { get; set; }
        public IWidgetController Controller { get; set; }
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

                // Off the UI thread the update is made with a blocking Invoke at ApplicationIdle
                // priority. The setter does not return, and PropertyChanged does not fire, until
                // the UI thread is idle and has applied IsEnabled.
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
        /// Virtual so a subclass can replace the build sequence. Definition, Device, Controller and
        /// Logger must be set beforehand, and a Definition that is not a TabControlDefinition
        /// changes nothing.
        /// </summary>
        public virtual void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error(string.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Definition is null"));
                return;
            }

            var layout = Definition as TabControlDefinition;

            if (layout == null)
            {
                Logger.Error(string.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Unable to typecast Definition to TabControlDefinition"));
                return;
            }

            // Only a positive MaxWidth is applied; 0 or a negative value keeps the current
            // MaxWidth, which is infinity unless it was set before.
            MaxWidth = Definition.MaxWidth > 0 ? Definition.MaxWidth : MaxWidth;

            SetMargin(layout);

            BuildLayout(layout);

            IsEnabled = Definition.Enabled;
        }

        /// <summary>
        /// Parses "left,top,right,bottom" with empty parts dropped; for example "0,4,0,4" gives
        /// Thickness(0, 4, 0, 4). Fewer than four values or any unparsable part logs at Debug and
        /// keeps the old margin, and extra values are ignored.
        /// </summary>
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. No Margin definitions found"));
                return;
            }

            double left;
            double top;
            double right;
            double bottom = 0;

            var split = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Count() < 4)
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Margin definition is invalid"));
                return;

            }

            if (!double.TryParse(split[0].ToString(), out left))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", split[0]));
                return;
            }

            if (!double.TryParse(split[1].ToString(), out top))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", split[1]));
                return;
            }

            if (!double.TryParse(split[2].ToString(), out right))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", split[2]));
                return;
            }

            if (!double.TryParse(split[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("TabControlLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", split[3]));
                return;
            }

            Margin = new System.Windows.Thickness(left, top, right, bottom);
        }

        private void BuildLayout(TabControlDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error(string.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Layout Definition is null"));
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error(string.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Children control definition is null "));
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("TabControlLayout::BuildLayout: Failed to build TabControl Layout. Device or ControlFactory or Controller object is null"));
                return;
            }

            // Tabs are added in definition order; if one fails to be created the loop stops,
            // leaving the tabs created so far in Items.
            foreach (var controlDefinition in layout.Children)
            {
                // This is a direct cast, so an entry that is not a TabItemDefinition throws
                // InvalidCastException instead of reaching the null check, which therefore only
                // catches null entries.
                var control = (TabItemDefinition)controlDefinition;

                if (control == null)
                {
                    Logger.Error(string.Format("TabControlLayout::Initialize: Failed to Initialize TabControl Layout. Children control definition is null"));
                    return;
                }

                var createdControl = Device.ControlFactory.CreateControl(Controller, control);

                if (createdControl == null)
                {
                    Logger.Error(string.Format("TabControlLayout::AddControl: Failed to create control for the definition {0} ", control.Name));
                    return;
                }

                // Added as the item itself; when the created object is a TabItem, WPF uses it as
                // its own container rather than wrapping it.
                Items.Add(createdControl);
            }
        }

        #endregion Method

        #region IDispose implementation
        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // The foreach casts each item to IControl, so every item in Items must implement
                // IControl; disposal runs on the calling thread.
                if (Items != null)
                {
                    foreach (IControl child in Items)
                    {
                        if (child != null)
                        {
                            child.Dispose();
                        }
                    }

                    // Items belongs to the UI thread, so it is cleared directly there or through a
                    // blocking Invoke otherwise, and Dispose returns only after the tab list is
                    // empty.
                    if (Dispatcher.CheckAccess())
                    {
                        Items.Clear();
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            Items.Clear();
                        });
                    }
                }

                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion  IDispose implementation
    }
}
