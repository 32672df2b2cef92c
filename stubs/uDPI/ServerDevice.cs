// Stand-in for the uDPI framework's device built from a package (uDPI.Device): the configuration,
// definition and strings read from the package, and the server device that reads and writes its
// variables online (HART commands 128/129 through the channel it was enabled with) and offline
// (through the offline channel), uploads and downloads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using uDPI.Common;
using uDPI.Communication;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes.Communication.HART;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Localization;
using uDPI.Util;

namespace uDPI.Device
{
    /// <summary>What every device built from a package has: configuration, definition and strings.</summary>
    internal abstract class PackageDevice : IDeviceBase
    {
        protected readonly DevicePackage _Package;
        protected readonly uint _LanguageId;
        private readonly Dictionary<string, object> _LocalValues = new Dictionary<string, object>();

        protected PackageDevice(DevicePackage package, uint languageId)
        {
            _Package = package;
            _LanguageId = languageId;
        }

        public FDADeviceConfiguration FDADeviceConfiguration { get; private set; }
        public IResourceProvider ResourceProvider { get; private set; }
        public DeviceDefinition DeviceDefinition { get; private set; }

        /// <summary>Assemblies whose definition classes the configuration's tags may name.</summary>
        protected virtual IEnumerable<Assembly> DefinitionAssemblies(XElement configuration)
        {
            return Enumerable.Empty<Assembly>();
        }

        /// <summary>The configuration sections this device reads.</summary>
        protected virtual bool ReadsSection(string name)
        {
            return name != "UI";
        }

        public virtual bool Initialize()
        {
            var document = _Package.GetXml(DevicePackage.ConfigurationFile);
            if (document == null) return false;
            var assemblies = DefinitionAssemblies(document.Root).ToList();
            var typeCache = new Dictionary<string, Type>();
            Func<string, Type> resolve = tag =>
            {
                if (!typeCache.TryGetValue(tag, out var type)) typeCache[tag] = type = ConfigurationReader.ResolveTag(tag, assemblies);
                return type;
            };
            var configuration = new FDADeviceConfiguration();
            foreach (var section in document.Root.Elements().Where(e => ReadsSection(e.Name.LocalName)))
            {
                var element = ConfigurationReader.Build(section, resolve);
                if (element is DeviceDefinition definition)
                {
                    definition.Path = _Package.Folder;
                    definition.PacakgeInfo.Theme = (string)section.Attribute("theme");
                    definition.SupportedLanguages.Lanuguages.AddRange(definition.Children.OfType<Language>());
                    DeviceDefinition = definition;
                }
                else if (section.Name.LocalName == "UploadItems")
                    configuration.UploadItems.AddRange(element.Children.Select(c => c.Name));
                else
                    Collect(element, configuration);
                OnSectionRead(section, element);
            }
            if (DeviceDefinition == null) return false;
            FDADeviceConfiguration = configuration;
            ResourceProvider = new PackageResourceProvider(_Package, DeviceDefinition, _LanguageId);
            foreach (var variable in configuration.Variables.Values.Where(IsLocal))
                _LocalValues[variable.Name] = variable.DefaultValue == null ? null : DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), variable.DefaultValue).Value;
            return true;
        }

        protected virtual void OnSectionRead(XElement section, IConfigurationElement element) { }

        private static void Collect(IConfigurationElement element, FDADeviceConfiguration configuration)
        {
            switch (element)
            {
                case VariableDefinition variable: configuration.Variables[variable.Name] = variable; return;
                case EnumerationDefinition enumeration: configuration.Enumerations[enumeration.Name] = enumeration; return;
                case PrintDefinition print: configuration.PrintDefinitions[print.Name] = print; return;
            }
            foreach (var child in element.Children) Collect(child, configuration);
        }

        protected static bool IsLocal(VariableDefinition variable)
        {
            return variable.Source == "Local" || variable.Source == "Application";
        }

        protected ReadResult ReadLocal(VariableDefinition variable)
        {
            lock (_LocalValues)
                return Good(variable.Name, new DataValue { Value = _LocalValues.TryGetValue(variable.Name, out var value) ? value : null });
        }

        protected WriteResult WriteLocal(VariableDefinition variable, DataValue value)
        {
            lock (_LocalValues) _LocalValues[variable.Name] = value?.Value;
            return new WriteResult(variable.Name, StatusCode.Good, null);
        }

        public bool IsFeatureSetMatch(string includeIf)
        {
            // The package defines no features: only an empty condition matches.
            return string.IsNullOrEmpty(includeIf);
        }

        /// <summary>The value as its formatter shows it: a formatter named after an enumeration of the package gives
        /// the text of the entry of that value; any other gives a number in the display format, else the value.</summary>
        public string GetFormattedText(string formatter, string value, string displayFormat)
        {
            var entry = FDADeviceConfiguration?.GetEnumeration(formatter)?.GetItemMatchingValue(value);
            if (entry != null) return ResourceProvider.GetString(entry.Label);
            if (!string.IsNullOrEmpty(displayFormat) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                return number.ToString(displayFormat, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The value converted to the variable's data type, or null with the reason.</summary>
        protected static DataValue Convert(VariableDefinition variable, object value, out string error)
        {
            error = null;
            var raw = value is DataValue dataValue ? dataValue.Value : value;
            try
            {
                return DataValue.GetDataValue(DPIUtility.GetDataType(variable.DataType), raw);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                error = $"The value '{raw}' cannot be held by {variable.Name} ({variable.DataType})";
                return null;
            }
        }

        internal static ReadResult Good(string name, DataValue value)
        {
            return new ReadResult { Name = name, Value = value, StatusCode = StatusCode.Good, ServerTimestamp = DateTime.Now, SourceTimestamp = DateTime.Now };
        }

        internal static ReadResult BadRead(string name, StatusCode code, string text)
        {
            return new ReadResult { Name = name, StatusCode = code, DiagnosticInfo = Diagnostic(text), ServerTimestamp = DateTime.Now, SourceTimestamp = DateTime.Now };
        }

        internal static WriteResult BadWrite(string name, StatusCode code, string text)
        {
            return new WriteResult(name, code, Diagnostic(text));
        }

        private static DiagnosticInformation Diagnostic(string text)
        {
            return new DiagnosticInformation(new LocalizedText(CultureInfo.CurrentCulture.Name, text));
        }

        public virtual void Dispose() { }
    }

    /// <summary>An operation of the device; signalled after its callbacks have run.</summary>
    internal class DeviceOperation : IAsyncResult
    {
        private readonly ManualResetEvent _Done = new ManualResetEvent(false);

        private DeviceOperation(object asyncState) { AsyncState = asyncState; }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => _Done;
        public bool CompletedSynchronously => false;
        public bool IsCompleted => _Done.WaitOne(0);
        public volatile bool Cancelled;
        public bool Result;

        public static DeviceOperation Run(Action<DeviceOperation> work, AsyncCallback callback, object asyncState)
        {
            var operation = new DeviceOperation(asyncState);
            new Thread(() =>
            {
                try { work(operation); }
                catch (Exception) { operation.Result = false; } // a caller's callback failed: the operation still ends
                finally
                {
                    operation._Done.Set();
                    callback?.Invoke(operation);
                }
            }) { IsBackground = true }.Start();
            return operation;
        }
    }

    internal class ServerDevice : PackageDevice, IServerDevice
    {
        private readonly IOfflineCommunicationChannel _OfflineChannel;
        private IOnlineCommunicationChannel _OnlineChannel;

        public ServerDevice(DevicePackage package, uint languageId, IOfflineCommunicationChannel offlineChannel) : base(package, languageId)
        {
            _OfflineChannel = offlineChannel;
        }

        public DeviceContainer Container { get; } = new DeviceContainer();
        public FeatureManager FeatureManager { get; } = new FeatureManager();
        public FormatterManager FormatterManager { get; } = new FormatterManager();

        /// <summary>The offline channel registered in the container, else the one the device was created with.</summary>
        private IOfflineCommunicationChannel OfflineChannel => Container.Resolve<ICommunicationChannel>() as IOfflineCommunicationChannel ?? _OfflineChannel;

        public bool EnableCommunication(IOnlineCommunicationChannel channel)
        {
            _OnlineChannel = channel;
            return channel != null;
        }

        public bool DisableCommunication()
        {
            _OnlineChannel = null;
            return true;
        }

        private bool IsOnline(OperationContext context)
        {
            switch (context?.OperationMode ?? OperationMode.Auto)
            {
                case OperationMode.Offline:
                case OperationMode.AdvancedOffline: return false;
                case OperationMode.Auto:
                case OperationMode.Normal: return _OnlineChannel != null;
                default: return true;
            }
        }

        public IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback readCallback, AsyncCallback callback, object asyncState)
        {
            bool online = IsOnline(context);
            return DeviceOperation.Run(_ => readCallback?.Invoke(new DpiList<ReadResult>(itemsToRead.Select(item => ReadItem(item.Name, online)))), callback, asyncState);
        }

        public IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback writeCallback, AsyncCallback callback, object asyncState)
        {
            bool online = IsOnline(context);
            return DeviceOperation.Run(_ => writeCallback?.Invoke(new DpiList<WriteResult>(itemsToWrite.Select(item => WriteItem(item.Name, item.Value, online)))), callback, asyncState);
        }

        private ReadResult ReadItem(string name, bool online)
        {
            var variable = FDADeviceConfiguration.GetVariableDefinition(name);
            if (variable == null) return BadRead(name, StatusCode.BadNotFound, $"{name} is not a variable of the device");
            if (IsLocal(variable)) return ReadLocal(variable);
            if (!online)
                return OfflineChannel.EndRead(OfflineChannel.BeginRead(new ReadSpecifier(name), null, null))
                       ?? BadRead(name, StatusCode.BadNotFound, $"{name} has no offline value");
            var response = Transact(HartCommands.ReadVariable, IdBytes(variable), out string error);
            if (response == null) return BadRead(name, StatusCode.BadCommunicationError, error);
            try
            {
                return Good(name, new DataValue { Value = HartValueCodec.Decode(DPIUtility.GetDataType(variable.DataType), response.CommunicationData) });
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
            {
                return BadRead(name, StatusCode.BadCommunicationError, $"The device's answer for {name} is not a {variable.DataType}");
            }
        }

        private WriteResult WriteItem(string name, DataValue value, bool online)
        {
            var variable = FDADeviceConfiguration.GetVariableDefinition(name);
            if (variable == null) return BadWrite(name, StatusCode.BadNotFound, $"{name} is not a variable of the device");
            var converted = Convert(variable, value, out string error);
            if (converted?.Value == null) return BadWrite(name, StatusCode.BadTypeMismatch, error ?? $"No value was given for {name}");
            if (IsLocal(variable)) return WriteLocal(variable, converted);
            if (!online)
                return OfflineChannel.EndWrite(OfflineChannel.BeginWrite(new WriteSpecifier(name, converted), null, null))
                       ?? BadWrite(name, StatusCode.BadNotFound, $"{name} could not be written offline");
            var data = IdBytes(variable).Concat(HartValueCodec.Encode(DPIUtility.GetDataType(variable.DataType), converted.Value)).ToArray();
            return Transact(HartCommands.WriteVariable, data, out error) == null
                ? BadWrite(name, StatusCode.BadCommunicationError, error)
                : new WriteResult(name, StatusCode.Good, null);
        }

        private static byte[] IdBytes(VariableDefinition variable)
        {
            return new[] { (byte)(variable.Id >> 8), (byte)variable.Id };
        }

        /// <summary>One HART transaction through the online channel; null with the reason when it fails.</summary>
        private HartTransactionResponse Transact(byte command, byte[] data, out string error)
        {
            var channel = _OnlineChannel;
            if (channel == null)
            {
                error = "The device is not connected";
                return null;
            }
            var request = new HartTransactionRequest { Id = Guid.NewGuid(), CommandNumber = command, CommunicationData = data };
            var pending = channel.BeginTransaction(request, null, null);
            var response = pending == null ? null : channel.EndTransaction(pending) as HartTransactionResponse;
            if (response == null || (response.ErrorInformation?.Error ?? false))
            {
                error = $"No answer from the device to command {command}";
                return null;
            }
            if (response.Status != null && response.Status.CommandStatus != 0)
            {
                error = $"The device answered command {command} with status {response.Status.CommandStatus}";
                return null;
            }
            error = null;
            return response;
        }

        public IAsyncResult BeginUpload(Guid transactionId, Action<ProgressInfo> progress, Action<AbortMessage> abort, Action<string> error, AsyncCallback callback, object asyncState)
        {
            return Transfer(transactionId, true, progress, abort, error, callback, asyncState);
        }

        public bool EndUpload(IAsyncResult asyncResult)
        {
            return EndTransfer(asyncResult, "Upload");
        }

        public IAsyncResult BeginDownload(Guid transactionId, Action<ProgressInfo> progress, Action<AbortMessage> abort, Action<string> error, AsyncCallback callback, object asyncState)
        {
            return Transfer(transactionId, false, progress, abort, error, callback, asyncState);
        }

        public bool EndDownload(IAsyncResult asyncResult)
        {
            return EndTransfer(asyncResult, "Download");
        }

        public void CancelUploadDownload(IAsyncResult asyncResult)
        {
            if (asyncResult is DeviceOperation operation) operation.Cancelled = true;
        }

        /// <summary>Copies every upload item from the device to the data set (upload) or back (download).</summary>
        private IAsyncResult Transfer(Guid transactionId, bool upload, Action<ProgressInfo> progress, Action<AbortMessage> abort, Action<string> error, AsyncCallback callback, object asyncState)
        {
            return DeviceOperation.Run(operation =>
            {
                var items = FDADeviceConfiguration.UploadItems;
                operation.Result = true;
                for (int i = 0; i < items.Count; i++)
                {
                    if (operation.Cancelled)
                    {
                        abort?.Invoke(new AbortMessage { Details = (upload ? "Upload" : "Download") + " cancelled" });
                        return;
                    }
                    var read = ReadItem(items[i], upload);
                    var diagnostic = read.IsStatusGood() ? WriteItem(items[i], read.Value, !upload).DiagnosticInfo : read.DiagnosticInfo;
                    if (diagnostic != null)
                    {
                        operation.Result = false;
                        error?.Invoke(diagnostic.ErrorText?.Text);
                    }
                    progress?.Invoke(new ProgressInfo { PercentComplete = (short)((i + 1) * 100 / items.Count), TransactionId = transactionId, Message = items[i] });
                }
            }, callback, asyncState);
        }

        private static bool EndTransfer(IAsyncResult asyncResult, string what)
        {
            var operation = (DeviceOperation)asyncResult;
            operation.AsyncWaitHandle.WaitOne();
            if (operation.Cancelled) throw new DpiAsyncOperationCancelledException(what + " cancelled");
            return operation.Result;
        }
    }
}
