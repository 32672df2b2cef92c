// Stand-in for the uDPI framework's device data subscriptions (uDPI.Subscription): a named set of items
// read from the client device while subscribed, once or every publishing interval, each read announced
// by DeviceSubscriptionEvent. Written from how the controls library calls them.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using uDPI.Common;
using uDPI.Core;
using uDPI.DataTypes;
using uDPI.Device;

namespace uDPI.Subscription
{
    public delegate void DeviceSubscriptionEventDelegate(object sender, ReadResultItemsEventArgs e);

    public interface IDeviceDataSubscription : IDisposable
    {
        string Name { get; }
        OperationMode OperationMode { get; set; }
        Priorities Priority { get; set; }
        event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;
        bool ContainsItem(string itemName);
        void AddItem(ReadSpecifier item);
        void AddItems(DpiList<ReadSpecifier> items);
        void Subscribe();
        void Unsubscribe();
    }

    /// <summary>Reads its items once each time it is subscribed.</summary>
    public class DeviceDataSubscription : IDeviceDataSubscription
    {
        protected readonly IClientDevice _Device;
        protected readonly DpiList<ReadSpecifier> _Items = new DpiList<ReadSpecifier>();
        protected volatile bool _Subscribed;

        public DeviceDataSubscription(string name, IClientDevice device)
        {
            Name = name;
            _Device = device;
        }

        public string Name { get; }
        public OperationMode OperationMode { get; set; }
        public Priorities Priority { get; set; } = Priorities.Normal;
        public event DeviceSubscriptionEventDelegate DeviceSubscriptionEvent;

        public bool ContainsItem(string itemName)
        {
            lock (_Items) return _Items.Any(item => item.Name == itemName);
        }

        public void AddItem(ReadSpecifier item)
        {
            lock (_Items)
                if (item != null && !_Items.Any(existing => existing.Name == item.Name)) _Items.Add(item);
        }

        public void AddItems(DpiList<ReadSpecifier> items)
        {
            foreach (var item in items) AddItem(item);
        }

        public virtual void Subscribe()
        {
            _Subscribed = true;
            Read();
        }

        public virtual void Unsubscribe()
        {
            _Subscribed = false;
        }

        /// <summary>Reads the items from the device; the results raise DeviceSubscriptionEvent while subscribed.</summary>
        protected void Read()
        {
            DpiList<ReadSpecifier> items;
            lock (_Items) items = new DpiList<ReadSpecifier>(_Items);
            if (_Device == null || items.Count == 0) return;
            var context = new OperationContext { OperationMode = OperationMode, Priority = Priority };
            _Device.Read(context, items, results =>
            {
                if (_Subscribed) DeviceSubscriptionEvent?.Invoke(this, new ReadResultItemsEventArgs(results));
            }, null, null);
        }

        public virtual void Dispose()
        {
            Unsubscribe();
            DeviceSubscriptionEvent = null;
        }
    }

    /// <summary>Reads its items every publishing interval (milliseconds) while subscribed.</summary>
    public class DeviceDataIntervalSubscription : DeviceDataSubscription
    {
        private readonly Timer _Timer;
        private readonly uint _PublishingInterval;

        public DeviceDataIntervalSubscription(string name, IClientDevice device, uint publishingInterval) : base(name, device)
        {
            _PublishingInterval = Math.Max(1, publishingInterval);
            _Timer = new Timer(state => { if (_Subscribed) Read(); });
        }

        public override void Subscribe()
        {
            _Subscribed = true;
            _Timer.Change(0, _PublishingInterval);
        }

        public override void Unsubscribe()
        {
            _Subscribed = false;
            _Timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public override void Dispose()
        {
            base.Dispose();
            _Timer.Dispose();
        }
    }

    /// <summary>A widget's subscriptions, by name.</summary>
    public class DeviceDataSubscriptionCollection : KeyedCollection<string, IDeviceDataSubscription>, IDisposable
    {
        protected override string GetKeyForItem(IDeviceDataSubscription item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            foreach (var subscription in this.ToList())
                subscription.Dispose();
            Clear();
        }
    }
}
