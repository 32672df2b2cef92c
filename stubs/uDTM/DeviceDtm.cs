// Stand-in for the uDTM framework's device DTM base (uDTMBase.DeviceDtm): the DTM the frame talks to.
// It calls the device DTM's overrides in their natural order, turns the frame's requests into calls of
// the business-object model, passes HART transactions to the frame's channel and keeps the instance
// data set that the frame saves and loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jigfdt.Fdt100;
using StatusCode = uDPI.DataTypes.StatusCode;
using uDPI.Common;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.DtmCommunication;
using uDTM.Core;
using uDTM.DataTypes;
using OperationMode = uDTM.DataTypes.OperationMode;
using uDTMBase.DeviceDtm.DeviceModel;

namespace uDTMBase.DeviceDtm
{
    public enum Protocols { HART }

    public class FrameInfo
    {
        public string ReleaseVersion { get; set; } = "1.2.1";
        public string GetReleaseVersion() { return ReleaseVersion; }
    }

    public class ParentDtmInfo
    {
        public string SystemTag { get; set; }
    }

    /// <summary>The protocol-specific part of a device DTM.</summary>
    public class UDeviceDtmImpl
    {
        public UDeviceDtmImpl(Protocols protocol, ILogger log, UDeviceDtm2 owner)
        {
            Protocol = protocol;
            Owner = owner;
        }

        public Protocols Protocol { get; }
        public UDeviceDtm2 Owner { get; }

        /// <summary>The protocol's response document as a transaction response.</summary>
        public virtual TransactionResponse ReadResponse(string response)
        {
            using (var reader = new StringReader(response))
                return (TransactionResponse)new XmlSerializer(typeof(TransactionResponse)).Deserialize(reader);
        }
    }

    public abstract class UDeviceDtm2 : IDtm, IOnlineCommunication, IOfflineCommunication, IUDtmUIConnector
    {
        protected DtmInfo _DtmInfo = new DtmInfo();
        protected ILogger _Log;
        protected object _DtmEvents;
        protected Dictionary<string, IUDtmBOConnector> _ActivexMap = new Dictionary<string, IUDtmBOConnector>();
        protected FrameInfo _FrameInfo;
        protected ParentDtmInfo _ParentDtmnfo;
        protected IUDeviceDtmBOModel _DeviceModel;
        protected IFdtContainer _FdtContainer;
        protected object _Package;
        protected string _ChannelConfigurationFile;
        protected FdtDtmFunctions _DtmFunctions;
        protected UDeviceDtmImpl _DtmImpl;

        private IFdtCommunication _Channel;
        private readonly Dictionary<string, object> _DataSet = new Dictionary<string, object>();
        private readonly Dictionary<string, SynchronizationContext> _UiThreads = new Dictionary<string, SynchronizationContext>();
        private bool _Initialized;

        public bool IsOnline { get; private set; }
        public string SystemTag { get; private set; }

        #region Overrides of the device DTM

        protected abstract void InitializeLogger();
        protected abstract void InitializeDtmFunctions();
        protected abstract IUDeviceDtmBOModel CreateDeviceModel();
        protected abstract UDeviceDtmImpl GetProtocolSpecificDeviceDtmImpln(Protocols protocol);
        protected abstract string GetDeviceIdentificationData(string protocolId);

        #endregion

        #region Frame requests

        public virtual bool SetEnvironment(string systemTag, IFdtContainer container)
        {
            SystemTag = systemTag;
            _DtmInfo.Name = systemTag;
            _FdtContainer = container;
            _DtmEvents = container;
            _FrameInfo = new FrameInfo();
            _ParentDtmnfo = new ParentDtmInfo();
            _DtmInfo.StateMachine = DTMState.Created;
            InitializeLogger();
            InitializeDtmFunctions();
            _DeviceModel = CreateDeviceModel();
            _DtmImpl = GetProtocolSpecificDeviceDtmImpln(Protocols.HART);
            return _DeviceModel != null && _DtmImpl != null;
        }

        /// <summary>A new instance: the device model is initialized with an empty data set.</summary>
        public virtual bool InitNew(string deviceType)
        {
            _DataSet.Clear();
            return Initialize();
        }

        /// <summary>A saved instance: the data set comes from the saved document.</summary>
        public virtual bool Load(string xml)
        {
            XDocument document;
            try { document = XDocument.Parse(xml); }
            catch (System.Xml.XmlException) { return false; }
            lock (_DataSet)
            {
                _DataSet.Clear();
                foreach (var item in document.Root.Elements("Item"))
                    _DataSet[(string)item.Attribute("name")] = (string)item.Attribute("value");
            }
            return _Initialized || Initialize();
        }

        /// <summary>The instance data set as a document.</summary>
        public virtual string Save()
        {
            lock (_DataSet)
            {
                var root = new XElement("DtmInstanceData", new XAttribute("systemTag", SystemTag ?? string.Empty),
                    _DataSet.OrderBy(e => e.Key, StringComparer.Ordinal).Select(e => new XElement("Item", new XAttribute("name", e.Key), new XAttribute("value", Text(e.Value)))));
                return new XDocument(root).ToString();
            }
        }

        private bool Initialize()
        {
            var result = _DeviceModel.BeginInitialize(SystemTag, null, null);
            _Initialized = _DeviceModel.EndInitialize(result);
            if (_Initialized) _DtmInfo.StateMachine = DTMState.Configured;
            return _Initialized;
        }

        public virtual bool SetCommunication(IFdtCommunication channel)
        {
            _Channel = channel;
            return true;
        }

        public virtual string GetFunctions(string operationState)
        {
            return _DtmFunctions?.ToString();
        }

        public virtual string GetDeviceIdentificationInformation(string protocolId)
        {
            return GetDeviceIdentificationData(protocolId);
        }

        /// <summary>Goes online: enables the communication, then validates the connected device.</summary>
        public virtual bool Connect()
        {
            if (IsOnline) return true;
            if (_Channel == null)
            {
                ReportError("No communication channel is set");
                return false;
            }
            if (!_DeviceModel.EndEnableCommunication(_DeviceModel.BeginEnableCommunication(null, null)))
                return false;
            if (!Validate())
            {
                _DeviceModel.EndDisableCommunication(_DeviceModel.BeginDisableCommunication(null, null));
                return false;
            }
            SetOnline(true);
            return true;
        }

        public virtual bool Validate()
        {
            var result = _DeviceModel.BeginValidateDevice(Guid.NewGuid(), ReportError, null, null);
            return result != null && _DeviceModel.EndValidateDevice(result);
        }

        public virtual bool Disconnect()
        {
            if (!IsOnline) return true;
            if (!PrepareToReleaseCommunication()) return false;
            _DeviceModel.EndDisableCommunication(_DeviceModel.BeginDisableCommunication(null, null));
            SetOnline(false);
            return true;
        }

        private void SetOnline(bool online)
        {
            IsOnline = online;
            _DtmInfo.StateMachine = online ? DTMState.Online : DTMState.Configured;
            (_DtmEvents as IDtmEvents)?.OnOnlineStateChanged(SystemTag, online);
            NotifyDtmEvent(EventTypes.OnlineStateChanged, online.ToString());
        }

        /// <summary>The frame's language changed: the open user interfaces follow it.</summary>
        public virtual bool SetLanguage(uint languageId)
        {
            _DtmInfo.LanguageID = languageId;
            return NotifyDtmEvent(EventTypes.LanguageChanged, languageId.ToString());
        }

        public virtual string GetDeviceStatus()
        {
            var result = _DeviceModel.BeginGetDeviceStatus(null, null);
            return result == null ? null : _DeviceModel.EndGetDeviceStatus(result)?.ToString();
        }

        /// <summary>Reads every upload item from the device into the data set.</summary>
        public virtual bool Upload()
        {
            bool result = Transfer(_DeviceModel.BeginUploadRequest(Guid.NewGuid(), Progress, Abort, ReportError, null, null), _DeviceModel.EndUploadRequest);
            NotifyDtmEvent(EventTypes.OnUploadFinished, result.ToString());
            return result;
        }

        /// <summary>Writes the data set's upload items to the device.</summary>
        public virtual bool Download()
        {
            return Transfer(_DeviceModel.BeginDownloadRequest(Guid.NewGuid(), Progress, Abort, ReportError, null, null), _DeviceModel.EndDownloadRequest);
        }

        private IAsyncResult _Transfer;

        private bool Transfer(IAsyncResult transfer, Func<IAsyncResult, bool> end)
        {
            if (transfer == null) return false;
            _Transfer = transfer;
            try { return end(transfer); }
            finally { _Transfer = null; }
        }

        /// <summary>Cancels the running upload or download.</summary>
        public virtual void CancelTransfer()
        {
            var transfer = _Transfer;
            if (transfer != null) _DeviceModel.CancelUploadDownloadOperation(transfer);
        }

        public virtual string Compare()
        {
            var result = _DeviceModel.BeginOnlineCompare(Progress, Abort, null, null);
            return result == null ? null : _DeviceModel.EndOnlineCompare(result)?.ToString();
        }

        public virtual string GetParameters(string applicationDomain)
        {
            var result = _DeviceModel.BeginGetParameters(applicationDomain, null, null);
            return result == null ? null : _DeviceModel.EndGetParameters(result)?.ToString();
        }

        public virtual bool SetParameters(string dtmVariables)
        {
            var variables = Serializer<DtmVariables>.Deserialize(dtmVariables);
            if (variables == null)
            {
                ReportError("Not a parameter document");
                return false;
            }
            var result = _DeviceModel.BeginSetParameters(variables, ReportError, null, null);
            return result != null && _DeviceModel.EndSetParameters(result);
        }

        /// <summary>The documentation of a function: its print definition's values, online or from the data set.</summary>
        public virtual string Print(int functionId)
        {
            var result = _DeviceModel.BeginPrint(functionId, IsOnline ? OperationMode.Online : OperationMode.Offline, Progress, Abort, ReportError, null, null);
            return result == null ? null : _DeviceModel.EndPrint(result)?.ToString();
        }

        /// <summary>The single data items: of the device when online, of the instance when not.</summary>
        public virtual string GetItemList()
        {
            bool online = IsOnline;
            var result = online ? _DeviceModel.BeginGetSingleDeviceDataItemList(null, null) : _DeviceModel.BeginGetSingleInstanceItemList(null, null);
            var list = result == null ? null : online ? _DeviceModel.EndGetSingleDeviceDataItemList(result) : _DeviceModel.EndGetSingleInstanceItemList(result);
            return list?.ToString();
        }

        public virtual string ReadItems(string dtmItemSelectionList)
        {
            var selection = Serializer<DtmItemSelectionList>.Deserialize(dtmItemSelectionList);
            if (selection == null) return null;
            bool online = IsOnline;
            var result = online ? _DeviceModel.BeginSingleDeviceDataRead(selection, null, null) : _DeviceModel.BeginSingleInstanceRead(selection, null, null);
            var items = result == null ? null : online ? _DeviceModel.EndSingleDeviceDataRead(result) : _DeviceModel.EndSingleInstanceRead(result);
            return items?.ToString();
        }

        public virtual string WriteItems(string dtmItemList)
        {
            var list = Serializer<DtmItemList>.Deserialize(dtmItemList);
            if (list == null) return null;
            bool online = IsOnline;
            var mode = online ? OperationMode.Online : OperationMode.Offline;
            var result = online ? _DeviceModel.BeginSingleDeviceDataWrite(mode, list, null, null) : _DeviceModel.BeginSingleInstanceWrite(mode, list, null, null);
            var items = result == null ? null : online ? _DeviceModel.EndSingleDeviceDataWrite(result) : _DeviceModel.EndSingleInstanceWrite(result);
            return items?.ToString();
        }

        private void Progress(ProgressInfo progress)
        {
            (_DtmEvents as IDtmEvents)?.OnProgress(SystemTag, progress.PercentComplete, progress.Message, true);
        }

        private void Abort(AbortMessage message)
        {
            ReportError(message.Details);
        }

        public virtual bool PrepareToRelease()
        {
            return true;
        }

        public virtual bool PrepareToReleaseCommunication()
        {
            return true;
        }

        /// <summary>Passes an event to the open user interfaces, each on the thread that opened it, as the frame's
        /// apartment marshals a call to an open control; true when none objects.</summary>
        public bool NotifyDtmEvent(EventTypes eventType, string eventArg)
        {
            List<(IUDtmBOConnector Connector, SynchronizationContext UiThread)> connectors;
            lock (_ActivexMap) connectors = _ActivexMap.Select(e => (e.Value, _UiThreads[e.Key])).ToList();
            bool accepted = true;
            foreach (var (connector, uiThread) in connectors)
            {
                bool result = false;
                SendOrPostCallback notify = _ => result = connector.NotifyDtmEvent(eventType, eventArg);
                if (uiThread == null) notify(null);
                else uiThread.Send(notify, null);
                accepted &= result;
            }
            return accepted;
        }

        protected void ReportError(string message)
        {
            _Log?.Error(message);
            (_DtmEvents as IDtmEvents)?.OnErrorMessage(SystemTag, message);
        }

        #endregion

        #region IUDtmUIConnector

        /// <summary>The ProgId of the user interface that shows a function; null when the function has none.</summary>
        public virtual string GetActiveXProgId(string functionCall)
        {
            return FindFunction(functionCall)?.HasGUI == BooleanType.True ? _DtmInfo.ActivexProgId : null;
        }

        /// <summary>Records an opened user interface and tells it the menu of the invoked function.</summary>
        public string OnActiveXInit(string invokeId, string functionCall, IUDtmBOConnector boConnector, out IFdtContainer fdtContainer, out int mode)
        {
            lock (_ActivexMap)
            {
                _ActivexMap[invokeId] = boConnector;
                _UiThreads[invokeId] = SynchronizationContext.Current;
            }
            fdtContainer = _FdtContainer;
            mode = (int)(IsOnline ? uDPI.Common.OperationMode.Online : uDPI.Common.OperationMode.Offline);
            return FindFunction(functionCall)?.Name;
        }

        public void OnActiveXRelease(string invokeId)
        {
            lock (_ActivexMap)
            {
                _ActivexMap.Remove(invokeId);
                _UiThreads.Remove(invokeId);
            }
        }

        /// <summary>The function a function call names: its id, alone or as the functionId attribute of a document.</summary>
        private Function FindFunction(string functionCall)
        {
            string id = functionCall?.Trim();
            if (id != null && id.StartsWith("<"))
            {
                try { id = XDocument.Parse(id).Descendants().Select(e => (string)e.Attribute("functionId")).FirstOrDefault(v => v != null); }
                catch (System.Xml.XmlException) { return null; }
            }
            if (!int.TryParse(id, out int functionId) || _DtmFunctions?.Functions == null) return null;
            var functions = _DtmFunctions.Functions;
            return (functions.FunctionList ?? new List<Function>())
                .Concat((functions.StandardFunctionsList ?? new List<StandardFunctions>()).SelectMany(f => f.FunctionList))
                .FirstOrDefault(f => f.FunctionId == functionId);
        }

        public string GetDtmInfo()
        {
            return Serializer<DtmInfo>.Serialize(_DtmInfo, null);
        }

        public string ShowUserDialog(string userMessage)
        {
            return (_DtmEvents as IFdtDialog)?.UserDialog(SystemTag, userMessage);
        }

        public void DisplayProgressBar(short percent, string message, bool isShow)
        {
            (_DtmEvents as IDtmEvents)?.OnProgress(SystemTag, percent, message, isShow);
        }

        public void LogAuditTrailEvent(string auditTrailEvent)
        {
            (_DtmEvents as IDtmAuditTrailEvents)?.OnAuditTrailEvent(SystemTag, auditTrailEvent);
        }

        public void Read(string operationContext, string readSpecifiers, ref string readResults)
        {
            var result = _DeviceModel.BeginRead(operationContext, readSpecifiers, null, null);
            readResults = result == null ? string.Empty : _DeviceModel.EndRead(result);
        }

        public void Write(string operationContext, string writeSpecifiers, ref string writeResults)
        {
            var result = _DeviceModel.BeginWrite(operationContext, writeSpecifiers, null, null);
            writeResults = result == null ? string.Empty : _DeviceModel.EndWrite(result);
        }

        #endregion

        #region IOnlineCommunication: HART transactions through the frame's channel

        public IAsyncResult BeginTransaction(TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState)
        {
            Func<TransactionResponse> invoker = () => Transaction(transactionRequest);
            return invoker.BeginInvoke(asyncCallback, invoker);
        }

        public TransactionResponse EndTransaction(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<TransactionResponse>).EndInvoke(asyncResult);
        }

        public void CancelTransaction(IAsyncResult asyncResult)
        {
        }

        private TransactionResponse Transaction(TransactionRequest request)
        {
            if (_Channel == null) return null;
            string response = _Channel.TransactionRequest(request.ToString());
            return string.IsNullOrEmpty(response) ? null : _DtmImpl.ReadResponse(response);
        }

        #endregion

        #region IOfflineCommunication: the instance data set

        public IAsyncResult BeginRead(ReadSpecifier readSpecifier, AsyncCallback asyncCallback, object asyncState)
        {
            Func<ReadResult> invoker = () =>
            {
                lock (_DataSet)
                {
                    if (_DataSet.TryGetValue(readSpecifier.Name, out var value))
                        return new ReadResult { Name = readSpecifier.Name, Value = value, StatusCode = StatusCode.Good, ServerTimestamp = DateTime.Now, SourceTimestamp = DateTime.Now };
                }
                return new ReadResult
                {
                    Name = readSpecifier.Name,
                    StatusCode = StatusCode.BadNotFound,
                    DiagnosticInfo = new DiagnosticInfo { ErrorText = new LocalizedText { Locale = "en", Text = $"{readSpecifier.Name} has no value in the data set" } },
                    ServerTimestamp = DateTime.Now,
                    SourceTimestamp = DateTime.Now
                };
            };
            return invoker.BeginInvoke(asyncCallback, invoker);
        }

        public ReadResult EndRead(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<ReadResult>).EndInvoke(asyncResult);
        }

        public IAsyncResult BeginWrite(WriteSpecifier writeSpecifier, AsyncCallback asyncCallback, object asyncState)
        {
            Func<WriteResult> invoker = () =>
            {
                lock (_DataSet) _DataSet[writeSpecifier.Name] = writeSpecifier.Value;
                return new WriteResult { Name = writeSpecifier.Name, ResultCode = StatusCode.Good };
            };
            return invoker.BeginInvoke(asyncCallback, invoker);
        }

        public WriteResult EndWrite(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<WriteResult>).EndInvoke(asyncResult);
        }

        private static string Text(object value)
        {
            if (value is DateTime time) return time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
        }

        #endregion
    }
}
