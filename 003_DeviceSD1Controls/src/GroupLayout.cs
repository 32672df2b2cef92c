/*
 * Presents a group of controls as an expanded TreeViewItem. The header is the localized Label of
 * the definition, and each child definition becomes a control from the device's control factory,
 * added as a tree item. Initialize needs Device, Controller and Logger set, and subscribes to the
 * device's language change so ApplyLabels re-localizes the header. Dispose removes that
 * subscription, disposes each item and clears the references. Unlike the other layouts, Enabled
 * and Visible block until the UI thread has applied them when set from another thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using Layout = System.Windows.Controls.TreeViewItem;
using Control = uDPI.Common.ControlDefinition;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Class to instantiate Group layout for widget control
    /// </summary>
    public class GroupLayout : Layout, IControl, IDisposable
    {

        #region --Members--
        /// <summary>
        /// Logger object
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Control definition Object
        /// </summary>
        public ControlDefinition Definition
        {
            get;
            set;
        }

        /// <summary>
        /// Holds IWidgetController object 
        /// </summary>
        public IWidgetController Controller
        {
            get;
            set;
        }

        #endregion

        #region IControl
        public IClientDevice Device { get; set; }

        /// <summary>
        /// Starts true here; Initialize writes IsEnabled directly and does not change this field.
        /// </summary>
        public bool _Enabled = true;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                //if Dispatcher thread is calling the control then just change the value
                if (!this.Dispatcher.CheckAccess())
                {
                    // Invoke waits until the UI thread has applied IsEnabled, so by the time
                    // PropertyChanged is raised below, the element already shows the value.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;
                    }));
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                this.OnPropertyChanged("Enabled");
            }
        }

        public bool _Visible = true;
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Uses this call's captured value; false maps to Collapsed.
                        this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }));
                }
                else
                {
                    this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                this.OnPropertyChanged("Visible");
            }
        }
        
        #endregion

        #region INotifyPropertyChanged
        protected System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(String info)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }

        #endregion

        
        /// <summary>
        /// Initialize Group Layout
        /// </summary>
        public void Initialize()
        {
            // Device is checked first because the language subscription and every child creation
            // go through it.
            if (Device == null)
            {
                Logger.Error("GroupLayout::Initialize: Failed to Initialize Group Layout. Device object is null", LogType.FileOnly);
                return;
            }

            // A definition without Children is rejected as a whole: nothing is subscribed and
            // nothing is added.
            if (Definition == null || Definition.Children == null)
            {
                Logger.Error("GroupLayout::Initialize: Failed to Initialize Group Layout. Definition is null", LogType.FileOnly);
                return;
            }

            // Subscribing before ApplyLabels means the header is set now and set again on every
            // later language change until Dispose unsubscribes.
            Device.ResourceProvider.LanguageChanged += OnResourceProviderLanguageChanged;
            ApplyLabels();
            foreach (var configElementChild in Definition.Children)
            {
                // The direct cast throws for an element that is not a ControlDefinition. A null
                // element is skipped and the remaining children are still built, whereas the grid
                // layout stops at its first failure.
                var child = (ControlDefinition)configElementChild;
                if (child == null)
                {
                    Logger.Debug("GroupLayout::Initialize: Failed to Initialize Group Layout. Children control definition is null", LogType.FileOnly);
                    continue;
                }

                AddControl(child);
            }
            // Expanded so the children are visible at once. IsEnabled comes straight from the
            // definition, not through Enabled.
            this.IsExpanded = true;
            this.IsEnabled = Definition.Enabled;
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.Local);
        }

        void OnResourceProviderLanguageChanged(string culture)
        {
            ApplyLabels();
        }

        private void AddControl(ControlDefinition controlDefinition)
        {
            // Each failure is logged with the child's name, and only that child is left out.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("GroupLayout::AddControl: Failed to create control for the definition {0}. Device or ControlFactory or Controller object is null", controlDefinition.Name), LogType.FileOnly);
                return;
            }

            var ctrl = Device.ControlFactory.CreateControl(Controller, controlDefinition);
            if (ctrl == null)
            {
                Logger.Error(string.Format("GroupLayout::AddControl: Failed to create control for the definition {0} ", controlDefinition.Name), LogType.FileOnly);
                return;
            }
            // The factory result is added as an item whatever its type; Dispose later treats every
            // item as IControl.
            this.Items.Add(ctrl);
            
            return;
        }

        private void ApplyLabels()
        {
            if (Device == null || Device.ResourceProvider == null)
            {
                Logger.Error("GroupLayout::ApplyLabels: Failed to Get Resource String. Device object is null", LogType.FileOnly);
            }

            if (Definition == null)
            {
                Logger.Error("GroupLayout::ApplyLabels: Failed to Get Resource String. Definition is null", LogType.FileOnly);
                return;
            }

            // The header becomes the resource string found under the definition's Label key,
            // replacing any previous header.
            this.Header = Device.ResourceProvider.GetString(Definition.Label);

            return;
        }
        #region IDisposable
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (this.Items != null)
                {
                    // Items are disposed before the collection is cleared on the UI thread.
                    foreach (IControl disposablectrl in this.Items)
                    {
                        if (disposablectrl != null)
                            disposablectrl.Dispose();
                    }
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.Items.Clear();
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Items.Clear();
                        }));
                    }
                }
                // Unsubscribing here stops language changes from reaching this item once it has
                // been disposed.
                if (Device != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnResourceProviderLanguageChanged;
                    Device = null;
                }
                Controller = null;
                Definition = null;
            }
             
        }

        #endregion
    }
}
