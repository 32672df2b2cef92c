/*
 * Hosts one child control built from a method page definition. Once Definition, Device, Controller
 * and Logger are set, Initialize checks the definition type. BuildLayout then asks the device's
 * control factory to create the control described by the first child of the definition's View, and
 * that control becomes Content. Enabled and Visible keep their own backing fields, push the value
 * to the WPF IsEnabled and Visibility properties on the dispatcher thread, then raise
 * PropertyChanged. Dispose passes disposal on to the hosted content when it is an IControl and
 * drops the device, controller and definition references.
 */
using System;
using System.ComponentModel;
using System.Windows;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using System.Linq;


namespace DeviceSD1.Controls
{
    public class MethodPageLayout : System.Windows.Controls.ContentControl, IControl, IDisposable
    {
        /// <summary>
        /// Backing value for Enabled; the getter returns this field rather than reading IsEnabled
        /// back from the element.
        /// </summary>
        public bool _Enabled = false;
        public bool _Visible = false;
        /// <summary>
        /// Delegate list behind the PropertyChanged event, kept as a field so OnPropertyChanged can
        /// invoke it directly.
        /// </summary>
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

                // WPF element properties may only be set on the thread that owns the Dispatcher.
                // From another thread, Invoke blocks the caller until the UI thread applies the
                // change at ApplicationIdle priority, so PropertyChanged below fires only after
                // IsEnabled has changed.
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

                if(!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Uses the setter's value captured in the closure: true maps to Visible,
                        // false to Collapsed, which also removes the control from layout rather
                        // than just hiding it.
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
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            _PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion ILayoutDefinition Implementation

        #region Method
        /// <summary>
        /// Logger must be set before the call, since both failure paths log through it; a missing
        /// or wrongly typed Definition leaves Content untouched.
        /// </summary>
        public void Initialize()
        {
            if(Definition == null)
            {
                Logger.Error(string.Format("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Definition is null"));
                return;
            }

            var layout = Definition as MethodPageLayoutDefinition;

            if(layout == null )
            {
                Logger.Error(string.Format("MethodPageLayout::Initialize: Failed to Initialize MethodPage Layout. Unable to typecast Definition to MethodPageDefinition"));
                return;
            }

            BuildLayout(layout);
        }
       

        private void BuildLayout(MethodPageLayoutDefinition layout)
        {
            if(layout == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Layout Definition is null"));
                return;
            }

            if(layout.Children == null || layout.View == null || layout.View.Children == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null "));
                return;
            }

            // Only the first entry of View.Children is built. An empty list gives null here and is
            // reported like a non-layout entry, and any further entries are ignored.
            var control = layout.View.Children.FirstOrDefault() as LayoutDefinition;

            if(control == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Children control definition is null "));
                return;
            }
       
            if(Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Device or ControlFactory or Controller object is null" ));
                return;
            }

            var createdControl = Device.ControlFactory.CreateControl(Controller, control);
            
            if(createdControl == null)
            {
                Logger.Error(string.Format("MethodPageLayout::BuildLayout: Failed to build MethodPage Layout. Failed to create control for the definition {0} ", control.Name));
                return;
            }

            // Replaces any existing Content; a call that fails at an earlier step keeps the
            // previous Content.
            Content = createdControl;
        }
        
        #endregion Method

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Only the hosted content is disposed, and only when it implements IControl; the
                // Content property itself is not cleared.
                if(Content != null)
                {
                    var iControl = Content as IControl;

                    if(iControl != null )
                    {
                        iControl.Dispose();
                        iControl = null;
                    }
                }

                Device = null;
                Controller = null;
                Definition = null;
            }
        }
        #endregion  IDisposable implementation
    }
}
