/*
 * Provides the shared base for the device screen controls. It holds the definition, widget
 * controller, device and logger that the caller hands in, and its Enabled and Visible setters
 * always apply their values on the UI thread. ControlType changes and the Loaded event both lead
 * into the overridable ApplyControlState. Callers set Definition, Controller and Device before
 * Initialize, which subscribes to the resource provider's LanguageChanged. Dispose undoes that
 * subscription and the Loaded hook on the UI thread, then drops the references.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using uDPI;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using Binding = System.Windows.Data.Binding;

namespace DeviceSD1.Controls
{
    public class Control : UserControl, IControl, IDisposable, INotifyPropertyChanged
    {
        protected ILogger _Log           = null;
        public    bool    _Enabled       = false;
        public    bool    _Visible       = false;
        // Display Attributes 
        public static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register(
            "ControlType", typeof(ControlStyle), typeof(Control), new UIPropertyMetadata(ControlStyle.Wave, ControlStyleChangedCallback));
        /// <summary>
        /// Defaults to ControlStyle.Wave through the registration metadata, and every change goes
        /// through ControlStyleChangedCallback.
        /// </summary>
        public ControlStyle ControlType
        {
            get { return (ControlStyle)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Control()
        {
            // ApplyControlState runs again each time the control is loaded into the visual tree,
            // so a subclass's layout is reapplied once it is in the tree; Dispose(true) removes
            // this handler.
            this.Loaded += new RoutedEventHandler(OnControlLoaded);
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            ApplyControlState();
        }

        /// <summary>
        /// StaticVarControl Control definition member
        /// </summary>
        public ControlDefinition   Definition { get; set; }
        /// <summary>
        /// StaticVarControl Control Widget Controller
        /// </summary>
        public IWidgetController   Controller { get; set; }
        /// <summary>
        /// Connected(Client) FDADevice
        /// </summary>
        public IClientDevice       Device     { get; set; }

        /// <summary>
        /// Logger Member for Error Logging
        /// </summary>
        public ILogger    Logger     { get { return _Log;  } set { _Log = value; } }

        /// <summary>
        /// Abstract Property for Read Only Status of Control
        /// </summary>
        public virtual bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // Setting IsEnabled from another thread would throw, so the setter runs on the
                // dispatcher instead; Dispatcher.Invoke blocks until the UI thread has applied the
                // value.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.IsEnabled = value;
                    }));
                    return;
                }
                this.IsEnabled = value;
            }
        }

        /// <summary>
        /// Abstract Property for Visibility Status of Control
        /// </summary>
        public virtual bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // false maps to Collapsed, not Hidden, so a control that is not visible
                        // also gives up its layout space.
                        this.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));
                    return;
                }
                this.Visibility     = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Vitual Function for Initializing the Control with Definition, Device and Runtime Services
        /// </summary>
        public virtual void Initialize()
        {
            // Requires Device and its ResourceProvider to be set before the call; Dispose(true)
            // removes the handler subscribed here.
            this.Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// On Language Changed Event
        /// </summary>
        /// <param name="culture"></param>
        private void OnLanguageChanged(string culture)
        {
        }

        /// <summary>
        /// Control Style Changed call back with Control Type property change
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void ControlStyleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only LabelControl instances are restyled here; for any other subclass, a ControlType
            // change takes effect the next time ApplyControlState runs, for example on Loaded.
            LabelControl control = d as LabelControl;
            if(control == null) return;

            control.ApplyControlState();
        }

        /// <summary>
        /// Empty in the base; subclasses override it to lay out their children for the current
        /// ControlType.
        /// </summary>
        protected virtual void ApplyControlState()
        {
        }
        
        /// <summary>
        /// Property Changed Event of UserControl base class
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // The explicit accessors store handlers in _PropertyChanged so that subclasses can
            // raise the event through OnPropertyChanged.
            add { _PropertyChanged += value;  }
            remove { _PropertyChanged -= value;  }
        }
        private PropertyChangedEventHandler _PropertyChanged = null;
        protected void OnPropertyChanged(string propertyName)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Virtual Function for releasing the resources allocated
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) detaches event handlers that belong to the UI thread, so a call from
            // another thread is passed to the dispatcher and waits for it.
            if(Dispatcher.CheckAccess()) Dispose(true);
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Dispose(true);
                }));
            }
        }

        /// <summary>
        /// Virtual Function for releasing the resources
        /// </summary>
        /// <param name="disposable"></param>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Removes the hooks added by the constructor and Initialize, so the device's
                // resource provider no longer holds a reference to this control.
                this.Loaded -= OnControlLoaded;
                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                    Device = null;
                }
                Definition = null;
                Controller = null;
            }
        }
    }
}
