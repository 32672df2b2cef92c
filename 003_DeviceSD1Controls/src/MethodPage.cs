/*
 * Runs the page lifecycle of a method wizard. Enter refreshes the controller's widget items,
 * creates and subscribes the device data subscriptions listed in the page definition, and
 * registers its widget mediators, keeping both in lists. Leave unsubscribes and unregisters them
 * but keeps the lists, and ReEnter subscribes and registers the same objects again. Dispose then
 * disposes them. OnNext and OnCancel call their callback at once and OnBack clears hot items; all
 * are virtual so subclasses can change them. Mediator handling requires Controller to be a
 * MethodWidgetController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.UI;
using uDPI.Common;
using uDPI.Log;
using uDPI.Subscription;
using uDPI.Configuration;
using uDPI.Device;

namespace DeviceSD1.Controls
{
    public class MethodPage : IMethodPage, IDisposable
    {
        #region --Members--
        /// <summary>
        /// Subscriptions created by Enter, kept so that Leave, ReEnter and Dispose act on the same
        /// instances; the list is null only after Dispose.
        /// </summary>
        private List<IDeviceDataSubscription> _PageSubscriptions;
        /// <summary>
        /// Mediators registered by Enter, kept so they can be unregistered, registered again and
        /// disposed.
        /// </summary>
        private List<IWidgetMediator> _PageMediators;
        #endregion

        #region --Abstract Class Implementation--
        /// <summary>
        ///  <copydoc cref="IMethodPage::Wizard"/>
        /// </summary>
        public IWizard Wizard { get; set; }
       
        /// <summary>
        ///  <copydoc cref="IMethodPage::Controller"/>
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        ///  <copydoc cref="IMethodPage::Definition"/>
        /// </summary>
        public LayoutDefinition PageDefinition { get; set; }
        
        /// <summary>
        /// Report Logger
        /// </summary>
        protected ILogger _Log;

        /// <summary>
        /// <copydoc cref="IMethodPage::IMethodPage"/>
        /// </summary>
        /// <param name="logger"></param>
        public MethodPage(ILogger logger)
        {
            // Both lists start empty and are filled only by Enter.
            _Log = logger;
            _PageSubscriptions = new List<IDeviceDataSubscription>();
            _PageMediators = new List<IWidgetMediator>();
        }

        /// <summary>
        /// <copydoc cref="IMethodPage::Enter"/>
        /// </summary>
        public virtual void Enter()
        {
            // Controller may be null here, but the two initializers below still use it whenever
            // the definition lists subscriptions or mediators.
            if (Controller != null)
            {
                Controller.RefreshWidgetItems();
            }
            // Subscriptions are set up before mediators are registered. Each call to Enter appends
            // a new set to the lists, whereas ReEnter reuses the stored ones.
            InitializeMethodPageSubscriptions();
            InitializeMethodPageMediators();
        }

        /// <summary>
        /// <copydoc cref="IMethodPage::Leave"/>
        /// </summary>
        public virtual void Leave()
        {
            // A null list means the page has been disposed, so nothing is unsubscribed.
            if (_PageSubscriptions == null)
            {
                _Log.Error("MethodPage :: Leave : PageSubscriptions is Null", LogType.FileOnly);
                return;
            }
            foreach (var sub in _PageSubscriptions)
            {
                // The lists are kept after unsubscribing so ReEnter can restore the same
                // subscriptions and mediators.
                Controller.UnSubscribe(sub);
            }
            foreach (var med in _PageMediators)
            {
                ((MethodWidgetController)Controller).UnRegisterMediator(med);
            }
        }

        /// <summary>
        /// <copydoc cref="IMethodPage::ReEnter"/>
        /// </summary>
        public virtual void ReEnter()
        {
            // Without a controller nothing is refreshed or registered again.
            if (Controller == null) return;
            
            Controller.RefreshWidgetItems();
            foreach (var sub in _PageSubscriptions)
            {
                Controller.Subscribe(sub);
            }
            foreach (var med in _PageMediators)
            {
                ((MethodWidgetController)Controller).RegisterMediator(med);
            }
        }

        /// <summary>
        ///  <copydoc cref="IMethodPage::OnNext"/>
        /// </summary>
        /// <param name="callback"></param>
        public virtual void OnNext(LoadNextCallback callback)
        {
            // The default lets navigation continue at once; an override can delay or withhold the
            // callback.
            callback();
        }

        /// <summary>
        ///  <copydoc cref="IMethodPage::OnBack"/>
        /// </summary>
        public virtual void OnBack()
        {
            // Going back clears all hot items on the controller, then any invalid ones.
            Controller.ClearAllHotItems();
            Controller.ClearInvalidHotItems();
        }

        /// <summary>
        ///  <copydoc cref="IMethodPage::OnCancel"/>
        /// </summary>
        /// <param name="callback"></param>
        public virtual void OnCancel(LoadCancelCallback callback)
        {
            // The default lets cancellation proceed immediately.
            callback();
        }

        /// <summary>
        ///  <copydoc cref="IMethodPage::OnFinish"/>
        /// </summary>
        public virtual void OnFinish()
        {
        }
        
        /// <summary>
        ///  <copydoc cref="IMethodPage::WidgetClosing"/>
        /// </summary>
        public virtual void WidgetClosing()
        {
        }

        /// <summary>
        ///  <copydoc cref="IMethodPage::GetFlow"/>
        /// </summary>
        /// <param name="callback"></param>
        public virtual void GetFlow(GenericCallback callback)
        {
        }

        #endregion

        #region --Implementation--

        /// <summary>
        /// Initialize Method Page Mediators.
        /// </summary>
        private void InitializeMethodPageMediators()
        {

            if (PageDefinition != null && PageDefinition.Children != null)
            {
                // Only the first child whose type is exactly WidgetMediatorsDefinition is used; a
                // derived type would not match the GetType comparison.
                var mediatorCollection = PageDefinition.Children.Where(child => child.GetType() == typeof(WidgetMediatorsDefinition)).FirstOrDefault();
                if (mediatorCollection == null) {
                    return;
                }

                var mediatorColl = mediatorCollection as WidgetMediatorsDefinition;
                if (mediatorColl == null || mediatorColl.Children == null) {
                    return;
                }

                foreach (var medDef in mediatorColl.Children)
                {
                    // The direct cast throws for a child of another type; null entries are
                    // skipped.
                    var controlMed = (WidgetMediatorDefinition)medDef;
                    if (controlMed != null)
                    {
                        // The controller builds and registers the mediator from its definition and
                        // returns it, so it can be unregistered and disposed later.
                        var med = ((MethodWidgetController)Controller).RegisterMediator(controlMed, _Log);
                        _PageMediators.Add(med);
                    }
                }

            }
        }

        /// <summary>
        /// Initialize MethodPage Subscriptions.
        /// </summary>
        private void InitializeMethodPageSubscriptions()
        {
            if (PageDefinition == null)
            {
                _Log.Error("MethodPageLayout :: InitializeMethodPageSubscriptions : MethodPageDefinition is null", LogType.FileOnly);
                return;
            }

            // As with mediators, only the first child of exactly the
            // SubscriptionCollctionDefinition type is used; without one the page has no
            // subscriptions.
            var pageSubscriptionCollection = PageDefinition.Children.Where(child => child.GetType() == typeof(SubscriptionCollctionDefinition)).FirstOrDefault();
            if (pageSubscriptionCollection != null)
            {
                //Subscription Collection
                var subColl = pageSubscriptionCollection as SubscriptionCollctionDefinition;
                if (subColl == null)
                {
                    _Log.Info(string.Format("MethodPageLayout :: InitializeMethodPageSubscriptions : Subscription is not available for {0} Method Page", PageDefinition.Name), LogType.FileOnly);
                    return;
                }
                foreach (var subDef in subColl.Children)
                {
                    // The direct cast throws for a child of another type; null entries are
                    // skipped.
                    var controlSub = (SubscriptionDefinition)subDef;
                    if (controlSub != null)
                    {
                        // Each subscription is created, subscribed at once and stored, so the
                        // stored list matches what Leave must unsubscribe.
                        var sub = Controller.CreateSubscription(controlSub);
                        Controller.Subscribe(sub);
                        _PageSubscriptions.Add(sub);
                    }
                }

            }
        }

        #endregion
        #region --IDisposable--

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Subscriptions and mediators are disposed and both lists set to null; Leave
                // checks the subscription list for that null afterwards.
                if (_PageSubscriptions != null)
                {
                    foreach (var sub in _PageSubscriptions)
                    {
                        if (sub != null)
                        {
                            sub.Dispose();
                        }
                    }
                    _PageSubscriptions.Clear();
                    _PageSubscriptions = null;
                }
                if (_PageMediators != null)
                {
                    foreach (var med in _PageMediators)
                    {
                        if (med != null)
                        {
                            med.Dispose();
                        }
                    }
                    _PageMediators.Clear();
                    _PageMediators = null;
                }

                // These references are cleared only when disposable is true.
                Wizard = null;
                Controller = null;
                PageDefinition = null;
            }
        }

        #endregion
    }
}
