// Stand-in for the uDPI framework's user-interface contracts (uDPI.UI, uDPI.UI.Mediators,
// uDPI.UI.Validators): controls, widgets and their controllers, method pages and the wizard, widget
// mediators and the control factory, as the controls library and the device logic call them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Core;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;
using uDPI.Subscription;

namespace uDPI.UI
{
    public delegate void WidgetHotStateChangeDelegate();
    public delegate void HelpTextChangedDelegate(string helpText);
    public delegate void HelpLabelChangedDelegate(string helpLabel);
    public delegate void LoadNextCallback();
    public delegate void LoadCancelCallback();
    public delegate void AbortMethodCallback(bool result);
    public delegate void GenericCallback(object callbackObject);

    /// <summary>The state a method page asks of the wizard's buttons.</summary>
    public enum MethodPageButtonState { Active, InActive, useractive, Finish, CancelLoading, Completed, Next, Cancel }

    /// <summary>A control built from a control definition.</summary>
    public interface IControl : IDisposable
    {
        ControlDefinition Definition { get; set; }
        IWidgetController Controller { get; set; }
        IClientDevice Device { get; set; }
        ILogger Logger { get; set; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
        void Initialize();
    }

    /// <summary>A control that has a controller of its own and may hold child widgets.</summary>
    public interface IWidget : IControl
    {
        string Name { get; }
        string WidgetName { get; set; }
        bool EnableCloseWidget { get; set; }
        OperationMode Mode { get; set; }
        bool IsDirty { get; }
        UIWidgetCollection Widgets { get; }
        event WidgetHotStateChangeDelegate WidgetHotStateChanged;
        void SetEnableState(bool enable);
        void ClearHotItems();
        void ActivateWidget();
        void DeactivateWidget();
        void Close();
    }

    /// <summary>The child widgets of a widget; disposing it disposes them.</summary>
    public class UIWidgetCollection : List<IWidget>, IDisposable
    {
        public void Dispose()
        {
            foreach (var widget in ToArray())
                widget?.Dispose();
            Clear();
        }
    }

    public interface IWidgetController : IDisposable
    {
        IClientDevice Device { get; set; }
        ControlDefinition Definition { get; set; }
        IWidget Widget { get; set; }
        bool IsSubscribable { get; set; }
        string Name { get; }
        bool IsDirty { get; }
        IResourceProvider ResourceProvider { get; }
        DataItemCollection BindableItemCollection { get; }
        MediatorCollection MediatorCollection { get; }
        event WidgetHotStateChangeDelegate WidgetHotStateChanged;
        bool Initialize();
        void Activate();
        void Deactivate();
        void Close();
        void CancelChanges();
        void CancelRequests();
        void ClearControlDictionary();
        IControl GetControl(string name);
        void AddControl(IControl control);
        IDataItem GetOrCreateBindableDataItem(string itemName);
        void RefreshWidgetItems();
        void RefreshControls();
        void RefreshFormattedValue();
        void ShowControlHelp(string controlName);
        void ShowControlLabel(string controlName);
        bool ExecuteEvent(string eventName);
        void ClearAllHotItems();
        void ClearInvalidHotItems();
        void ClearHotItems(DpiList<WriteResult> itemResultCollection);
        IDeviceDataSubscription CreateSubscription(SubscriptionDefinition subscriptionDefinition);
        void Subscribe();
        void Subscribe(IDeviceDataSubscription subscription);
        void UnSubscribe(IDeviceDataSubscription subscription);
        bool HandleErrorWarningMessages(DpiList<WriteResult> writeResponse);
        WriteSpecifier GetItemValue(string itemName);
        DpiList<WriteSpecifier> GetHotItems();
        IAsyncResult WriteHotItemsAsync(Priorities priority, DeviceWriteCallback callback = null);
        IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback deviceWritecallback);
        IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback deviceReadcallback);
    }

    /// <summary>Builds the widgets and controls the package's configuration names.</summary>
    public interface IControlFactory
    {
        bool Initialize(IDPIPackage package, string ctrlDictionaryPath);
        IWidget CreateWidget(IClientDevice device, ControlDefinition controlDefinition, OperationMode operationMode);
        IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition);
    }

    /// <summary>A page of a method wizard.</summary>
    public interface IMethodPage : IDisposable
    {
        IWizard Wizard { get; set; }
        IWidgetController Controller { get; set; }
        LayoutDefinition PageDefinition { get; set; }
        void Enter();
        void Leave();
        void ReEnter();
        void OnNext(LoadNextCallback callback);
        void OnBack();
        void OnCancel(LoadCancelCallback callback);
        void OnFinish();
        void GetFlow(GenericCallback callback);
    }

    /// <summary>The wizard that shows a method's pages.</summary>
    public interface IWizard
    {
        bool IsWidgetEnabled { set; }
        void SetActionButtonState(MethodPageButtonState state);
        void AddMethodPage(string pageName);
        void LoadAbortOrErrorPageAfterReadFail(DpiList<ReadResult> response, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback callback);
        void LoadAbortOrErrorPageAfterWriteFail(DpiList<WriteResult> response, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback callback);
    }

    /// <summary>Device-specific logic attached to a widget; told of its edits, reads and writes.</summary>
    public interface IWidgetMediator : IDisposable
    {
        string Name { get; }
        void Initialize();
        void OnWidgetActivate();
        void OnWidgetDeactivate();
        void OnPreEditAction(object sender, DataItemEventArgs e);
        void OnPostEditAction(object sender, DataItemEventArgs e);
        void OnDeviceValueChanged(object sender, DataItemEventArgs e);
        void OnPreReadAction(object sender, ReadItemsEventArgs e);
        void OnPostReadAction(object sender, ReadResultItemsEventArgs e);
        void OnPreWriteAction(object sender, WriteItemsEventArgs e);
        void OnPostWriteAction(object sender, WriteResultItemsEventArgs e);
    }

    /// <summary>A widget's mediators, by name.</summary>
    public class MediatorCollection : KeyedCollection<string, IWidgetMediator>, IDisposable
    {
        protected override string GetKeyForItem(IWidgetMediator item)
        {
            return item.Name;
        }

        public void Dispose()
        {
            foreach (var mediator in this)
                mediator.Dispose();
            Clear();
        }
    }

    /// <summary>An operation the configuration names for a widget.</summary>
    public interface IOperation : IDisposable
    {
        bool Execute();
    }
}

namespace uDPI.UI.Mediators
{
    /// <summary>The base of widget mediators: keeps the name, controller and logger; every action does nothing.</summary>
    public abstract class WidgetMediatorBase : IWidgetMediator
    {
        protected IWidgetController _WidgetController;
        protected ILogger _Log;

        protected WidgetMediatorBase(string name, IWidgetController widgetController, ILogger logger)
        {
            Name = name;
            _WidgetController = widgetController;
            _Log = logger;
        }

        public string Name { get; }

        public virtual void Initialize() { }
        public virtual void OnWidgetActivate() { }
        public virtual void OnWidgetDeactivate() { }
        public virtual void OnPreEditAction(object sender, DataItemEventArgs e) { }
        public virtual void OnPostEditAction(object sender, DataItemEventArgs e) { }
        public virtual void OnDeviceValueChanged(object sender, DataItemEventArgs e) { }
        public virtual void OnPreReadAction(object sender, ReadItemsEventArgs e) { }
        public virtual void OnPostReadAction(object sender, ReadResultItemsEventArgs e) { }
        public virtual void OnPreWriteAction(object sender, WriteItemsEventArgs e) { }
        public virtual void OnPostWriteAction(object sender, WriteResultItemsEventArgs e) { }

        public void Dispose()
        {
            _WidgetController = null;
        }
    }
}

namespace uDPI.UI.Validators
{
    /// <summary>Checks a text the user entered against a validator definition.</summary>
    public interface IValidator
    {
        ValidatorDefinition Definition { set; }
        bool IsValid(string value);
    }

    public class FormatValidatorDefinition : ValidatorDefinition
    {
        [ConfigXMLField("format")] public string Format { get; set; }
    }
}
