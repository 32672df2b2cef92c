/*
 * A WPF user control that implements IWidget by handing its work to an IWidgetController.
 * Initialize builds the controller through the overridable CreateDeviceWidget, copies Definition
 * and Device into it, and points it back at this control. It also subscribes to the controller's
 * hot-state event and re-raises it to this control's own WidgetHotStateChanged subscribers.
 * Activate, deactivate, cancel and close calls are forwarded to the controller and do nothing
 * while it is null. Dispose unhooks and disposes the controller and clears Device and Definition,
 * so both must be set and Initialize called again before reuse.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using uDPI.UI;
using uDPI.Log;
using uDPI.Common;
using uDPI.Device;


namespace DeviceSD1.Controls
{
    public class WidgetControl : UserControl, IWidget
    {
        #region Variables

        /// <summary>
        /// Makes Close reach the controller at most once; later calls return early.
        /// </summary>
        private bool _Closed = false;
        /// <summary>
        /// Backing delegate for WidgetHotStateChanged, invoked with no arguments by the
        /// parameterless OnWidgetHotStateChanged.
        /// </summary>
        private WidgetHotStateChangeDelegate _WidgetHotStateChanged;
        /// <summary>
        /// OnPropertyChanged copies this to a local first, so a handler removed on another thread
        /// between the null check and the call cannot leave it null.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged = null;

        public bool _Enabled;
        public bool _Visible;

        #endregion

        #region Events

        public event SelectionChangedEventHandler SelectionChanged;

        #endregion

        #region Constructor

        public WidgetControl()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads Controller with no null check, so it needs Initialize to have produced a
        /// controller.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return Controller.IsDirty;
            }
        }
        public UIWidgetCollection Widgets { get; set; }
        public ILogger Logger { get; set; }

        public event WidgetHotStateChangeDelegate WidgetHotStateChanged
        {
            add { _WidgetHotStateChanged += value; }
            remove { _WidgetHotStateChanged -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = _PropertyChanged;
            if (handler != null)
                handler(this,
                    new PropertyChangedEventArgs(info));
        }

        public virtual bool EnableCloseWidget { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }

        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;

                // Stores the flag on the calling thread, then applies IsEnabled on the UI thread;
                // Dispatcher.Invoke blocks until that is done, so the setter can be called from
                // any thread.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        IsEnabled = _Enabled;
                    }));
                }
                else
                {
                    IsEnabled = _Enabled;
                }

            }
        }

        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // False collapses the control so it takes no layout space.
                        Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    }));
                }
                else
                {
                    Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        public string WidgetName { get; set; }
        public OperationMode Mode { get; set; }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Derived controls override this to supply their own controller. A null Device gives a
        /// null Controller, which turns the forwarding methods into no-ops.
        /// </summary>
        protected virtual IWidgetController CreateDeviceWidget()
        {
            if (Device == null)
            {
                return null;
            }

            return new WidgetController(Device, Device.Logger);
        }

        #endregion

        #region Public Methods

        public virtual void Initialize()
        {
            Controller = CreateDeviceWidget();
            if (Controller != null)
                Controller.WidgetHotStateChanged += OnWidgetHotStateChanged;

            // Expects Definition to be a WidgetDefinition, since the result of the as-cast is
            // dereferenced for CanSubscribe.
            if (Controller != null && Device != null)
            {
                // for all widgets controller's, Definition is Widget Definition
                Controller.Definition = Definition as WidgetDefinition;
                Controller.IsSubscribable = (Definition as WidgetDefinition).CanSubscribe;

                // assign the device
                Controller.Device = Device;

                // assign the widget to the controller
                Controller.Widget = this;
            }
        }

        /// <summary>
        /// Adapts the controller's (source, EventArgs) event to the parameterless overload below.
        /// </summary>
        void OnWidgetHotStateChanged(object source, EventArgs ev)
        {
            OnWidgetHotStateChanged();
        }

        public virtual void ActivateWidget()
        {
            if (Controller == null)
            {
                return;
            }
            Controller.Activate();
        }

        public virtual void DeactivateWidget()
        {
            if (Controller == null)
            {
                return;
            }
            Controller.Deactivate();

        }

        public void CancelChanges()
        {
            if (Controller == null)
            {
                return;
            }

            Controller.CancelChanges();
        }

        public void OnWidgetHotStateChanged()
        {
            if (_WidgetHotStateChanged != null)
                _WidgetHotStateChanged();
        }

        /// <summary>
        /// _Closed is set even when there is no controller, so a later Initialize does not make
        /// Close run again.
        /// </summary>
        public virtual void Close()
        {
            if (_Closed || this == null)
            {
                return;
            }

            if (Controller != null)
            {
                Controller.Close();
            }
            _Closed = true;
        }

        /// <summary>
        /// Gives the definition's name, or an empty string when Definition or its Name is null.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;

            if ((Definition != null) && Definition.Name != null)
            {
                text += Definition.Name;
            }

            return text;
        }

        /// <summary>
        /// These members have empty bodies, so calling them has no effect. SetEnableState is
        /// virtual, so derived controls can override it.
        /// </summary>
        public void SetHeaderLabel(string str)
        { }

        public virtual void SetEnableState(bool state)
        { }

        public void ClearHotItems()
        { }

        public void Remove(string widgetName)
        { }

        public void RemoveAll()
        { }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag is not read, so the same cleanup runs for any value passed.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            // Dispose managed resources
            if (Device != null)
            {
                Device = null;
            }

            if (Controller != null)
            {
                // Unsubscribes before disposing, so the controller stops holding a reference back
                // to this control through the handler.
                Controller.WidgetHotStateChanged -= OnWidgetHotStateChanged;
                Controller.Dispose();
                Controller = null;
            }

            Definition = null;
        }

        #endregion
    }
}
