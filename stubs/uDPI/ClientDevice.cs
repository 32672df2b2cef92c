// Stand-in for the uDPI framework's client device (uDPI.Device, uDPI.Interfaces, uDPI.Delegates): the device
// a package describes as the user interface uses it, its package files, type loader and validator manager,
// and the frame's user-interface contract. Written from how the controls library calls them. The client
// device reads the package's UI section besides the rest; the project's types (definitions, control factory,
// data items, mediators, method pages) are reached by the names the configuration gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Interfaces;
using uDPI.Log;
using uDPI.UI;
using uDPI.UI.Validators;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DeviceSD1.Tests")]

namespace uDPI.Device
{
    public delegate void OnlineStateChangeEventDelegate(bool online);

    /// <summary>The files of the device package.</summary>
    public interface IDPIPackage
    {
        /// <summary>The stream of the named file; null when the package has no such file.</summary>
        Stream GetFileStream(string fileName);
    }

    public interface IClientDevice : IDeviceBase
    {
        ILogger Logger { get; }
        IDPIPackage Package { get; }
        IFrameUi FrameUi { get; }
        UIConfiguration UIConfiguration { get; }
        IControlFactory ControlFactory { get; }
        TypeLoader TypeLoader { get; }
        FeatureManager FeatureManager { get; }
        FormatterManager FormatterManager { get; }
        ValidatorManager ValidatorManager { get; }
        IEnumerable<IWidgetController> WidgetCollection { get; }
        bool IsObserver { get; }
        event OnlineStateChangeEventDelegate OnlineStateChangedEvent;
        bool IsFeatureEnabled(string feature);
        IDataItem GetOrCreateDataItem(string name, OperationMode mode);
        IDataItem CreateBindableDataItem(string name, OperationMode mode);
        IValidator GetValidator(string type);
        string GetFormattedText(string formatter, object value, string format);
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback readCallback, AsyncCallback callback = null, object asyncState = null);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback writeCallback, AsyncCallback callback = null, object asyncState = null);
        void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> notifications, string additionalDescription, bool isOnlineNotification);
        MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type);
        MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type, MessageBoxResult defaultResult);
        void OnOnlineStateChange(bool online);
        MessageBoxResult ShowMessageBox(string text);
        void AddWidget(IWidgetController widget);
        void RemoveWidget(IWidgetController widget);
        void RefreshWidgets();
    }

    /// <summary>Loads the types the package's configuration names ("Namespace.Type, Assembly"), looking for
    /// an assembly that is not loaded yet in the package folder.</summary>
    public class TypeLoader
    {
        private readonly string _PackagePath;

        public TypeLoader(string packagePath) { _PackagePath = packagePath; }

        public Type LoadType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            var type = Type.GetType(typeName, false);
            int comma = typeName.IndexOf(',');
            if (type != null || comma < 0 || _PackagePath == null) return type;
            var file = Path.Combine(_PackagePath, typeName.Substring(comma + 1).Trim() + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file).GetType(typeName.Substring(0, comma).Trim(), false) : null;
        }

        /// <summary>The named assembly, loaded as the program finds it or else from the package folder; null when neither has it.</summary>
        internal Assembly LoadAssembly(string name)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (FileNotFoundException)
            {
                var file = Path.Combine(_PackagePath ?? string.Empty, name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            }
        }
    }

    /// <summary>Keeps the validator types that widgets subscribe to, by subscription id.</summary>
    public class ValidatorManager
    {
        private readonly Subscriptions _Subscriptions = new Subscriptions();

        public string Subscribe(List<string> validators, OperationMode mode) { return _Subscriptions.Add(validators); }
        public void Unsubscribe(string subscriptionId) { _Subscriptions.Remove(subscriptionId); }
    }

    /// <summary>The device as the user interface uses it. Besides what every package device reads, it reads the UI
    /// section of the configuration: its attributes name the assemblies of the project's definition classes
    /// (definitions), the control factory type (controlFactory) and its control dictionary (controlDictionary);
    /// its children are the menu groups, the sections and the widgets, and DataItemTypes, which names the
    /// project's data item class for a data type or a kind of variable. Reads and writes go through the frame's
    /// user interface.</summary>
    internal class ClientDevice : PackageDevice, IClientDevice
    {
        private readonly List<IWidgetController> _Widgets = new List<IWidgetController>();
        private readonly Dictionary<string, IDataItem> _DataItems = new Dictionary<string, IDataItem>();
        private readonly Dictionary<string, string> _DataItemTypes = new Dictionary<string, string>();
        private string _ControlFactoryType;
        private string _ControlDictionary;
        private IControlFactory _ControlFactory;
        private bool _ControlFactoryCreated;

        public ClientDevice(DevicePackage package, uint languageId, string dtmName, IFrameUi frameUi) : base(package, languageId)
        {
            FrameUi = frameUi;
            Logger = new FileLogger(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "uDPI"), dtmName);
            TypeLoader = new TypeLoader(package.Folder);
        }

        public ILogger Logger { get; }
        public IDPIPackage Package => _Package;
        public IFrameUi FrameUi { get; }
        public UIConfiguration UIConfiguration { get; } = new UIConfiguration();
        public TypeLoader TypeLoader { get; }
        public FeatureManager FeatureManager { get; } = new FeatureManager();
        public FormatterManager FormatterManager { get; } = new FormatterManager();
        public ValidatorManager ValidatorManager { get; } = new ValidatorManager();
        public bool IsObserver => FrameUi != null && FrameUi.IsObserver();
        public event OnlineStateChangeEventDelegate OnlineStateChangedEvent;

        public IEnumerable<IWidgetController> WidgetCollection
        {
            get { lock (_Widgets) return _Widgets.ToList(); }
        }

        /// <summary>The control factory, made on first use (on the user interface's thread, as its controls are).</summary>
        public IControlFactory ControlFactory
        {
            get
            {
                if (!_ControlFactoryCreated)
                {
                    _ControlFactoryCreated = true;
                    _ControlFactory = CreateControlFactory();
                }
                return _ControlFactory;
            }
        }

        protected override bool ReadsSection(string name)
        {
            return true;
        }

        protected override IEnumerable<Assembly> DefinitionAssemblies(XElement configuration)
        {
            var names = ((string)configuration.Element("UI")?.Attribute("definitions") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return names.Select(name => TypeLoader.LoadAssembly(name.Trim())).Where(assembly => assembly != null);
        }

        protected override void OnSectionRead(XElement section, IConfigurationElement element)
        {
            if (section.Name.LocalName != "UI") return;
            _ControlFactoryType = (string)section.Attribute("controlFactory");
            _ControlDictionary = (string)section.Attribute("controlDictionary");
            foreach (var child in element.Children)
            {
                switch (child)
                {
                    case MenuGroupDefinition menuGroup: UIConfiguration.MenuGroups[menuGroup.Name] = menuGroup; break;
                    case Section part: UIConfiguration.Sections[part.Name] = part; break;
                    case ControlDefinition widget: UIConfiguration.Widgets[widget.Name] = widget; break;
                    default:
                        if (child.Name == "DataItemTypes")
                            foreach (var kind in child.Children.OfType<ConfigurationElement>()) _DataItemTypes[kind.Name] = kind.Type;
                        break;
                }
            }
        }

        private IControlFactory CreateControlFactory()
        {
            var type = TypeLoader.LoadType(_ControlFactoryType);
            var factory = type == null ? null : Activator.CreateInstance(type, Logger) as IControlFactory;
            if (factory == null)
            {
                Logger.Error($"ClientDevice::ControlFactory: the control factory {_ControlFactoryType} cannot be made");
                return null;
            }
            return factory.Initialize(Package, _ControlDictionary) ? factory : null;
        }

        /// <summary>The data item class of a variable: DataItemTypes names it by the variable's data type ("Date") or
        /// by its kind, the tag of its definition ("EnumVariable"), else by the kinds that kind derives from ("Variable").</summary>
        internal Type DataItemType(string name)
        {
            var variable = FDADeviceConfiguration?.GetVariableDefinition(name);
            if (variable == null) return null;
            if (variable.DataType != null && _DataItemTypes.TryGetValue(variable.DataType, out var typeName)) return TypeLoader.LoadType(typeName);
            for (var kind = variable.GetType(); kind != typeof(ConfigurationElement); kind = kind.BaseType)
            {
                var tag = kind.Name.EndsWith("Definition") ? kind.Name.Substring(0, kind.Name.Length - "Definition".Length) : kind.Name;
                if (_DataItemTypes.TryGetValue(tag, out typeName)) return TypeLoader.LoadType(typeName);
            }
            return null;
        }

        public IDataItem CreateBindableDataItem(string name, OperationMode mode)
        {
            var type = DataItemType(name);
            if (type == null)
            {
                Logger.Error($"ClientDevice::CreateBindableDataItem: {name} is no variable of the device or has no data item class");
                return null;
            }
            return (IDataItem)Activator.CreateInstance(type, FDADeviceConfiguration.GetVariableDefinition(name), this, ResourceProvider, Logger, mode);
        }

        /// <summary>The device's own data item of a variable in a mode, made once.</summary>
        public IDataItem GetOrCreateDataItem(string name, OperationMode mode)
        {
            lock (_DataItems)
            {
                var key = mode + "/" + name;
                if (!_DataItems.TryGetValue(key, out var item) && (item = CreateBindableDataItem(name, mode)) != null) _DataItems[key] = item;
                return item;
            }
        }

        public IValidator GetValidator(string type)
        {
            var validator = TypeLoader.LoadType(type);
            return validator == null ? null : Activator.CreateInstance(validator) as IValidator;
        }

        public bool IsFeatureEnabled(string feature)
        {
            return IsFeatureSetMatch(feature);
        }

        public string GetFormattedText(string formatter, object value, string format)
        {
            return base.GetFormattedText(formatter, System.Convert.ToString(value, CultureInfo.InvariantCulture), format);
        }

        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback readCallback, AsyncCallback callback = null, object asyncState = null)
        {
            return DeviceOperation.Run(_ =>
            {
                DpiList<ReadResult> results = null;
                if (FrameUi != null) WithProgress("Reading", () => FrameUi.Read(context, itemsToRead, out results));
                readCallback?.Invoke(results);
            }, callback, asyncState);
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback writeCallback, AsyncCallback callback = null, object asyncState = null)
        {
            return DeviceOperation.Run(_ =>
            {
                DpiList<WriteResult> results = null;
                if (FrameUi != null) WithProgress("Writing", () => FrameUi.Write(context, itemsToWrite, out results));
                writeCallback?.Invoke(results);
            }, callback, asyncState);
        }

        /// <summary>Runs a read or write of the frame's user interface between the progress it shows and its end.</summary>
        private void WithProgress(string message, Action transfer)
        {
            var progressId = FrameUi.ShowProgress(message, null);
            transfer();
            FrameUi.EndShowProgress(new ProgressInfo { PercentComplete = 100, TransactionId = progressId });
        }

        public void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> notifications, string additionalDescription, bool isOnlineNotification)
        {
            FrameUi?.NotifyAuditTrailEvents(notifications, additionalDescription, isOnlineNotification);
        }

        public MessageBoxResult ShowMessageBox(string text)
        {
            return FrameUi.ShowMessageBox(text);
        }

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type)
        {
            return FrameUi.ShowMessageBox(text, caption, buttons, type);
        }

        public MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type, MessageBoxResult defaultResult)
        {
            return FrameUi.ShowMessageBox(text, caption, buttons, type, defaultResult);
        }

        public void OnOnlineStateChange(bool online)
        {
            OnlineStateChangedEvent?.Invoke(online);
        }

        public void AddWidget(IWidgetController widget)
        {
            lock (_Widgets)
                if (widget != null && !_Widgets.Contains(widget)) _Widgets.Add(widget);
        }

        public void RemoveWidget(IWidgetController widget)
        {
            lock (_Widgets) _Widgets.Remove(widget);
        }

        /// <summary>Applies the include and enable rules of every widget's controls again.</summary>
        public void RefreshWidgets()
        {
            foreach (var widget in WidgetCollection) widget.RefreshControls();
        }

        public override void Dispose()
        {
            lock (_Widgets) _Widgets.Clear();
            lock (_DataItems)
            {
                foreach (var item in _DataItems.Values) (item as IDisposable)?.Dispose();
                _DataItems.Clear();
            }
            OnlineStateChangedEvent = null;
        }
    }

    /// <summary>Names that a widget subscribed to, by subscription id.</summary>
    internal class Subscriptions
    {
        private readonly Dictionary<string, List<string>> _Names = new Dictionary<string, List<string>>();

        public string Add(List<string> names)
        {
            var id = Guid.NewGuid().ToString();
            lock (_Names) _Names[id] = new List<string>(names ?? new List<string>());
            return id;
        }

        public void Remove(string id)
        {
            if (id != null) lock (_Names) _Names.Remove(id);
        }
    }
}

namespace uDPI.Interfaces
{
    /// <summary>The frame's part of the user interface: it asks for popups and methods to be shown.</summary>
    public interface IFrameUi
    {
        event ShowPopupDelegate ShowPopup;
        event ShowMethodDelegate ShowMethod;
        void Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, out DpiList<ReadResult> readResults);
        void Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, out DpiList<WriteResult> resultCollection);
        void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> auditTrailNotifications, string additionalDescription, bool isOnlineNotification);
        MessageBoxResult ShowMessageBox(string messageBoxText);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult);
        Guid ShowProgress(string message, CancelEventHandler cancelCallback);
        void UpdateProgress(ProgressInfo progressInfo);
        void EndShowProgress(ProgressInfo progressInfo);
        void LaunchPopup(string popupName);
        void LaunchMethod(string methodName);
        bool IsObserver();
    }
}

namespace uDPI.Delegates
{
    public delegate void ShowPopupDelegate(string popupName);
    public delegate void ShowMethodDelegate(string methodName);
    public delegate void CancelEventHandler(Guid progressId);
}
