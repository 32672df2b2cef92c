/*
 * Connects one widget to a device. It keeps the widget's bindable data items, its named controls,
 * the interval subscriptions built from its ControlDefinition, and the mediators that are told
 * about edits, reads, writes and activation. Initialize builds the subscriptions and mediators and
 * hooks the device's online-state event. Activate then registers the gathered feature, formatter
 * and validator names with the device managers, starts a one-shot read of every bound item and
 * starts the interval subscriptions; Deactivate and Dispose undo these steps. Read results go
 * through UpdateReadItemsValue, which leaves items the user is editing (hot) untouched and mirrors
 * every value into the device's own data items. User edits mark items hot; the write paths send
 * them and turn the results into cleared hot flags, validity marks, mediator calls and audit-trail
 * notifications, with user callbacks posted to the widget's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using uDPI.Log;
using System.ComponentModel;
using System.Windows;
using uDPI.Device;
using uDPI.UI;
using uDPI.Configuration;
using uDPI.Common;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Subscription;
using uDPI.Core;
using uDPI.DataTypes.DataValues;
using System.Windows.Threading;
using uDPI.Delegates;
using uDPI.Util;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Definition and Widget must be assigned before Initialize, because subscription creation
    /// reads Definition and _Widget.Mode. Controls and bindable items should be added before
    /// Activate, so that their feature, formatter and validator names are in the lists Activate
    /// hands to the device managers.
    /// </summary>
    public class WidgetController : IWidgetController, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Set by Activate and cleared by Deactivate. When true, going online resumes the
        /// subscriptions, and a completed one-shot read re-enables the widget.
        /// </summary>
        protected bool _IsActive = false;
        protected ILogger _Log;
        /// <summary>
        /// Controls are keyed by their definition Name, with a list per key because several
        /// controls can share a name. GetControl returns only the first control under a name, and
        /// RemoveControl drops the whole list.
        /// </summary>
        protected Dictionary<string, List<IControl>> _ControlDictionary;
        /// <summary>
        /// Captured from the Widget setter and used by the read and write completion delegates to
        /// post caller callbacks with BeginInvoke.
        /// </summary>
        protected Dispatcher _Dispatcher;
        /// <summary>
        /// Keyed by item name through Contains(string) and the string indexer. AddDataItem adds an
        /// item only when no item of that name is present.
        /// </summary>
        protected DataItemCollection _BindableItemCollection;
        /// <summary>
        /// Free-form key/value store behind SetObject and GetObject. Dispose does not clear it.
        /// </summary>
        protected Dictionary<string, object> _ObjectCollections;
        /// <summary>
        /// Maps a related item name to the bindable items that list it in GetRelatedDataItems. It
        /// is filled by Subscribe() and RefreshWidgetItems and read by UpdateReadItemValue, which
        /// calls UpdateRelatedItem on each listed item when a result with that name arrives.
        /// </summary>
        protected Dictionary<string, List<IDataItem>> _RelatedItemToBindableItemMap;
        /// <summary>
        /// Distinct feature names parsed from control IncludeIf/EnableIf expressions by AddFeature.
        /// The list is handed to the device FeatureManager on Activate and whenever the device
        /// comes online while active.
        /// </summary>
        protected List<string> _Features;
        /// <summary>
        /// Formatter names gathered by AddDataItem, one per distinct Formatter or DataType value,
        /// including an empty string for items that set neither.
        /// </summary>
        protected List<string> _Formatters;
        /// <summary>
        /// Distinct validator Type names taken from ValidatorDefinition children of bound item
        /// definitions, later passed to the ValidatorManager together with the widget mode.
        /// </summary>
        protected List<string> _Validators;
        /// <summary>
        /// Guards changes to _SubscriptionCollection in CreateSubscription, PauseAllSubscription,
        /// ResumeAllSubscription and RemoveSubscription.
        /// </summary>
        protected object _SubscriptionLock;
        protected DeviceDataSubscriptionCollection _SubscriptionCollection;
        /// <summary>
        /// Mediators are keyed by Name; RegisterMediator ignores a second mediator with a name that
        /// is already present.
        /// </summary>
        protected MediatorCollection _MediatorCollection;
        protected WidgetHotStateChangeDelegate _WidgetHotStateChanged;
        protected IWidget _Widget;
        protected IClientDevice _Device;
        protected ControlDefinition _Definition;
        /// <summary>
        /// Written false at the end of Activate and true at the end of Deactivate; this class does
        /// not read it.
        /// </summary>
        protected volatile bool _IsStopped;
        /// <summary>
        /// Ids returned by the device managers' Subscribe calls and passed back to their
        /// Unsubscribe on Deactivate or when the device goes offline. They are overwritten on each
        /// Activate or online transition.
        /// </summary>
        protected string _FeatureSubscriptionId;
        protected string _FormatterSubscriptionId;
        protected string _ValidatorSubscriptionId;
        /// <summary>
        /// One-shot subscription created by RefreshWidgetItems for the initial read. Deactivate
        /// unsubscribes it, disposes it and sets it to null.
        /// </summary>
        protected IDeviceDataSubscription _ReadSubscription;

        #endregion Member Variables

        #region Public Properties

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
        }

        public MediatorCollection MediatorCollection
        {
            get
            {
                return _MediatorCollection;
            }
        }

        public DataItemCollection BindableItemCollection
        {
            get
            {
                return _BindableItemCollection;
            }
        }

        /// <summary>
        /// Custom accessors over the private delegate so that OnWidgetHotStateChanged can invoke
        /// the combined handlers directly.
        /// </summary>
        public event WidgetHotStateChangeDelegate WidgetHotStateChanged
        {
            add { _WidgetHotStateChanged += value; }
            remove { _WidgetHotStateChanged -= value; }
        }

        /// <summary>
        /// Subscribe() does nothing but log while this is false. It defaults to false, so it must
        /// be set before Activate if the interval subscriptions are to start.
        /// </summary>
        public bool IsSubscribable { get; set; }
        /// <summary>
        /// Only a FrameworkElement widget supplies a Dispatcher; any other widget leaves
        /// _Dispatcher unchanged. ReadAsync, WriteAsync and WriteHotItemsAsync post their callbacks
        /// through that Dispatcher.
        /// </summary>
        public IWidget Widget
        {
            get
            {
                return _Widget;
            }
            set
            {
                _Widget = value;
                if (value is FrameworkElement)
                {
                    _Dispatcher = (value as FrameworkElement).Dispatcher;
                }
            }
        }

        public DeviceDataSubscriptionCollection WidgetSubscriptions
        {
            get
            {
                return _SubscriptionCollection;
            }
        }

        /// <summary>
        /// Returns null until a Definition is assigned, and again after Dispose clears it.
        /// </summary>
        public string Name
        {
            get
            {
                if(Definition == null)
                {
                    return null;
                }
                return Definition.Name;
            }
        }

        public IClientDevice Device
        {
            get
            {
                return _Device;
            }
            set
            {
                _Device = value;
            }
        }

        /// <summary>
        /// Returns null when there is no device or the device has no provider. The message handlers
        /// and Close test this before localising text.
        /// </summary>
        public uDPI.Localization.IResourceProvider ResourceProvider
        {
            get
            {
                if (_Device == null ||  _Device.ResourceProvider == null)
                {
                    return null;
                }
                return _Device.ResourceProvider;
            }
        }

        public ControlDefinition Definition
        {
            get
            {
                return _Definition;
            }
            set
            {
                _Definition = value;
            }
        }

        /// <summary>
        /// True as soon as any bindable item reports IsHot, i.e. holds a user edit not yet written
        /// or cleared. It returns false when the collection is null after Dispose.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_BindableItemCollection == null)
                {
                    return false;
                }
                if (_BindableItemCollection.Where(item => item.IsHot).FirstOrDefault() != null)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// Every collection is created here, so before Dispose the null checks in other methods do
        /// not trigger. The device may be null, but the logger is called without null checks
        /// throughout and must be supplied.
        /// </summary>
        public WidgetController(IClientDevice device , ILogger logger)
        {
            _Log = logger;
            _Device = device;
            _MediatorCollection = new MediatorCollection();
            _SubscriptionCollection = new DeviceDataSubscriptionCollection();
            _RelatedItemToBindableItemMap = new Dictionary<string, List<IDataItem>>();
            _ControlDictionary = new Dictionary<string, List<IControl>>();
            _ObjectCollections = new Dictionary<string, object>();
            _BindableItemCollection = new DataItemCollection();
            _Features = new List<string>();
            _Formatters = new List<string>();
            _SubscriptionLock = new object();
            _Validators = new List<string>();
    }

        /// <summary>
        /// Invoked from OnItemValueUserChanged on every user edit, before any mediator sees the
        /// edit; with no handlers it does nothing.
        /// </summary>
        public void OnWidgetHotStateChanged()
        {
            if (_WidgetHotStateChanged != null)
            {
                _WidgetHotStateChanged();
            }
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Subscriptions are built before mediators so that mediator constructors and Initialize
        /// can already find them. The return value reflects only the mediator step: a failed
        /// subscription step is just logged, and a definition without a mediators element also
        /// returns false.
        /// </summary>
        public virtual bool Initialize()
        {
            bool subscriptionStatus =  InitializeSubscriptions();
            if (!subscriptionStatus)
            {
                _Log.Debug("WidgetController :: Initialize : Failed to initialize the subscriptions");
            }
            bool mediatorResult =  InitializeMediators();
            if(!mediatorResult)
            {
                _Log.Debug("WidgetController :: Initialize : Failed to initialize the mediators");
            }
            // _Device is used here without a null check, so Initialize needs a device. Dispose
            // removes this handler.
            _Device.OnlineStateChangedEvent += new OnlineStateChangeEventDelegate(OnOnlineStateChangedEvent);
            return mediatorResult;
        }

        /// <summary>
        /// Resolves definition.Type through the device TypeLoader and constructs the operation with
        /// (definition, this controller, logger). Missing inputs, an unknown type or a failing
        /// constructor each log and return null. A type that does not implement IOperation also
        /// yields null through the as-cast. ExecuteEvent is the caller that runs and disposes the
        /// result.
        /// </summary>
        public IOperation CreateOperation(OperationDefinition definition)
        {
            IOperation operation = null;

            if (definition == null || String.IsNullOrEmpty(definition.Name))
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create Operation, Operation definition or Name is null or Empty");
                return operation;
            }
            if (_Device == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device object is null");
                return operation;
            }
            if (_Device.TypeLoader == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Device TypeLoader is null");
                return operation;
            }
            if (String.IsNullOrEmpty(definition.Type))
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create operation, Definition type not defined");
                return null;
            }
            Type resultType = _Device.TypeLoader.LoadType(definition.Type);
            if (resultType == null)
            {
                _Log.Error("WidgetController :: CreateOperation : Failed to create the operation, Operation Type is null");
                return null;
            }
            try
            {
                // Activator looks for a public constructor taking these three arguments. A missing
                // constructor or one that throws raises an exception, which is caught below so
                // that null is returned.
                operation = Activator.CreateInstance(resultType , definition , this , _Log) as IOperation;
            }
            catch (Exception ex)
            {
                _Log.Exception("WidgetController :: CreateOperation : Failed to create the operation", ex);
            }
            return operation;
        }
        #region Subscriptions

        /// <summary>
        /// Returns false only when Definition is null; a definition without a subscription
        /// collection still returns true. Each child of the collection is cast to
        /// SubscriptionDefinition by the foreach, so a child of any other type throws
        /// InvalidCastException.
        /// </summary>
        protected bool InitializeSubscriptions()
        {
            bool result = false;
            if (Definition == null)
            {
                _Log.Debug("WidgetController :: InitializeSubscriptions : WidgetConfiguration is null");
                return result;
            }
            result = true;
            // GetType() equality matches only the exact SubscriptionCollctionDefinition type, not
            // subclasses, and only the first such child is used.
            IConfigurationElement subscriptionCollection = Definition.Children.Where(child => child.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();

            if (subscriptionCollection != null)
            {
                SubscriptionCollctionDefinition subscriptionDefinitionCollection = subscriptionCollection as SubscriptionCollctionDefinition;

                if (subscriptionDefinitionCollection == null)
                {
                    _Log.Info(string.Format("WidgetController :: InitializeSubscriptions : Subscription is not available for {0} widget",this.Definition.Name));
                    return result;
                }

                foreach (SubscriptionDefinition subscriptionElement in subscriptionDefinitionCollection.Children)
                {
                    if (subscriptionElement != null)
                    {
                        CreateSubscription(subscriptionElement);
                    }
                }

            }
            return result;
        }


        /// <summary>
        /// The subscription name gets a fresh Guid, as in "Main : &lt;guid&gt;", so two calls with
        /// the same name produce two distinct subscriptions. Callers should keep the returned
        /// object. Each item goes through SubscribeItem, which also pulls in related items. _Widget
        /// must be set because its Mode is copied onto the subscription.
        /// </summary>
        public IDeviceDataSubscription CreateSubscription(string name, uint publishingInterval, List<string> subscriptionItems , Priorities priority)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Info("WidgetController :: CreateSubscription : Failed to create subscription, Argument(subscription name) is null");
                return null;
            }
            IDeviceDataSubscription subscription = new DeviceDataIntervalSubscription(string.Format("{0} : {1}", name, Guid.NewGuid()), _Device, publishingInterval);
            if (subscriptionItems != null)
            {

                foreach (string itemName in subscriptionItems)
                {
                    if (itemName != null)
                    {
                        ReadSpecifier readSpec = new ReadSpecifier(itemName);
                        SubscribeItem(readSpec, ref subscription);
                    }
                }
            }
            subscription.OperationMode = _Widget.Mode;
            subscription.Priority = priority;
            // Locked because the pause, resume and remove paths snapshot or change the same
            // collection.
            lock (_SubscriptionLock)
            {
                if (_SubscriptionCollection != null)
                {
                    if (!_SubscriptionCollection.Contains(subscription))
                    {
                        _SubscriptionCollection.Add(subscription);
                    }
                }
            }
            return subscription;
        }


        /// <summary>
        /// Uses the definition's Name for the Guid-suffixed subscription name and its
        /// PublishingInterval, and treats each child element's Name as an item to subscribe.
        /// Priority is parsed with Enum.Parse, which is case-sensitive and throws for a null, empty
        /// or unknown name, so the definition must name a Priorities member exactly.
        /// </summary>
        public IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefintion)
        {
            if (subscriptionDefintion == null)
            {
                _Log.Error("WidgetController :: CreateSubscription : Failed to create subscription, Device or subscriptionDefinition is null");
                return null;
            }
            IDeviceDataSubscription subscription = new DeviceDataIntervalSubscription(string.Format("{0} : {1}", subscriptionDefintion.Name , Guid.NewGuid()), _Device , subscriptionDefintion.PublishingInterval);
            if (subscription != null)
            {

                foreach (IConfigurationElement itemElement in subscriptionDefintion.Children)
                {
                    if (itemElement != null)
                    {
                        ReadSpecifier readSpec = new ReadSpecifier(itemElement.Name);
                        SubscribeItem(readSpec, ref subscription);
                    }
                }
                subscription.OperationMode = _Widget.Mode;
                subscription.Priority = (Priorities)Enum.Parse(typeof(Priorities), subscriptionDefintion.Priority);
                lock (_SubscriptionLock)
                {
                    if (_SubscriptionCollection != null)
                    {
                        if (!_SubscriptionCollection.Contains(subscription))
                        {
                            _SubscriptionCollection.Add(subscription);
                        }
                    }
                }

            }
            return subscription;
        }

        /// <summary>
        /// Lookup uses the collection's name-based Contains and indexer; an empty name or no match
        /// gives null.
        /// </summary>
        public IDeviceDataSubscription GetSubscription(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Info("WidgetController :: GetSubscription : Failed to get subscription, Input Argument(subscription name) is null");
                return null;
            }
            if (_SubscriptionCollection != null && _SubscriptionCollection.Contains(name))
            {
                return _SubscriptionCollection[name];
            }
            return null;
        }

        /// <summary>
        /// Pausing calls Unsubscribe but leaves the subscription in the collection with its event
        /// handler attached, so ResumeSubscription can start it again with Subscribe.
        /// </summary>
        public void PauseSubscription(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Error("WidgetController::PauseSubscription: Failed to pause subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                _Log.Error("WidgetController :: PauseSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Unsubscribe();
        }
        /// <summary>
        /// Same pause semantics for a subscription object; it does not need to belong to this
        /// controller's collection.
        /// </summary>
        public void PauseSubscription(IDeviceDataSubscription subscription)
        {
            if (subscription == null)
            {
                _Log.Error("WidgetController :: PauseSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Unsubscribe();
        }

        /// <summary>
        /// Iterates a ToList snapshot under the lock. Null entries are logged and skipped, and
        /// every other subscription gets Unsubscribe even if an earlier one was null.
        /// </summary>
        public void PauseAllSubscription()
        {
            if (_SubscriptionCollection == null)
            {
                _Log.Error("WidgetController :: ResumeAllSubscription : Could not pause all subscription, Subscription Collection is null");
                return;
            }
            lock (_SubscriptionLock)
            {
                List<IDeviceDataSubscription> subscriptions = _SubscriptionCollection.ToList();
                foreach (IDeviceDataSubscription subscription in subscriptions)
                {
                    if (subscription == null)
                    {
                        _Log.Error("WidgetController :: PauseAllSubscription : Failed to pause subscription, subscription is null");
                        continue;
                    }
                    subscription.Unsubscribe();
                }
            }
        }

        /// <summary>
        /// Counterpart of PauseSubscription(string): finds the subscription by name and calls
        /// Subscribe again without touching its handlers.
        /// </summary>
        public void ResumeSubscription(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Error("WidgetController::ResumeSubscription: Failed to pause subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                _Log.Error("WidgetController :: ResumeSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Subscribe();
        }

        public void ResumeSubscription(IDeviceDataSubscription subscription)
        {
            if (subscription == null)
            {
                _Log.Error("WidgetController :: ResumeSubscription : Failed to pause subscription, subscription is null");
                return;
            }
            subscription.Subscribe();
        }

        /// <summary>
        /// Used by OnOnlineStateChangedEvent when the device comes back online while the widget is
        /// active.
        /// </summary>
        public void ResumeAllSubscription()
        {
            if (_SubscriptionCollection == null)
            {
                _Log.Error("WidgetController :: ResumeAllSubscription : Could not resume all subscription, Subscription Collection is null");
                return;
            }
            lock (_SubscriptionLock)
            {
                List<IDeviceDataSubscription> subscriptions = _SubscriptionCollection.ToList();
                foreach (IDeviceDataSubscription subscription in subscriptions)
                {
                    if (subscription == null)
                    {
                        _Log.Error("WidgetController :: ResumeAllSubscription : Failed to resume subscription, subscription is null");
                        continue;
                    }
                    subscription.Subscribe();
                }
            }
        }
        /// <summary>
        /// Resolves the name first; an unknown name is logged and nothing is unsubscribed.
        /// </summary>
        public void RemoveSubscription(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Error("WidgetController::RemoveSubscription: Failed to remove subscription, Invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if(subscription == null)
            {
                _Log.Error("WidgetController::RemoveSubscription:Failed to remove subscription, subscription is null");
                return;
            }
            RemoveSubscription(subscription);
        }

        /// <summary>
        /// Removes the subscription from the collection, if it is there, and unsubscribes it, all
        /// under the lock. It does not detach OnDeviceSubscriptionEvent; UnSubscribe(...) and
        /// Dispose detach the handler before calling this.
        /// </summary>
        public void RemoveSubscription(IDeviceDataSubscription subscription)
        {
            lock (_SubscriptionLock)
            {
                if (subscription == null)
                {
                    _Log.Error("WidgetController :: RemoveSubscription : Failed to remove subscription, Subscription is null");
                    return;
                }
                if (_SubscriptionCollection != null)
                {
                    if (_SubscriptionCollection.Contains(subscription))
                    {
                        _SubscriptionCollection.Remove(subscription);
                    }
                }
                subscription.Unsubscribe();
            }
        }

        /// <summary>
        /// The ToList snapshot is needed because RemoveSubscription removes entries from
        /// _SubscriptionCollection during the loop.
        /// </summary>
        public void RemoveAllSubscription()
        {
            if (_SubscriptionCollection == null)
            {
                _Log.Error("WidgetController::RemoveAllSubscription:Unable to remove all subscription, failed to get subscriptionCollections.");
                return;
            }

            List<IDeviceDataSubscription> subscriptionList = _SubscriptionCollection.ToList();

            foreach (IDeviceDataSubscription subscription in subscriptionList)
            {
                if (subscription == null)
                {
                    _Log.Error("WidgetController :: RemoveAllSubscription : Failed to remove subscription, subscription is null");
                    continue;
                }
                RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// For each subscription, indexes every bindable item under the names of its related items,
        /// so UpdateReadItemValue can forward related results. It then attaches the event handler
        /// and starts the subscription. It does nothing unless IsSubscribable is true.
        /// </summary>
        public virtual void Subscribe()
        {
            if (!this.IsSubscribable || _SubscriptionCollection == null)
            {
                _Log.Error("WidgetController::Subscribe:Unable to subscribe the items, SubscripptionCollection is invalid or not subscribable");
                return;
            }
            foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
            {
                if (subscription != null)
                {
                    foreach (IDataItem bindableItem in _BindableItemCollection)
                    {
                        // Keys are ReadSpecifier names. An item listing related items "B" and "C"
                        // ends up in the lists under both "B" and "C".
                        foreach (ReadSpecifier relatedItem in bindableItem.GetRelatedDataItems())
                        {
                            List<IDataItem> bindableItems = null ;
                            if (_RelatedItemToBindableItemMap!=null)
                            {
                                if (_RelatedItemToBindableItemMap.ContainsKey(relatedItem.Name))
                                {
                                    bindableItems = _RelatedItemToBindableItemMap[relatedItem.Name];
                                }
                                else
                                {
                                    bindableItems = new List<IDataItem>();
                                    _RelatedItemToBindableItemMap[relatedItem.Name] = bindableItems;
                                }
                            }
                            bindableItems.Add(bindableItem);
                        }
                    }   
                    // Each call attaches the handler again; UnSubscribe and Dispose remove it.
                    subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                    subscription.Subscribe();
                }
            }
        }

        /// <summary>
        /// Attaches the handler and starts one named subscription without touching the related-item
        /// map.
        /// </summary>
        public virtual void Subscribe(string name)
        {
            if(String.IsNullOrEmpty(name))
            {
                _Log.Error("WidgetController::Subscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                _Log.Error(string.Format("WidgetController::Subscribe:Failed to subscribe the subscription, Subscription is null for the item" , name));
                return;
            }
            subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
            subscription.Subscribe();   
        }

        public virtual void Subscribe(IDeviceDataSubscription subscription)
        {
            if(subscription == null)
            {
                _Log.Error("WidgetController::Subscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            subscription.DeviceSubscriptionEvent += new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
            subscription.Subscribe();
        }

        /// <summary>
        /// Detaches the handler and unsubscribes every subscription but keeps them all in the
        /// collection, so a later Activate can restart them through Subscribe(). Removing a handler
        /// with a new delegate instance works because delegates compare equal by target and method.
        /// </summary>
        public virtual void UnSubscribe()
        {
            if (_SubscriptionCollection == null)
            {
                return;
            }
            List<IDeviceDataSubscription> subscriptionList = _SubscriptionCollection.ToList();
            foreach (IDeviceDataSubscription subscription in subscriptionList)
            {
                if (subscription != null)
                {
                    subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                    subscription.Unsubscribe();
                }
            }
        }

        /// <summary>
        /// Unlike UnSubscribe(), this also removes the subscription from the collection, so it
        /// cannot be resumed by name afterwards.
        /// </summary>
        public virtual void UnSubscribe(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                _Log.Error("WidgetController::UnSubscribe:Failed to subscribe the subscription, invalid input arguments");
                return;
            }
            IDeviceDataSubscription subscription = GetSubscription(name);
            if (subscription == null)
            {
                _Log.Error(string.Format("WidgetController::UnSubscribe:Failed to subscribe the subscription, Subscription is null for the item", name));
                return;
            }
            if (subscription != null)
            {
                subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// Detaches and removes the subscription only while a Device is set; otherwise the call
        /// does nothing.
        /// </summary>
        public virtual void UnSubscribe(IDeviceDataSubscription subscription)
        {
            if ((subscription != null) && Device != null)
            {
                subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                RemoveSubscription(subscription);
            }
        }

        /// <summary>
        /// Adds an item to the subscription, then recursively adds the related items of the bound
        /// data item of the same name. An item already in the subscription returns at once, which
        /// also ends cycles between related items. Items without a variable definition, or whose
        /// definition is a FixedUnitVariableDefinition, are skipped along with their related items.
        /// Example: bound item "A" relates to "B"; "A" is added, then "B", then "B"'s own related
        /// items.
        /// </summary>
        protected void SubscribeItem(ReadSpecifier item, ref IDeviceDataSubscription subscription)
        {
            if (subscription.ContainsItem(item.Name))
            {
                return;
            }
            if (_Device == null)
            {
                _Log.Error("WidgetController :: SubscribeItem : Failed to get variable definition, Device is null");
                return;
            }
            // FDADeviceConfiguration is used without a null check, so the device must have its
            // configuration loaded.
            VariableDefinition variableDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(item.Name);
            if (variableDefinition == null)
            {
                return;
            }
            if (variableDefinition is FixedUnitVariableDefinition)
            {
                return;
            }
            subscription.AddItem(item);
            IDataItem dataItem = GetItem(item.Name);
            if (dataItem != null)
            {
                foreach (ReadSpecifier relatedItem in dataItem.GetRelatedDataItems())
                {
                    SubscribeItem(relatedItem , ref subscription);
                }
            }
        }

        /// <summary>
        /// Each interval-subscription response updates bound and device-level items first and only
        /// then goes to the mediators' post-read hook, so mediators see the updated values.
        /// </summary>
        protected virtual void OnDeviceSubscriptionEvent(object sender, ReadResultItemsEventArgs eventArgs)
        {
          
            if (eventArgs == null || eventArgs.Response == null)
            {
                return;
            }
            UpdateReadItemsValue(eventArgs.Response);
            OnAfterRead(eventArgs.Response);         
        }

        /// <summary>
        /// Online while active resumes every subscription and registers the lists with the managers
        /// again. Any other case, including coming online while inactive, pauses every subscription
        /// and unregisters with the stored ids. Example: state true with _IsActive false takes the
        /// pause branch.
        /// </summary>
        private void OnOnlineStateChangedEvent(bool state)
        {
            if (state && _IsActive)
            {
                this.ResumeAllSubscription();
                if (_Device != null)
                {
                    this._FeatureSubscriptionId = this._Device?.FeatureManager?.Subscribe(this._Features);
                    this._FormatterSubscriptionId = this._Device?.FormatterManager?.Subscribe(this._Formatters);
                    // _Widget.Mode is read without a null check, so a Widget must be assigned.
                    this._ValidatorSubscriptionId = this._Device?.ValidatorManager?.Subscribe(this._Validators, this._Widget.Mode);
                }
            }
            else
            {
                this.PauseAllSubscription();
                if (_Device != null)
                {
                    this._Device?.FeatureManager?.Unsubscribe(this._FeatureSubscriptionId);
                    this._Device?.FormatterManager?.Unsubscribe(this._FormatterSubscriptionId);
                    this._Device?.ValidatorManager?.Unsubscribe(this._ValidatorSubscriptionId);
                }
            }
        }

        #endregion Subscriptions

        #region Mediator
        /// <summary>
        /// A mediator with an empty name, or with a name already registered, is not added and no
        /// error is logged.
        /// </summary>
        public virtual void RegisterMediator(IWidgetMediator mediator)
        {
            if (mediator == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }
            if (!String.IsNullOrEmpty(mediator.Name) && !_MediatorCollection.Contains(mediator.Name))
            {
                _MediatorCollection.Add(mediator);
            }
        }

        /// <summary>
        /// The supplied logger replaces _Log for the whole controller. A non-empty IncludeIf that
        /// the device feature set does not match returns null without logging. The mediator type
        /// must have a (string name, WidgetController, ILogger) constructor. Its Initialize runs
        /// before it joins the collection. A type that is not an IWidgetMediator leaves
        /// resultMediator null, and the exception from calling Initialize on it is caught and
        /// logged.
        /// </summary>
        public IWidgetMediator RegisterMediator(WidgetMediatorDefinition mediatorDefinition, ILogger logger)
        {
            _Log = logger;
            IWidgetMediator resultMediator = null;
            if (Definition == null)
            {
                _Log.Debug("WidgetController :: RegisterMediator : WidgetConfiguration is null ");
                return null;
            }
            if (mediatorDefinition == null)
            {
                _Log.Debug("WidgetController :: RegisterMediator : Failed to register the mediator, mediator definition is null");
                return null;
            }
            if (_Device == null)
            {
                _Log.Error("WidgetController :: RegisterMediator : Failed to register the mediator, Device is null");
                return null;
            }
            if (!String.IsNullOrEmpty(mediatorDefinition.IncludeIf))
            {
                bool includeCondition = _Device.IsFeatureSetMatch(mediatorDefinition.IncludeIf);
                if(!includeCondition)
                {
                    return null;
                }
            }
            // TypeLoader resolves the configured type name; a name it cannot resolve gives null
            // and is logged with the mediator name.
            Type type = _Device.TypeLoader.LoadType(mediatorDefinition.Type);
            if (type == null)
            {
                _Log.Error(String.Format("WidgetController :: RegisterMediator : Unable to load the type {0} part of mediator element {1}", mediatorDefinition.Type, mediatorDefinition.Name));
                return null;
            }
            try
            {
                if (this != null)
                {
                    resultMediator = Activator.CreateInstance(type, mediatorDefinition.Name, this, _Log) as IWidgetMediator;
                    resultMediator.Initialize();
                    this.RegisterMediator(resultMediator);
                }
            }
            catch (Exception e)
            {
                _Log.Exception(String.Format("WidgetController :: RegisterMediator : Failed to register a mediator Instance for the Mediator {0}", mediatorDefinition.Name), e);
            }
            return resultMediator;
        }

        /// <summary>
        /// Returns false only when the group's IncludeIf does not match the device features.
        /// Otherwise it returns true even if individual mediators fail to load. The argument is
        /// dereferenced without a null check. Each child is cast to WidgetMediatorDefinition by the
        /// foreach.
        /// </summary>
        public bool RegisterMediators(WidgetMediatorsDefinition mediatorsDefinition)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(mediatorsDefinition.IncludeIf))
            {
                bool includeCondition =  _Device.IsFeatureSetMatch(mediatorsDefinition.IncludeIf);
                if (!includeCondition)
                {
                    return result;
                }
            }
            foreach (WidgetMediatorDefinition childNode in mediatorsDefinition.Children)
            {
                this.RegisterMediator(childNode, _Log);
            }
            return result = true;
        }

        /// <summary>
        /// Removal is skipped for null or unregistered mediators; the name check uses
        /// mediator.Name, but the instance itself is passed to Remove.
        /// </summary>
        public void UnRegisterMediator(IWidgetMediator mediator)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: UnRegisterMediator : Failed to register mediator, Mediator Collection is null");
                return;
            }
            if (mediator != null && MediatorCollection.Count > 0 && _MediatorCollection.Contains(mediator.Name))
            {
                _MediatorCollection.Remove(mediator);
            }
        }

        /// <summary>
        /// False when there is no definition, no WidgetMediatorsDefinition child (exact type match)
        /// or a non-matching group IncludeIf; Initialize returns this value.
        /// </summary>
        protected bool InitializeMediators()
        {
            bool result = false;
            if (Definition == null || Definition.Children == null)
            {
                _Log.Debug("WidgetController :: InitializeMediators : WidgetConfiguration is null ");
                return result;
            }
            IConfigurationElement mediatorCollection = Definition.Children.Where(child => child.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();
            if (mediatorCollection == null)
            {
                return result;
            }
            WidgetMediatorsDefinition mediatorcontainer = mediatorCollection as WidgetMediatorsDefinition;
            if (mediatorcontainer != null)
            {
                result = RegisterMediators(mediatorcontainer);
            }
            return result;
        }

        #endregion Mediator

        #region Controls
        /// <summary>
        /// Records the feature names used by the control's IncludeIf and EnableIf expressions, then
        /// files the control under its definition Name. The _Features.Contains test compares the
        /// whole expression string, while AddFeature deduplicates the parsed names itself.
        /// control.Definition must be non-null for the indexing step.
        /// </summary>
        public void AddControl(IControl control)
        {
            if (control == null)
            {
                return;
            }
            if(control.Definition != null)
            {
                if((!String.IsNullOrEmpty(control.Definition.IncludeIf)) && (!_Features.Contains(control.Definition.IncludeIf)))
                {
                    this.AddFeature(control.Definition.IncludeIf);
                }
                if((!String.IsNullOrEmpty(control.Definition.EnableIf)) && (!_Features.Contains(control.Definition.EnableIf)))
                {
                    this.AddFeature(control.Definition.EnableIf);
                }               
            }
            if (_ControlDictionary != null)
            {
                List<IControl> list = null;
                if (_ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    list = _ControlDictionary[control.Definition.Name];
                }
                else
                {
                    list = new List<IControl>();
                    _ControlDictionary[control.Definition.Name] = list;
                }
                list.Add(control);
            }
        }
       
        /// <summary>
        /// Removes the bindable item with the control's name and the whole list of controls under
        /// that name, not only this one control.
        /// </summary>
        public void RemoveControl(IControl control)
        {
            if (control != null)
            {
                if (_BindableItemCollection != null && _BindableItemCollection.Contains(control.Definition.Name))
                {
                    _BindableItemCollection.Remove(control.Definition.Name);
                }
                if (_ControlDictionary != null && _ControlDictionary.ContainsKey(control.Definition.Name))
                {
                    _ControlDictionary.Remove(control.Definition.Name);
                }
            }
        }

        /// <summary>
        /// With several controls under one name, the first one added is returned.
        /// </summary>
        public virtual IControl GetControl(string name)
        {
            if (!String.IsNullOrEmpty(name) && _ControlDictionary != null && _ControlDictionary.ContainsKey(name) && _ControlDictionary[name].Count > 0)
            {
                return _ControlDictionary[name][0];
            }
            return null;
        }

        /// <summary>
        /// Re-evaluates EnableIf and IncludeIf against the device's current feature set. Controls
        /// without an expression keep their current state, and an expression that does not match
        /// disables or hides the control. Child widgets' controllers are then refreshed
        /// recursively, so one call updates the whole widget tree.
        /// </summary>
        public void RefreshControls()
        {
            if (_ControlDictionary == null)
            {
                _Log.Error("WidgetController :: RefreshControl :: _ControlDictionary is null, failed to refresh controls");
                return;
            }

            (from controls in _ControlDictionary.Values select controls).ToList().ForEach(controls =>
            {
                if (controls != null && controls.Count > 0)
                {
                    foreach (IControl control in controls)
                    {
                        if (control == null || control.Definition == null)
                        {
                            _Log.Error("WidgetController :: RefreshControl:: Failed to get control definition. control object or ControlDefintion is Null");
                            continue;
                        }
                        if (!String.IsNullOrEmpty(control.Definition.EnableIf))
                        {
                            control.Enabled = CanEnable(control.Definition.EnableIf);
                        }
                        if (!String.IsNullOrEmpty(control.Definition.IncludeIf))
                        {
                            control.Visible = CanInclude(control.Definition.IncludeIf);
                        }
                    }
                }
            });
            if(_Widget!=null && _Widget.Widgets!=null)
            {
                foreach(IWidget child in _Widget.Widgets.ToList())
                {
                    if(child!=null && child.Controller!=null)
                    {
                        child.Controller.RefreshControls();
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies formatting to each item's current UserValue, for example after the formatter
        /// set changes, then recurses into child widgets. Items without a UserValue are skipped.
        /// </summary>
        public void RefreshFormattedValue()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController::RefreshFormattedValue::_BindableItemCollection is null, failed to refresh formatted values");
                return;
            }
            _BindableItemCollection.ToList().ForEach(
                dataItem =>
                {
                    if (dataItem != null && dataItem.UserValue != null)
                    {
                        dataItem.SetFormatedValue(dataItem.UserValue);
                    }
                });
            if (_Widget != null && _Widget.Widgets != null)
            {
                foreach (IWidget child in _Widget.Widgets.ToList())
                {
                    if (child != null && child.Controller != null)
                    {
                        child.Controller.RefreshFormattedValue();
                    }
                }
            }
        }

        /// <summary>
        /// Controls stay disabled while the device reports IsObserver; _Device is read without a
        /// null check. Disable, Show and Hide have no such condition.
        /// </summary>
        public void EnableControl(string controlName)
        {
            if(String.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if(control != null && _Device.IsObserver == false)
            {
                control.Enabled = true;
            }
        }

        public void DisableControl(string controlName)
        {
            if (String.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Enabled = false;
            }
        }

        public void ShowControl(string controlName)
        {
            if (String.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Visible = true;
            }
        }

        public void HideControl(string controlName)
        {
            if (String.IsNullOrEmpty(controlName))
            {
                return;
            }
            IControl control = GetControl(controlName);
            if (control != null)
            {
                control.Visible = false;
            }
        }

        /// <summary>
        /// Null or empty names are skipped and unknown names are ignored by EnableControl, so a
        /// partial list still enables the controls it can find.
        /// </summary>
        public void EnableControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (!String.IsNullOrEmpty(control))
                {
                    this.EnableControl(control);
                }                
            }
        }

        public void DisableControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (!String.IsNullOrEmpty(control))
                {
                    this.DisableControl(control);
                }
            }
        }

        public void ShowControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (!String.IsNullOrEmpty(control))
                {
                    this.ShowControl(control); 
                }                
            }
        }

        public void HideControls(string[] controls)
        {
            if (controls == null)
            {
                return;
            }
            foreach (string control in controls)
            {
                if (!String.IsNullOrEmpty(control))
                {
                    this.HideControl(control); 
                }                
            }
        }

        #endregion Controls

        #region Widget Actions

        /// <summary>
        /// Gives every mediator its pre-edit hook, iterating a snapshot so that a mediator may
        /// register or unregister others during the call.
        /// </summary>
        protected void OnDataItemEdit(DataItemEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController::BeforeUserSelect:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection?.ToList())
            {
                mediator?.OnPreEditAction(this, eventArgs);
            }
        }

        /// <summary>
        /// Called by RefreshWidgetItems and ReadAsync before the device is asked to read; each
        /// mediator gets its own ReadItemsEventArgs around the same list.
        /// </summary>
        public virtual void OnBeforeRead(DpiList<ReadSpecifier> itemsToRead)
        {
            if (itemsToRead == null)
            {
                _Log.Error("WidgetController::OnBeforeRead:Failed to execute the event, invalid input arguments");
                return;
            }

            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController::OnBeforeRead:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection?.ToList())
            {
                mediator?.OnPreReadAction(this, new ReadItemsEventArgs(itemsToRead));
            }
        }

        /// <summary>
        /// Runs after read results have been applied to the bound items, both for interval
        /// subscription events and for the one-shot read.
        /// </summary>
        public virtual void OnAfterRead(DpiList<ReadResult> readResults)
        {
            if (readResults == null)
            {
                _Log.Error("WidgetController::OnAfterRead:Failed to execute the event, input response is null");
                return;
            }

            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController::OnAfterRead:Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection?.ToList())
            {
                mediator?.OnPostReadAction(this, new ReadResultItemsEventArgs(readResults));
            }
        }

        /// <summary>
        /// Called by WriteHotItemsAsync and WriteAsync just before the device write is issued.
        /// </summary>
        public virtual void OnBeforeWrite(DpiList<WriteSpecifier> itemsToWrite)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnBeforeWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection?.ToList())
            {
                mediator?.OnPreWriteAction(this, new WriteItemsEventArgs(itemsToWrite));
            }
        }

        /// <summary>
        /// Called from the write completion delegates; in WriteHotItemsAsync it runs before hot
        /// flags are cleared, and in WriteAsync after device-level items are updated.
        /// </summary>
        public virtual void OnAfterWrite(DpiList<WriteResult> writeResults)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnAfterWrite : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection?.ToList())
            {
                mediator?.OnPostWriteAction(this, new WriteResultItemsEventArgs(writeResults));
            }
        }
        #endregion

        #region Data Item

        /// <summary>
        /// Adds the item only if its name is not yet present. The formatter name is the
        /// definition's Formatter, else its DataType, else an empty string. Example: Formatter
        /// empty and DataType "Float" adds "Float" to _Formatters once. Validator types come from
        /// ValidatorDefinition children. Formatter and validator names are collected even when the
        /// item was already present.
        /// </summary>
        protected void AddDataItem(IDataItem bindableDataItem)
        {
            if (bindableDataItem == null || _BindableItemCollection == null)
            {
                _Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or _BindableItemCollection is null");
                return;
            }
            if (!_BindableItemCollection.Contains(bindableDataItem.Name))
            {
                _BindableItemCollection.Add(bindableDataItem);
            }
            if(bindableDataItem==null || bindableDataItem.Definition == null)
            {
                _Log.Error("WidgetController::AddDataItem:Failed to add dataItem, argument bindableDataItem or bindableDataItem.Definition is null");
                return;
            }
            string formatterType = string.Empty;

            if (!String.IsNullOrEmpty(bindableDataItem.Definition.Formatter))
            {
                formatterType = bindableDataItem.Definition.Formatter;
            }
            else if (!String.IsNullOrEmpty(bindableDataItem.Definition.DataType))
            {
                formatterType = bindableDataItem.Definition.DataType;
            }

            foreach (IConfigurationElement childNode in bindableDataItem?.Definition?.Children)
            {
                
                if (childNode != null && childNode is ValidatorDefinition)
                {
                    ValidatorDefinition validator = childNode as ValidatorDefinition;
                    if (validator != null && (!_Validators.Contains(validator.Type))) 
                    {
                        _Validators.Add(validator.Type);
                    }
                }
            }
                       
            if (!_Formatters.Contains(formatterType))
            {
                _Formatters.Add(formatterType);                
            }
        }

        /// <summary>
        /// Builds the read list from every bound item whose GetItemToRead is non-null. The result
        /// is never null, but it may be empty.
        /// </summary>
        public DpiList<ReadSpecifier> GetDeviceItemToReadCollection()
        {
            DpiList<ReadSpecifier> deviceItemToReadCollection = new DpiList<ReadSpecifier>();

            foreach (IDataItem bindableDataItem in _BindableItemCollection)
            {
                if (bindableDataItem != null)
                {
                    ReadSpecifier deviceItem = bindableDataItem.GetItemToRead();
                    if (deviceItem != null)
                    {
                        deviceItemToReadCollection.Add(deviceItem);
                    }
                }

            }
            return deviceItemToReadCollection;
        }

        /// <summary>
        /// True as soon as any subscription in the collection contains the name; an empty name
        /// gives false with a warning.
        /// </summary>
        private bool IsIncludedInSubscription(string itemName)
        {
            bool includeStatus = false;
            if (String.IsNullOrEmpty(itemName))
            {
                _Log.Warning("WidgetController :: IsIncludedInSubscription : Failed to check condition, itemName (argument) is null");
                return includeStatus;
            }
            foreach (IDeviceDataSubscription subscription in _SubscriptionCollection)
            {
                if (subscription != null)
                {
                    includeStatus = subscription.ContainsItem(itemName);
                    if (includeStatus)
                    {
                        break;
                    }
                }
            }
            return includeStatus;
        }

        /// <summary>
        /// Applies each non-null result in order through UpdateReadItemValue; a null list is
        /// ignored.
        /// </summary>
        public virtual void UpdateReadItemsValue(DpiList<ReadResult> valueResultCollection)
        {
            if (valueResultCollection == null)
            {
                return;
            }
            foreach(ReadResult readResult in valueResultCollection)
            {
                if(readResult!=null)
                {
                    UpdateReadItemValue(readResult);
                }                
            }
        }

        /// <summary>
        /// If the bound item with this name is hot, the result is not applied to it or to the items
        /// listed under its name, so a pending user edit is not overwritten. The device-level data
        /// item is updated in every case. Example: "P1" is hot and a read of "P1" arrives; the
        /// widget keeps the user's value while the device copy takes the read value.
        /// </summary>
        private void UpdateReadItemValue(ReadResult valueResult)
        {
            if (valueResult == null)
            {
                return;
            }
            if (!this.IsItemHot(valueResult.Name))
            {
                IDataItem dataItem = GetItem(valueResult.Name);
                if (_RelatedItemToBindableItemMap!=null && _RelatedItemToBindableItemMap.ContainsKey(valueResult.Name))
                {
                    foreach (IDataItem item in _RelatedItemToBindableItemMap[valueResult.Name])
                    {
                        item.UpdateRelatedItem(valueResult);
                    }
                }
                if (dataItem != null)
                {
                    dataItem.SetDeviceValue(valueResult);
                }
            }
            if(_Device!=null && !string.IsNullOrEmpty(valueResult.Name))
            {
                // _Widget.Mode selects which device-level item is created or reused; _Widget is
                // read without a null check.
                IDataItem fdaDataItem = _Device.GetOrCreateDataItem(valueResult.Name, _Widget.Mode);
                if(fdaDataItem!=null)
                {
                    fdaDataItem.SetValue(valueResult.GetValue());
                }
            }
        }
        
        public void UpdateItemsWriteResult(DpiList<WriteResult> writeResults)
        {
            if (writeResults == null)
            {
                return;
            }
            foreach(WriteResult writeResult in writeResults)
            {
                if (writeResult != null)
                {
                    UpdateItemWriteResult(writeResult);
                }
            }
        }
        /// <summary>
        /// Only bound items are handled. A good status clears the hot flag and stores the written
        /// UserValue as the device value, so the item shows what was committed. A bad status marks
        /// the item invalid, except for variables whose Source is "Local", which are marked valid.
        /// </summary>
        public void UpdateItemWriteResult(WriteResult itemResult)
        {
            if (itemResult == null)
            {
                _Log.Error("WidgetController :: UpdateItemWriteResultInternal : Failed to update item write result, ItemResult is null");
                return;
            }
            IDataItem dataItem = GetItem(itemResult.Name);
            if (dataItem == null)
            {                
                return;
            }
            if (!itemResult.IsStatusBad())
            {
                // ClearHotItem only clears items that are not marked invalid, so an item left
                // invalid from an earlier failure stays hot.
                this.ClearHotItem(itemResult.Name);
                if (dataItem != null)
                {
                    // Converts UserValue to a DataValue of the type named in the definition's
                    // DataType before handing it over as a device value.
                    DataValue dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(dataItem.Definition.DataType), dataItem.UserValue);
                    dataItem.SetDeviceValue(new ReadResult() { Name = itemResult.Name, Value = dataValue });
                }
                return;
            }
            VariableDefinition variableDefinition = _Device?.FDADeviceConfiguration?.GetVariableDefinition(itemResult.Name);
            if(variableDefinition !=null && variableDefinition.Source=="Local")
            {
                dataItem.IsInvalidData = false;
                return;
            }           
            dataItem.IsInvalidData = true;
        }

        /// <summary>
        /// Clears controls and bound items but, unlike Dispose, leaves item event handlers, the
        /// related-item map and the gathered name lists as they are.
        /// </summary>
        public void ClearControlDictionary()
        {
            if(_ControlDictionary!=null)
            {
                _ControlDictionary.Clear();
            }
            if(_BindableItemCollection != null)
            {
                _BindableItemCollection.Clear();
            }
        }
        #endregion Data Item

        #region Hot Items
        /// <summary>
        /// Collects writable values for hot, valid items that are device items or whose definition
        /// Source is "Application". Hot items marked invalid are left out, so they are never
        /// written from here. GetWritableValue is called for every item, hot or not. Definition is
        /// read for every non-null item.
        /// </summary>
        public DpiList<WriteSpecifier> GetHotItems()
        {
            DpiList<WriteSpecifier> writeSpecifierCollection = new DpiList<WriteSpecifier>();
            foreach (IDataItem item in _BindableItemCollection)
            {
                if (item != null)
                {
                    WriteSpecifier itemToWrite = item.GetWritableValue();
                    if (item.IsHot && item.IsDeviceItem && !item.IsInvalidData && itemToWrite != null)
                    {
                        writeSpecifierCollection.Add(itemToWrite);
                    }
                    if (item.IsHot && (item.Definition.Source == "Application") && !item.IsInvalidData && itemToWrite != null)
                    {
                        writeSpecifierCollection.Add(itemToWrite);
                    }
                }
            }
            return writeSpecifierCollection;
        }

        /// <summary>
        /// Lets a caller see that hot edits exist which GetHotItems would drop because they are
        /// marked invalid.
        /// </summary>
        public bool IsInValidHotItemsExist()
        {
            bool status =false;
            foreach (IDataItem item in _BindableItemCollection)
            {
                if(item != null && item.IsHot && item.IsInvalidData)
                {
                    status=true;
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// With "Application", returns hot items that are not device items; any other string
        /// returns hot device items. Unlike GetHotItems, validity and Definition.Source are not
        /// checked. Example: "Device" returns hot device items, invalid ones included.
        /// </summary>
        public DpiList<WriteSpecifier> GetHotItemsBySource(string source)
        {
            DpiList<WriteSpecifier> writeSpecifierCollection = new DpiList<WriteSpecifier>();
            foreach (IDataItem item in _BindableItemCollection)
            {
                if (item != null)
                {
                    WriteSpecifier itemToWrite = item.GetWritableValue();
                    if (source=="Application")
                    {
                        if((!item.IsDeviceItem) && item.IsHot  && itemToWrite != null)
                        {
                            writeSpecifierCollection.Add(itemToWrite);
                        }                       
                    }
                    else if (item.IsHot  && item.IsDeviceItem && itemToWrite != null)
                    {
                        writeSpecifierCollection.Add(itemToWrite);
                    }                    
                }
            }
            return writeSpecifierCollection;
        }

        /// <summary>
        /// Returns the item's writable form, or null for an empty or unknown name.
        /// </summary>
        public uDPI.DataTypes.WriteSpecifier GetItemValue(string itemName)
        {
            if (!String.IsNullOrEmpty(itemName))
            {
                IDataItem dataItem = GetItem(itemName);
                if (dataItem != null)
                {
                    return dataItem.GetWritableValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Unknown or empty names count as not hot, so UpdateReadItemValue applies results for them
        /// normally.
        /// </summary>
        public bool IsItemHot(string itemName)
        {
            if (!String.IsNullOrEmpty(itemName))
            {
                IDataItem dataItem = GetItem(itemName);
                if (dataItem != null)
                {
                    return dataItem.IsHot;
                }
            }
            return false;
        }

        /// <summary>
        /// Central name lookup used by most item methods; an empty name, an unknown name or a
        /// disposed collection gives null.
        /// </summary>
        public IDataItem GetItem(string itemName)
        {
            if (!string.IsNullOrEmpty(itemName))
            {
                if (_BindableItemCollection != null)
                {
                    if (!_BindableItemCollection.Contains(itemName))
                    {
                        return null;
                    }
                    return _BindableItemCollection[itemName];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Every item in the given collection contributes GetWritableValue, including null results;
        /// a null argument returns null rather than an empty list.
        /// </summary>
        public DpiList<WriteSpecifier> GetWritableItems(DataItemCollection bindableItemCollection)
        {
            if (bindableItemCollection == null)
            {
                _Log.Error("WidgetController :: GetWritableitems : Failed to get writable items, argument is null");
                return null;
            }
            DpiList<WriteSpecifier> itemsToWrite = new DpiList<WriteSpecifier>();
            foreach (IDataItem item in bindableItemCollection)
            {
                itemsToWrite.Add(item.GetWritableValue());
            }
            return itemsToWrite;
        }
        /// <summary>
        /// Like GetWritableItems, but with GetItemToRead, and null entries are kept in the list.
        /// </summary>
        public DpiList<ReadSpecifier> GetItemsToReadFromBindableCollection(DataItemCollection itemsToRefresh)
        {
            if (itemsToRefresh == null)
            {
                _Log.Error("WidgetController :: GetItemsToReadFromBindableCollection : Failed to read item, argument is null");
                return null;
            }
            DpiList<ReadSpecifier> itemToRead = new DpiList<ReadSpecifier>();
            foreach(IDataItem bindableItem in itemsToRefresh)
            {
                itemToRead.Add(bindableItem.GetItemToRead());
            }
            return itemToRead;
        }

        /// <summary>
        /// _BindableItemCollection is used without a null check, so this is only usable before
        /// Dispose.
        /// </summary>
        public bool IsItemExists(string itemName)
        {
            bool result = false;
            if(!String.IsNullOrEmpty(itemName))
            {
                result = _BindableItemCollection.Contains(itemName);
            }
            return result;
        }

        /// <summary>
        /// False for empty, unknown or null items, so callers cannot tell a hidden item from a
        /// missing one.
        /// </summary>
        public bool IsItemVisible(string itemName)
        {
            if (String.IsNullOrEmpty(itemName))
            {
                _Log.Error("WidgetController :: IsItemVisible : Failed to check condition, argument is null");
                return false;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem item = _BindableItemCollection[itemName];
                    if (item != null)
                    {
                        return item.Visible;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as IsItemVisible, returning the item's Enabled flag.
        /// </summary>
        public bool IsItemEnabled(string itemName)
        {
            if (String.IsNullOrEmpty(itemName))
            {
                _Log.Error("WidgetController :: IsItemEnabled : Failed to check condition, argument is null");
                return false;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem item = _BindableItemCollection[itemName];
                    if (item != null)
                    {
                        return item.Enabled;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An empty name is only warned about; GetItem then returns null, so nothing is changed.
        /// </summary>
        public void SetHotItem(string itemName)
        {
            if (String.IsNullOrEmpty(itemName))
            {
                _Log.Warning("WidgetController :: SetHotItem : Failed to set hot item, argument is null");
            }
            IDataItem dataItem = GetItem(itemName);
            if (dataItem != null)
            {
                dataItem.IsHot = true;
            }
        }
        /// <summary>
        /// Marks each named result as hot; names that are not bound are skipped by SetHotItem.
        /// </summary>
        public void SetHotItems(DpiList<ReadResult> itemCollection)
        {
            if (itemCollection == null)
            {
                _Log.Error("WidgetController :: SetHotItems : Set Hot Items failed. itemCollection is Null");
                return;
            }
            foreach (ReadResult item in itemCollection)
            {
                if (item!=null)
                {
                    SetHotItem(item.Name);
                }
            }
        }

        /// <summary>
        /// Items marked invalid keep their hot flag, so a rejected edit stays pending until
        /// ClearInvalidHotItems or CancelChanges clears it.
        /// </summary>
        public void ClearHotItem(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                
                return;

            }
            IDataItem bindableDataItem = this.GetItem(itemName);            
            if(bindableDataItem != null && bindableDataItem.IsInvalidData==false)
            {
                bindableDataItem.IsHot = false;
            }
        }

        /// <summary>
        /// Applies ClearHotItem to each result name, with the same rule that invalid items stay
        /// hot.
        /// </summary>
        public void ClearHotItems(DpiList<ReadResult> itemCollection)
        {
            if(itemCollection == null)
            {
                _Log.Error("WidgetController :: ClearHotItems : Item collection is Null");
                return;
            }
            foreach (ReadResult item in itemCollection)
            {
                if (item != null)
                {
                    this.ClearHotItem(item.Name);
                }
            }
        }

        /// <summary>
        /// Clears the hot flag on every valid item; invalid hot items are left for
        /// ClearInvalidHotItems.
        /// </summary>
        public void ClearAllHotItems()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController :: ClearAllHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem item in _BindableItemCollection)
            {
                if (item!=null && item.IsInvalidData==false && item.IsHot==true)
                {
                    item.IsHot = false;
                }
            }
        }

        /// <summary>
        /// Discards rejected edits by clearing their hot flag and validation error; IsInvalidData
        /// itself stays true.
        /// </summary>
        public void ClearInvalidHotItems()
        {
            if (_BindableItemCollection == null)
            {
                _Log.Error("WidgetController :: ClearInvalidHotItems : Bindable Item collection is Null");
                return;
            }
            foreach (IDataItem item in _BindableItemCollection)
            {
                if (item!= null && item.IsInvalidData==true)
                {
                    item.IsHot = false;
                    item.ValidationError = null;                   
                }
            }
        }
        /// <summary>
        /// Same test as IsDirty, with null items skipped.
        /// </summary>
        public bool IsHot
        {
            get
            {
                if (_BindableItemCollection == null)
                {
                    return false;
                }
                foreach (IDataItem item in _BindableItemCollection)
                {
                    if (item!=null && item.IsHot)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clears the hot flag for every result name whatever its status, still subject to the
        /// invalid-item rule in ClearHotItem.
        /// </summary>
        public void ClearHotItems(DpiList<WriteResult> itemResultCollection)
        {
            if (itemResultCollection != null)
            {
                foreach (WriteResult itemResult in itemResultCollection)
                {
                    this.ClearHotItem(itemResult.Name);
                }
            }
        }
        #endregion Hot Items
        
        #region Write Operations

        /// <summary>
        /// Builds one ParameterChangeNotification per good result for a bound item, using OldValue
        /// and Value as strings, with null shown as an empty string. The list is sent to the device
        /// even when it is empty. Unbound names are logged and skipped.
        /// </summary>
        public void OnWriteCompleted(DpiList<WriteResult> writeResponse)
        {
            if(writeResponse == null)
            {
                _Log.Error("WidgetController :: OnWriteComplete : Failed to get write response. writeResponse is null.");
                return;
            }
            DpiList<AuditTrailNotification> auditTrailEvents = new DpiList<AuditTrailNotification>();

            foreach (WriteResult writeResult in writeResponse)
            {                
                if (writeResult!=null && writeResult.IsStatusBad() == false)
                {                    
                    IDataItem item = GetItem(writeResult.Name);

                    if(item == null)
                    {
                        _Log.Error(string.Format("WidgetController::OnWriteComplete:DataItem is not found for {0}", writeResult.Name));
                        continue;
                    }

                    string valueBeforeChange = item.OldValue == null? string.Empty : item.OldValue.ToString();
                    string valueAfterChange = item.Value == null ? string.Empty : item.Value.ToString();

                    auditTrailEvents.Add(new ParameterChangeNotification()
                    {
                        BeforeChange = new ParameterDescription(item.Name, valueBeforeChange, string.Empty),
                        AfterChange = new ParameterDescription(item.Name, valueAfterChange, string.Empty),
                    });

                }
            }
            if(this._Device == null)
            {
                _Log.Error("WidgetController:: OnWriteComplete: Device Instance is null, failed to log Audit trail events");
                return;
            }
            _Device.NotifyAuditTrailEvents(auditTrailEvents, "On Parameter Successful commission to Device", true);
        }

        /// <summary>
        /// No hot items means the callback is invoked at once with null on the caller's thread and
        /// null is returned. Otherwise mediators see the write first. On completion the steps run
        /// in order: mediator post-write, hot flags and validity, device-level copies, the caller
        /// callback posted to the Dispatcher, then audit notifications. A null response skips all
        /// of them, the callback included.
        /// </summary>
        public IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null)
        {
            DpiList<WriteSpecifier> valueCollection = GetHotItems();
            if (valueCollection.Count == 0)
            {
                _Log.Debug("WidgetController :: WriteHotItemsAsync : Value collection is empty.");
                if (callback != null)
                {
                    callback(null);
                }
                return null;
            }
            this.OnBeforeWrite(valueCollection);
            OperationContext context = new OperationContext() { Priority = priority, OperationMode = _Widget.Mode };
            return _Device.Write(context, valueCollection, delegate(DpiList<WriteResult> writeResponse)
            {
                if (writeResponse != null)
                {
                    this.OnAfterWrite(writeResponse);
                    this.UpdateItemsWriteResult(writeResponse);
                    UpdateVariableCollection(valueCollection, writeResponse);
                    if (callback!=null)
                    {
                        // BeginInvoke queues the callback, so it may run after OnWriteCompleted
                        // has already sent the audit notifications.
                        _Dispatcher.BeginInvoke(callback, writeResponse);
                    }
                    this.OnWriteCompleted(writeResponse);
                }
            }, null, null);
        }
        /// <summary>
        /// The caller's context is changed: its OperationMode is replaced with the widget's mode.
        /// Unlike WriteHotItemsAsync, completion does not apply write results to bound items, so
        /// hot flags and validity stay as they were. Device-level copies are updated before the
        /// mediators run.
        /// </summary>
        public IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback deviceWritecallback)
        {
            IAsyncResult result = null;

            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                return result;
            }
            this.OnBeforeWrite(itemsToWrite);
            // Count is read again after OnBeforeWrite; if it is zero at this point, no write is
            // issued and null is returned.
            if (itemsToWrite.Count > 0)
            {
                if (this._Device == null)
                {
                    return result;
                }
                context.OperationMode = _Widget.Mode;
                result = this._Device.Write(context, itemsToWrite, delegate(DpiList<WriteResult> writeResponse)
                {
                    this.UpdateVariableCollection(itemsToWrite, writeResponse); 
                    this.OnAfterWrite(writeResponse);
                    _Dispatcher.BeginInvoke(deviceWritecallback, writeResponse);
                    this.OnWriteCompleted(writeResponse);
                }, null, null);
            }
            return result;
        }

        /// <summary>
        /// For each good result with a variable definition, copies the value that was sent into the
        /// device-level data item. The value comes from the first write specifier whose Name equals
        /// the result name (ordinal, case-sensitive). Example: result "P1" is good and the sent
        /// "P1" carried 5, so the device item "P1" is set to 5.
        /// </summary>
        public void UpdateVariableCollection(DpiList<WriteSpecifier> itemsToWrite, DpiList<WriteResult> resultCollection)
        {
            if (resultCollection == null)
            {
                _Log.Warning("WidgetController :: UpdateVariableCollection : Failed to update variable collection, argument(resultCollection) is null");
                return;
            }

            foreach (WriteResult itemResult in resultCollection)
            {
                if (this._Device == null || itemResult == null || itemResult.IsStatusBad())
                {
                    continue;
                }
                if (this._Device.FDADeviceConfiguration.GetVariableDefinition(itemResult.Name) == null)
                {
                    _Log.Error(String.Format("WidgetController :: UpdateVariableCollection : Unable to update variable, variable definition is null for Parameter {0} ", itemResult.Name));
                    continue;
                }
                IDataItem FDADataItem = _Device.GetOrCreateDataItem(itemResult.Name, this._Widget.Mode);
                if (FDADataItem == null)
                {
                    _Log.Error(String.Format("WidgetController :: UpdateVariableCollection : Failed to update variable, unable to get variable for Parameter {0} ", itemResult.Name));
                    continue;
                }

                WriteSpecifier writeSpecifier = itemsToWrite.Find(specifier => specifier.Name.Equals(itemResult.Name));
                if (writeSpecifier != null && writeSpecifier.GetValue() != null)
                {
                    object value = writeSpecifier.GetValue();
                    FDADataItem.SetValue(value);
                }
            }
        }
        #endregion Write Operations

        #region Read Operations
        /// <summary>
        /// The empty check returns before mediators or a subscription are involved; the list from
        /// GetDeviceItemToReadCollection is never null. It indexes related items, then reads the
        /// items once through a plain DeviceDataSubscription at Normal priority, not an interval
        /// one.
        /// </summary>
        public void RefreshWidgetItems()
        {
            DpiList<ReadSpecifier> itemsToRead = GetDeviceItemToReadCollection();
            if (itemsToRead != null && itemsToRead.Count == 0)
            {
                return;
            }
            
            this.OnBeforeRead(itemsToRead);
            foreach (IDataItem item in _BindableItemCollection)
            {
                foreach (ReadSpecifier relatedItem in item.GetRelatedDataItems())
                {
                    List<IDataItem> bindableItems = null;
                    if (_RelatedItemToBindableItemMap != null)
                    {
                        if (_RelatedItemToBindableItemMap.ContainsKey(relatedItem.Name))
                        {
                            bindableItems = _RelatedItemToBindableItemMap[relatedItem.Name];
                        }
                        else
                        {
                            bindableItems = new List<IDataItem>();
                            _RelatedItemToBindableItemMap[relatedItem.Name] = bindableItems;
                        }
                    }
                    bindableItems.Add(item);
                }
            }
            // Each call creates a new subscription and replaces the reference; Deactivate handles
            // only the latest one.
            _ReadSubscription = new uDPI.Subscription.DeviceDataSubscription(Guid.NewGuid().ToString(), _Device);
            _ReadSubscription.OperationMode = _Widget.Mode;
            _ReadSubscription.Priority = Priorities.Normal;
            _ReadSubscription.DeviceSubscriptionEvent += OnReadSubscriptionEvent;
            _ReadSubscription.AddItems(itemsToRead);
            _ReadSubscription.Subscribe();
        }

        /// <summary>
        /// The handler detaches itself on the first response, which makes the read one-shot.
        /// Results are applied and passed to mediators. The widget is then re-enabled only if the
        /// controller is still active, which pairs with the disable done in
        /// GetOrCreateBindableDataItem.
        /// </summary>
        private void OnReadSubscriptionEvent(object sender, ReadResultItemsEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.Response == null || sender == null)
            {
                return;
            }
            IDeviceDataSubscription subscription = sender as IDeviceDataSubscription;
            if (subscription != null)
            {
                subscription.DeviceSubscriptionEvent -= OnReadSubscriptionEvent;
            }
            UpdateReadItemsValue(eventArgs.Response);
            this.OnAfterRead(eventArgs.Response);
            if (this._IsActive)
            {
                this.Widget.SetEnableState(true);
            }
        }

        /// <summary>
        /// OnBeforeRead runs before the device and widget checks, so mediators can be called even
        /// when no read is issued. The completion updates only the device-level data items, not the
        /// bound items, then posts the caller's callback. The caller's context gets the widget's
        /// OperationMode.
        /// </summary>
        public IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                return null;
            }
            this.OnBeforeRead(itemsToRead);
            if (_Device == null || _Widget == null)
            {
                return null;
            }
            context.OperationMode = _Widget.Mode;
            return _Device.Read(context, itemsToRead, delegate(DpiList<ReadResult> readResponse)
            {
                this.UpdateVariableCollection(readResponse);
                _Dispatcher.BeginInvoke(deviceReadcallback, readResponse);
            }
            , null, null);
        }

        /// <summary>
        /// Results with a null value or empty name are skipped, so a failed read leaves the
        /// device-level item unchanged.
        /// </summary>
        public void UpdateVariableCollection(DpiList<ReadResult> resultCollection)
        {
            if (resultCollection != null)
            {

                foreach (ReadResult itemResult in resultCollection)
                {
                    if (itemResult != null && itemResult.GetValue() != null && _Device != null && _Widget != null && !string.IsNullOrEmpty(itemResult.Name))
                    {
                        IDataItem fdaItem = _Device.GetOrCreateDataItem(itemResult.Name, _Widget.Mode);
                        if (fdaItem != null)
                        {
                            fdaItem.SetValue(itemResult.GetValue());
                        }
                    }
                }
            }
        }
        #endregion Read Operations

        #region Expressions

        /// <summary>
        /// ExpressionParser splits the expression into feature names; each distinct non-empty name
        /// is added once. If the parser gives no list, nothing is recorded.
        /// </summary>
        public void AddFeature(string feature)
        {
            ExpressionParser parser = new ExpressionParser(feature);
            if (parser.FeatureList == null)
            {
                return;
            }
            foreach (string featureName in parser.FeatureList)
            {
                if (!String.IsNullOrEmpty(featureName) && !_Features.Contains(featureName))
                {
                    _Features.Add(featureName);
                }
            }
        }

        /// <summary>
        /// An empty expression counts as a match; otherwise the device decides with
        /// IsFeatureSetMatch.
        /// </summary>
        protected bool IsExpressionMatch(string expression)
        {
            if (String.IsNullOrEmpty(expression))
            {
                return true;
            }
            if(_Device.IsFeatureSetMatch(expression))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty expression gives false here, before IsExpressionMatch is reached, so its
        /// empty-means-true branch does not apply to enable checks.
        /// </summary>
        protected bool CanEnable(string expression)
        {
            return !String.IsNullOrEmpty(expression) && IsExpressionMatch(expression);
        }

        /// <summary>
        /// A null definition counts as not enabled.
        /// </summary>
        protected bool CanEnable(ControlDefinition controlState)
        {
            if (controlState == null)
            {
                return false;
            }
            return CanEnable(controlState.EnableIf);
        }

        /// <summary>
        /// Same rule as CanEnable(string): empty means not included.
        /// </summary>
        protected bool CanInclude(string expression)
        {
            return !String.IsNullOrEmpty(expression) && IsExpressionMatch(expression);
        }

        protected bool CanInclude(ControlDefinition controlDefintion)
        {
            if (controlDefintion == null)
            {
                return false;
            }
            return CanInclude(controlDefintion.IncludeIf);
        }
        #endregion Expressions

        /// <summary>
        /// Returns an existing item unchanged. Otherwise the device creates the item for the
        /// widget's mode, its user and device change events are hooked, and AddDataItem records its
        /// formatter and validator names. A "Local" variable gets its DefaultValue. The widget is
        /// then disabled until the one-shot read in OnReadSubscriptionEvent re-enables it; this
        /// also happens when the variable definition is missing.
        /// </summary>
        public IDataItem GetOrCreateBindableDataItem(string dataItemName) 
        {
            IDataItem bindableDataItem = null;
            if (String.IsNullOrEmpty(dataItemName) || _BindableItemCollection == null)
            {
                return null;
            }
            if (_BindableItemCollection.Contains(dataItemName))
            {
                bindableDataItem = _BindableItemCollection[dataItemName];
                return bindableDataItem;
            }
            if(_Device == null)
            {
                _Log.Error(String.Format("WidgetController :: GetorCreateBindableDataItem : Failed to create bindable DataItem {0}, Device is null", dataItemName));
                return null;
            }
            // Creation depends on _Widget.Mode, so Widget must be assigned before items are bound.
            bindableDataItem = _Device.CreateBindableDataItem(dataItemName , _Widget.Mode);
            if (bindableDataItem == null)
            {
                _Log.Error(String.Format("WidgetController :: GetorCreateBindableDataItem : Error while creating BindableDataItem {0}", dataItemName));
                return null;
            }
            if (bindableDataItem != null)
            {
                bindableDataItem.UserChangedDataItem += new DataItemValueChangedEventDelegate(OnItemValueUserChanged);
                bindableDataItem.DeviceValueChanged += new DataItemValueChangedEventDelegate(OnItemValueDeviceChanged);
                this.AddDataItem(bindableDataItem);
            }
            uDPI.Common.VariableDefinition varDefn = this.Device.FDADeviceConfiguration.GetVariableDefinition(bindableDataItem.Name);
            if(varDefn != null)
            {
                if(varDefn.Source=="Local" && !string.IsNullOrEmpty(varDefn.DefaultValue))
                {
                    bindableDataItem.SetValue(varDefn.DefaultValue);
                }
            }
            else
            {
                _Log.Error(String.Format("WidgetController::GetOrCreateBindableDataItem: FDAVariable definition is not found for the item {0}", bindableDataItem.Name));
            }
            this.Widget.SetEnableState(false);
            return bindableDataItem;
        }

        /// <summary>
        /// Forwards each device-side value change to every mediator with the controller as sender;
        /// the live collection is iterated, not a snapshot.
        /// </summary>
        private void OnItemValueDeviceChanged(object sender, DataItemEventArgs eventArgs)
        {
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnDeviceChangedDataItemValue : Failed to execute the event, Mediator Collection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.OnDeviceValueChanged(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// The hot-state event is raised before the mediator check, so listeners hear about the
        /// edit even without mediators. Mediators get the original sender (the data item), not the
        /// controller.
        /// </summary>
        private void OnItemValueUserChanged(object sender, DataItemEventArgs eventArgs)
        {
            OnWidgetHotStateChanged();
            if (_MediatorCollection == null)
            {
                _Log.Error("WidgetController :: OnUserChangedDataItemValue : Failed to execute mediator event, MediatorCollection is null");
                return;
            }
            foreach (IWidgetMediator mediator in _MediatorCollection)
            {
                if (mediator != null)
                {
                    mediator.OnPostEditAction(sender, eventArgs);
                }
            }
        }

        #region Widget Help
        /// <summary>
        /// Backing delegate for HelpTextChanged; ShowControlHelp invokes it synchronously on the
        /// calling thread.
        /// </summary>
        private HelpTextChangedDelegate _HelpTextChanged;
        public event HelpTextChangedDelegate HelpTextChanged
        {

            add { _HelpTextChanged += value; }
            remove { _HelpTextChanged -= value; }
        }

        /// <summary>
        /// Passes the text to every HelpTextChanged handler; with none attached the call does
        /// nothing.
        /// </summary>
        public void ShowControlHelp(string text)
        {
            if(_HelpTextChanged!= null)
            {
                _HelpTextChanged(text);
            }
        }


        /// <summary>
        /// Backing delegate for HelpLabelChanged, invoked by ShowControlLabel.
        /// </summary>
        private HelpLabelChangedDelegate _HelpLabelChanged;
        public event HelpLabelChangedDelegate HelpLabelChanged
        {
            add { _HelpLabelChanged += value; }
            remove { _HelpLabelChanged -= value; }
        }

        /// <summary>
        /// Passes the text to every HelpLabelChanged handler; with none attached the call does
        /// nothing.
        /// </summary>
        public void ShowControlLabel(string text)
        {
            if(_HelpLabelChanged!= null)
            {
                _HelpLabelChanged(text);
            }
        }
        #endregion Widget Help

        #region Message Handling
        /// <summary>
        /// Only results with non-empty DiagnosticInfo.ErrorText.Text are reported. The text is
        /// replaced by its localised string when the resource lookup gives one, and the item's
        /// Label is localised too. Each bad item adds a "res_TransmitterRejected" line and a
        /// parameter/error line to the error text; warnings go to a separate text. Example: two bad
        /// results and one warning give one error box listing both items, then one warning box.
        /// Returns true if any box was shown.
        /// </summary>
        public bool HandleErrorWarningMessages(DpiList<WriteResult> writeResponse)
        {
            bool result = false;
            StringBuilder errorMsg = new StringBuilder();
            StringBuilder warningMsg = new StringBuilder();
            if (writeResponse != null)
            {
                foreach (WriteResult itemResponse in writeResponse)
                {
                    if (itemResponse != null && itemResponse.DiagnosticInfo != null && !string.IsNullOrEmpty(itemResponse.DiagnosticInfo.ErrorText.Text) && _Device != null)
                    {
                        string label = GetItem(itemResponse.Name)?.Definition?.Label;
                        if (itemResponse.IsStatusBad())
                        {
                            if (this.ResourceProvider != null)
                            {
                                string errorText = itemResponse.DiagnosticInfo?.ErrorText?.Text;
                                if (!string.IsNullOrEmpty(this.ResourceProvider.GetString(errorText)))
                                {
                                    errorText = this.ResourceProvider.GetString(errorText);
                                }
                                errorMsg.AppendLine(this.ResourceProvider.GetString("res_TransmitterRejected"));
                                errorMsg.AppendLine(this.ResourceProvider.GetString("res_Parameter") + " : " + this.ResourceProvider.GetString(label) + "\nError : " + errorText);
                            }
                        }
                        else if (itemResponse.IsStatusWarning())
                        {
                            if (this.ResourceProvider != null)
                            {
                                string warnText = itemResponse.DiagnosticInfo?.ErrorText?.Text;
                                if (!string.IsNullOrEmpty(this.ResourceProvider.GetString(warnText)))
                                {
                                    warnText = this.ResourceProvider.GetString(warnText);
                                }

                                warningMsg.AppendLine(this.ResourceProvider.GetString("res_TransmitterRejected"));
                                warningMsg.AppendLine(this.ResourceProvider.GetString("res_Parameter") + " : " + this.ResourceProvider.GetString(label) + "\nWarning : " + warnText);
                            }
                        }
                    }
                }
            }
            // Errors are shown before warnings, and each is a separate OK box titled with
            // "res_ApplicationTitle".
            if (_Device != null && _Device.ResourceProvider != null && (!String.IsNullOrEmpty(errorMsg.ToString())))
            {
                string caption = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                _Device.ShowMessageBox(errorMsg.ToString(), caption, MessageButtons.OK, MessageType.Error);
                result = true;
            }
            if (_Device != null && _Device.ResourceProvider != null && (!String.IsNullOrEmpty(warningMsg.ToString())))
            {
                string caption = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                _Device.ShowMessageBox(warningMsg.ToString(), caption, MessageButtons.OK, MessageType.Warning);
                result = true;
            }
            return result;
        }


        /// <summary>
        /// Works like the write version but adds no "res_TransmitterRejected" line for each item,
        /// and a null response is logged and returns false.
        /// </summary>
        public bool HandleErrorWarningMessages(DpiList<ReadResult> readResponse)
        {
            if (readResponse == null)
            {
                _Log.Error("WidgetController :: HandleErrorWarningMessages : Error handling error messages, read response is null");
                return false;
            }
            bool result = false;
            StringBuilder errorMsg = new StringBuilder();
            StringBuilder warningMsg = new StringBuilder();
            foreach (ReadResult itemResponse in readResponse)
            {               
                if (itemResponse != null && itemResponse.DiagnosticInfo != null && !string.IsNullOrEmpty(itemResponse.DiagnosticInfo.ErrorText.Text) && _Device != null)
                {
                    string label = GetItem(itemResponse.Name)?.Definition?.Label;                    
                    if (itemResponse.IsStatusBad())
                    {
                        string errorText = itemResponse.DiagnosticInfo?.ErrorText?.Text;
                        if (!string.IsNullOrEmpty(ResourceProvider.GetString(errorText)))
                        {
                            errorText = ResourceProvider?.GetString(errorText);
                        }
                        errorMsg.AppendLine(ResourceProvider?.GetString("res_Parameter") + " : " + ResourceProvider?.GetString(label) + "\nError : " + errorText);
                    }
                    else if (itemResponse.IsStatusWarning())
                    {
                        string warnText = itemResponse.DiagnosticInfo?.ErrorText?.Text;
                        if (!string.IsNullOrEmpty(ResourceProvider.GetString(warnText)))
                        {
                            warnText = ResourceProvider?.GetString(warnText);
                        }
                        warningMsg.AppendLine(ResourceProvider.GetString("res_Parameter") + " : " + ResourceProvider?.GetString(label) + "\nWarning : " + warnText);
                    }
                }
            }
            if (_Device != null && _Device.ResourceProvider != null && (!String.IsNullOrEmpty(errorMsg.ToString())))
            {
                string caption = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                _Device.ShowMessageBox(errorMsg.ToString(), caption, MessageButtons.OK, MessageType.Error);
                result = true;
            }
            if (_Device != null && _Device.ResourceProvider != null && (!String.IsNullOrEmpty(warningMsg.ToString())))
            {
                string caption = _Device.ResourceProvider.GetString("res_ApplicationTitle");
                _Device.ShowMessageBox(warningMsg.ToString(), caption, MessageButtons.OK, MessageType.Warning);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Currently the same as UnSubscribe(); subscriptions stay in the collection. Dispose and
        /// Close call it.
        /// </summary>
        public virtual void CancelRequests()
        {
            UnSubscribe();
        }
        #endregion Message Handling

        #region Execute Events

        /// <summary>
        /// Finds the "EventSubscription" element, the named event in it and that event's IncludeIf,
        /// then runs the event's operations in order. Each one is created, executed and disposed
        /// through using. The first failing operation stops the loop and returns false; otherwise
        /// the last executed result is returned. Example: A succeeds, B is skipped by IncludeIf, C
        /// fails, so the result is false. If every operation is skipped, the result stays false.
        /// </summary>
        public virtual bool ExecuteEvent(string eventName)
        {
            bool result = false;
            if (String.IsNullOrEmpty(eventName))
            {
                _Log.Error("WidgetController :: ExecuteEvent : Failed to execute the event, Event name is null or Empty");
                return result;
            }
            if (_Definition == null)
            {
                _Log.Error(String.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Widget Definition is null" , eventName));
                return result;
            }
            if (!_Definition.ContainsElement("EventSubscription"))
            {
                _Log.Error(String.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, EventSubscription element not defined" , eventName));
                return result;
            }

            IConfigurationElement eventCollection = _Definition.GetElement("EventSubscription");

            if (eventCollection == null)
            {
                _Log.Error(String.Format("WidgetController :: ExecuteEvent : Failed to typecast EventSubscription definition as IConfigurationElement for event {0}, Event Subscription Definition is null" , eventName));
                return result;
            }
            EventSubscriptionDefinition eventSubscription = null;
            if (eventCollection is EventSubscriptionDefinition)
            {
                eventSubscription = eventCollection as EventSubscriptionDefinition;
            }
            IConfigurationElement eventElement = eventSubscription.GetElement(eventName);
            if (eventElement == null)
            {
                _Log.Error(String.Format("WidgetController :: ExecuteEvent :  Failed to typecast Event definition as IConfigurationElement for event {0}, Event Definition is null",eventName));
                return result;
            }
            EventDefinition eventDefinition = null;
            if (eventElement is EventDefinition)
            {
                eventDefinition = eventElement as EventDefinition;
            }
            if (this._Device == null)
            {
                _Log.Error(String.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0}, Device is null" , eventName));
                return result;
            }
            if(!String.IsNullOrEmpty(eventDefinition.IncludeIf) && (!_Device.IsFeatureSetMatch(eventDefinition.IncludeIf)))
            {
                return result;
            }
            foreach (IConfigurationElement operationElement in eventDefinition.Children)
            {
                // The direct cast means every child of an event must be an OperationDefinition, or
                // InvalidCastException is thrown.
                OperationDefinition operationDefinition = (OperationDefinition)operationElement;
                if (operationDefinition != null)
                {
                    if (String.IsNullOrEmpty(operationDefinition.IncludeIf) || _Device.IsFeatureSetMatch(operationDefinition.IncludeIf))
                    {
                        using (IOperation operation = this.CreateOperation(operationDefinition))
                        {
                            if (operation != null)
                            {
                                result = operation.Execute();
                                if (!result)
                                {
                                    _Log.Error(String.Format("WidgetController :: ExecuteEvent : Failed to execute the event for {0} and operation {1}",eventName , operationDefinition.Name));
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region Item Value Methods
        /// <summary>
        /// Null values and names that are not bound are ignored; only an existing bound item
        /// receives the value.
        /// </summary>
        public void SetUserValue(string itemName, object value)
        {
            if (string.IsNullOrEmpty(itemName) || value == null)
            {
                _Log.Error("WidgetController :: SetUserValue : Failed to set user value, arguments is null");
                return;
            }

            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem item = _BindableItemCollection[itemName];
                    if (item != null)
                    {
                        item.SetUserValue(value);
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Only null is rejected with a log message; an empty or unknown name simply returns null.
        /// </summary>
        public object GetValue(string itemName)
        {
            if (itemName == null)
            {
                _Log.Error("WidgetController :: GetValue : Failed to get the value, argument is null");
                return null;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem item = _BindableItemCollection[itemName];
                    if (item != null && item.Value != null)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup as SetUserValue, but calls the item's SetValue instead of SetUserValue.
        /// </summary>
        public void SetValue(string itemName, object value)
        {
            if (String.IsNullOrEmpty(itemName) || value == null)
            {
                _Log.Error("WidgetController :: SetValue : Failed to set value, arguments is null");
                return;
            }
            if (_BindableItemCollection != null)
            {
                if (_BindableItemCollection.Contains(itemName))
                {
                    IDataItem item = _BindableItemCollection[itemName];
                    if (item != null)
                    {
                        item.SetValue(value);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Existing keys are overwritten. Dictionary throws ArgumentNullException for a null key.
        /// </summary>
        public void SetObject(string key, object value)
        {
            if (_ObjectCollections != null)
            {
                _ObjectCollections[key] = value;
            }
            return;
        }
        /// <summary>
        /// A null key throws ArgumentNullException from ContainsKey.
        /// </summary>
        public object GetObject(string key)
        {
            if (_ObjectCollections.ContainsKey(key))
            {
                return _ObjectCollections[key];
            }
            return null;
        }

        #endregion Item Value Methods

        #region Close Cancel
        /// <summary>
        /// Stops subscription events but keeps the subscriptions, mediators and bound items;
        /// Dispose is still needed to release them.
        /// </summary>
        public void Close()
        {
            UnSubscribe();
            if (this.ResourceProvider == null)
            {
                return;
            }
            CancelRequests();
        }
        /// <summary>
        /// Restores the last device value on each hot item that has one and clears its hot flag,
        /// invalid ones included. Hot items without a DeviceValue stay hot.
        /// </summary>
        public void CancelChanges()
        {
            if (_BindableItemCollection != null)
            {
                foreach (IDataItem item in _BindableItemCollection)
                {
                    if (item != null)
                    {
                        if (item.IsHot == true && item.DeviceValue != null)
                        {
                            item.SetValue(item.DeviceValue);
                            item.IsHot = false;
                        }
                    }
                }
            }
        }
        #endregion Close Cancel

        #region Active/Stop/Dispose
        /// <summary>
        /// The order matters. The managers get the lists gathered so far, the one-shot read starts
        /// (which needs Device and Widget), interval subscriptions start only if any exist and
        /// IsSubscribable is true, and mediators are told last, after reads and subscriptions are
        /// under way.
        /// </summary>
        public void Activate()
        {
            _IsActive = true;
            if (_Device != null)
            {
                this._FeatureSubscriptionId = this._Device?.FeatureManager?.Subscribe(this._Features);
                this._FormatterSubscriptionId = this._Device?.FormatterManager?.Subscribe(this._Formatters);
                this._ValidatorSubscriptionId = this._Device?.ValidatorManager?.Subscribe(this._Validators, this._Widget.Mode);
            }
            this.RefreshWidgetItems();
            if (this._SubscriptionCollection != null && this._SubscriptionCollection.Count > 0)
            {
                this.Subscribe();
            }
            if (this._MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in this._MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.OnWidgetActivate();
                    }
                }
            }
            this._IsStopped = false;
        }

        /// <summary>
        /// Reverses Activate. Interval subscriptions stay in the collection for the next Activate,
        /// while the one-shot read subscription is unsubscribed, disposed and dropped.
        /// </summary>
        public void Deactivate()
        {
            _IsActive = false;
            if(_SubscriptionCollection != null) 
            {
                UnSubscribe();
            }
            if (_ReadSubscription != null)
            {
                _ReadSubscription.Unsubscribe();
                _ReadSubscription.Dispose();
                _ReadSubscription = null;
            }
            if (this._Device != null)
            {
                this._Device?.FeatureManager?.Unsubscribe(this._FeatureSubscriptionId);
                this._Device?.FormatterManager?.Unsubscribe(this._FormatterSubscriptionId);
                this._Device?.ValidatorManager?.Unsubscribe(this._ValidatorSubscriptionId);
            }
            if (this._MediatorCollection != null)
            {
                foreach (IWidgetMediator mediator in this._MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.OnWidgetDeactivate();
                    }
                }
            }
            this._IsStopped = true;
        }

        /// <summary>
        /// Calls Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Detaches and removes every subscription, disposes the collection, unhooks item events
        /// and clears every list. Then it disposes the mediators, unhooks the device online event
        /// and drops Device and Definition. CancelRequests runs after the collection is null, so a
        /// second Dispose finds every field null and does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_SubscriptionCollection != null)
                {
                    List<IDeviceDataSubscription> subscriptionList = _SubscriptionCollection.ToList();
                    foreach (IDeviceDataSubscription subscription in subscriptionList)
                    {
                        if (subscription != null)
                        {
                            subscription.DeviceSubscriptionEvent -= new DeviceSubscriptionEventDelegate(OnDeviceSubscriptionEvent);
                            this.RemoveSubscription(subscription);
                        }
                    }
                    if (_SubscriptionCollection != null)
                    {
                        _SubscriptionCollection.Dispose();
                        _SubscriptionCollection = null;
                    }
                }
                // With _SubscriptionCollection already null, the base CancelRequests returns at
                // once; only overrides do any work here.
                this.CancelRequests();

                if (_BindableItemCollection != null)
                {
                    foreach (var item in _BindableItemCollection)
                    {
                        if (item != null)
                        {
                            item.UserChangedDataItem -= new DataItemValueChangedEventDelegate(OnItemValueUserChanged);
                            item.DeviceValueChanged -= new DataItemValueChangedEventDelegate(OnItemValueDeviceChanged);             
                        }
                    }
                    _BindableItemCollection.Clear();
                    _BindableItemCollection = null;
                }
                if (_RelatedItemToBindableItemMap != null)
                {
                    _RelatedItemToBindableItemMap.Clear();
                    _RelatedItemToBindableItemMap = null;
                }
                if (_MediatorCollection != null)
                {
                    _MediatorCollection.Dispose();
                    _MediatorCollection = null;
                }
                if (_Features != null)
                {
                    _Features.Clear();
                    _Features = null;
                }
                if (_Formatters != null)
                {
                    _Formatters.Clear();
                    _Formatters = null;
                }
                if(_Validators != null)
                {
                    _Validators.Clear();
                    _Validators = null;
                }
                if (_ControlDictionary != null)
                {
                    _ControlDictionary.Clear();
                    _ControlDictionary = null;
                }
                if (_Device != null)
                {
                    // Removing with a new delegate instance works because delegates compare by
                    // target and method; this undoes the hook added in Initialize.
                    _Device.OnlineStateChangedEvent -= new OnlineStateChangeEventDelegate(OnOnlineStateChangedEvent);
                    _Device = null;
                }
                _Definition = null;
            }
        }
        #endregion Active/Stop/Dispose
        #endregion Public Methods
    }
}
