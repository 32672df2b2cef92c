using System.Windows.Controls;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Subscription;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Dispatcher class to handle Ui Related Data Events
    /// </summary>
    public class UIDispatcher
    {
        /// <summary>
        /// Button control instance
        /// </summary>
        Button button;

        /// <summary>
        /// Variable to store data subscription
        /// </summary>
        IDeviceDataSubscription _Subscription;

        /// <summary>
        /// College to hold delegates for data subscription events
        /// </summary>
        private DeviceSubscriptionEventDelegate _DeviceSubscriptionEvent;

        /// <summary>
        /// Event used to defined Device Data subscription Events
        /// </summary>
        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent
        {
            add
            {
                this._DeviceSubscriptionEvent += value;
            }

            remove
            {
                this._DeviceSubscriptionEvent -= value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UIDispatcher"/> class.
        /// </summary>
        /// <param name="subscription">The subscription.</param>
        public UIDispatcher(IDeviceDataSubscription subscription)
        {
            _Subscription = subscription;
            _Subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);

            // Initialize a button for dispatching device events to ui control threads
            button = new Button();
        }

        /// <summary>
        /// Handles subscription events
        /// </summary>
        /// <param name="sender">object associated with event</param>
        /// <param name="eventArgs">event arguments</param>
        void OnDeviceSubscriptionEvent(object sender, ReadResultItemsEventArgs eventArgs)
        {
            if (_DeviceSubscriptionEvent != null)
            {
                button.Dispatcher.Invoke(_DeviceSubscriptionEvent, sender, eventArgs);
            }
        }
    }
}
