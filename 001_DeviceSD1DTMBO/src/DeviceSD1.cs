/*
 * Exposes a HART device DTM as a COM class and adapts its communication objects to the uDPI
 * channel interfaces. DeviceSD1 takes its identity from its own assembly location and Guid
 * attribute, writes COM category keys on registration, builds the online and offline function menu
 * tree, creates the HART implementation and describes the single device identity it supports.
 * Extension converts HART transaction requests and responses between the uDPI and uDTM data
 * contracts, and maps data type names to FdtDataType values. OfflineCommunicationChannel forwards
 * reads and writes to an offline communication object and converts the results back. Its Device
 * property must be set before a read can return a result. OnlineCommunicationChannel runs enable
 * and disable on a delegate and forwards transactions through Extension. Both channels drop their
 * references when disposed, after which most calls yield null.
 */
using DeviceSD1.DTMBO.DeviceModel;
using Jigfdt.Fdt100;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.Utils;
using uDTM.DataTypes;
using uDTM.Hart;
using uDTMBase.DataContracts;
using uDTMBase.DeviceDtm;
using uDTMBase.DeviceDtm.DeviceModel;
using uDTMBase.Utility;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace DeviceSD1.DTMBO
{
    /// <summary>
    /// The Guid attribute also supplies the device type ID through typeof(DeviceSD1).GUID in the
    /// constructor, so changing it changes both the COM class id and the DtmDevTypeID.
    /// </summary>
    [ComVisible(true)]
    [Guid("26ba55f6-b540-4746-9bc5-89eee76bcb5c")]
    [ProgId("TalvoTix-DeviceSD1.BO.V10")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeviceSD1 : UDeviceDtm2
    {
        #region Constructor

        /// <summary>
        /// Fills _DtmInfo with the directory and file name of the executing assembly and the ProgId
        /// of the UI component. InitializeLogger and CreateDeviceModel both read _DtmInfo.Path
        /// later, so they depend on this having run.
        /// </summary>
        public DeviceSD1()
        {
            string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            _DtmInfo.Path = Path.GetDirectoryName(path);
            _DtmInfo.AssemblyName = Path.GetFileName(path);
            _DtmInfo.ActivexProgId = "TalvoTix-DeviceSD1.UI.V10";
            _DtmInfo.DtmDevTypeID = typeof(DeviceSD1).GUID.ToString();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the logging configuration from logConfig.xml in the assembly directory set by the
        /// constructor, and passes the user's local application data folder to the logger alongside
        /// it.
        /// </summary>
        protected override void InitializeLogger()
        {
            string csidlLocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            string logFilePath = Path.Combine(_DtmInfo.Path, "logConfig.xml");
            _Log = new uDTM.Common.Logger("SD-1 HART DTM", csidlLocalApplicationData, logFilePath);
        }

        /// <summary>
        /// Asks the frame to close every ActiveX control recorded in _ActivexMap before running the
        /// base release. It returns false without calling the base when _DtmEvents is null or does
        /// not implement IFdtActiveX. A failed close for one invoke ID is logged, but the loop
        /// continues and the result still comes from the base method.
        /// </summary>
        public override bool PrepareToRelease()
        {
            if (_DtmEvents == null)
            {
                _Log.Error("DeviceSD1::PrepareToRelease : DtmEvents is NULL. Not able to close the ActiveX control.");
                return false;
            }
            IFdtActiveX fdtActiveX = _DtmEvents as IFdtActiveX;
            if (fdtActiveX == null)
            {
                _Log.Error("DeviceSD1::PrepareToRelease : IFdtActiveX is NULL. Not able to close the ActiveX control.");
                return false;
            }
            // The keys are copied to a list first, so the loop walks a snapshot rather than the
            // live map.
            _ActivexMap.Keys.ToList().ForEach(invokeId =>
            {
                if (!fdtActiveX.CloseActiveXControlRequest(invokeId))
                {
                    _Log.Error($"DeviceSD1::PrepareToRelease: CloseActiveXControlRequest failed for : {invokeId}");
                }
            });

            return base.PrepareToRelease();
        }

        /// <summary>
        /// Sends the UI component a PrepareToReleaseCommunication event carrying "True". If the
        /// notification returns false, the release is vetoed and the base method is never reached.
        /// </summary>
        public override bool PrepareToReleaseCommunication()
        {
            if (!NotifyDtmEvent(uDTM.DataTypes.EventTypes.PrepareToReleaseCommunication, true.ToString()))
            {
                _Log.Error("DeviceSD1::PrepareToReleaseCommunication:Failed to release communication, UI Component rejects the release communication");
                return false;
            }

            return base.PrepareToReleaseCommunication();
        }

        /// <summary>
        /// Runs at COM registration with the class key path, which starts with
        /// "HKEY_CLASSES_ROOT\". Stripping that prefix gives a path relative to
        /// Registry.ClassesRoot, where three category subkeys are created under Implemented
        /// Categories.
        /// </summary>
        [ComRegisterFunction]
        public static void ComRegister(string key)
        {
            StringBuilder keyName = new StringBuilder(key);
            keyName.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Opened writable. The Implemented Categories key must already exist, because
            // OpenSubKey returns null when it is missing.
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(keyName.ToString() + "\\Implemented Categories", true);

            // Each category subkey gets a default value, and each handle is closed before the
            // variable is reused for the next key.
            RegistryKey regTempKey = regKey.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            regTempKey.SetValue("", "FDT DTM");
            regTempKey.Close();

            regTempKey = regKey.CreateSubKey("{036D1491-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            regTempKey.SetValue("", "FDT DTM Device");
            regTempKey.Close();

            // The third subkey is named by the description of BusProtocols.HART, and its default
            // value is the enum name "HART".
            string subKeyName = EnumUtility.GetEnumDescription(BusProtocols.HART);
            regTempKey = regKey.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            regTempKey.SetValue("", BusProtocols.HART.ToString());
            regTempKey.Close();
        }

        /// <summary>
        /// Removes the whole class key tree, including the category subkeys written by ComRegister.
        /// </summary>
        [ComUnregisterFunction]
        public static void ComUnregister(string key)
        {
            StringBuilder keyName = new StringBuilder(key);
            keyName.Replace(@"HKEY_CLASSES_ROOT\", "");

            Registry.ClassesRoot.OpenSubKey(keyName.ToString(), true);

            Registry.ClassesRoot.DeleteSubKeyTree(keyName.ToString());
        }

        /// <summary>
        /// Only Protocols.HART produces an implementation; any other protocol returns null.
        /// Choosing HART also sets the channel configuration file name as a side effect.
        /// </summary>
        protected override UDeviceDtmImpl GetProtocolSpecificDeviceDtmImpln(Protocols protocol)
        {
            UDeviceDtmImpl uDeviceDtmImpln = null;
            if (protocol == Protocols.HART)
            {
                uDeviceDtmImpln = new UHartDeviceDtmImpln(_DtmInfo, _FrameInfo, _ParentDtmnfo, _DeviceModel, _FdtContainer, _Package, _Log, this);
                _ChannelConfigurationFile = "HartDtmChannels.xml";
            }
            return uDeviceDtmImpln;
        }

        /// <summary>
        /// Builds the function tree handed to the frame. The tree has an online group whose visible
        /// entry is 1231 and whose hidden entries are 100 to 102, an offline group whose visible
        /// entry is 1232 and whose hidden entry is 103, and a top-level About function with ID
        /// 1230. Two StandardFunction records link IDs 1231 and 1232 to their groups, and the same
        /// two IDs become the online and offline defaults at the end.
        /// </summary>
        protected override void InitializeDtmFunctions()
        {
            _DtmFunctions = new FdtDtmFunctions();
            Functions functionLists = new Functions()
            {
                Label = "External Functions",
                Name = "ExFuns1",
                Help = "Help text for External Functions 1"
            };
            List<Function> _contextFunctionList = new List<Function>();
            // Both StandardFunctions groups take the frame's release version, so _FrameInfo must
            // be set before this method runs.
            StandardFunctions onlineFunctionListNew = new StandardFunctions(_FrameInfo.GetReleaseVersion())
            {
                Name = "Configuration",
                Help = "Help text for Configuration",
                ApplicationId = new FdtApplicationId() { ApplicationId = FdtApplicationIds.EAM },
                Status = new uDTM.Common.DataContracts.Status() { Enabled = BooleanType.True },
                OperationMode = OperationMode.Online,
                FunctionList = new List<uDTM.Common.DataContracts.Function>()
                {new Function() { Label = "Parameterize", Name = "OnlineMenuGroup", Help = "Help text for Overview", HasGUI = BooleanType.True, FunctionId = 1231, Resizable = BooleanType.True,
                        Printable = BooleanType.False,
                        Status = new uDTM.Common.DataContracts.Status() { Toggle = BooleanType.True, Enabled = BooleanType.True },
                        OperationMode = OperationMode.Online }}
            };
            // Operate, Device Settings and Diagnostics all use Hidden = True. They sit in the
            // online group with IDs 100, 101 and 102 but are not shown as menu entries themselves.
            Function deviceOverview = new Function
            {
                Label = "Operate",
                Name = "Operate",
                Help = string.Empty,
                HasGUI = BooleanType.True,
                FunctionId = 100,
                Resizable = BooleanType.True,
                Printable = BooleanType.True,
                Status = new uDTM.Common.DataContracts.Status() { Toggle = BooleanType.True, Hidden = BooleanType.True },
                OperationMode = OperationMode.Online
            };
            Function deviceSettings = new Function
            {
                Label = "Device Settings",
                Name = "DeviceSettings",
                Help = string.Empty,
                HasGUI = BooleanType.True,
                FunctionId = 101,
                Resizable = BooleanType.True,
                Printable = BooleanType.True,
                Status = new uDTM.Common.DataContracts.Status() { Toggle = BooleanType.True, Hidden = BooleanType.True },
                OperationMode = OperationMode.Online
            };
            Function diagnostics = new Function
            {
                Label = "Diagnostics",
                Name = "Diagnostics",
                Help = string.Empty,
                HasGUI = BooleanType.True,
                FunctionId = 102,
                Resizable = BooleanType.True,
                Printable = BooleanType.True,
                Status = new uDTM.Common.DataContracts.Status() { Toggle = BooleanType.True, Hidden = BooleanType.True },
                OperationMode = OperationMode.Online
            };
            onlineFunctionListNew.FunctionList.Add(deviceOverview);
            onlineFunctionListNew.FunctionList.Add(deviceSettings);
            onlineFunctionListNew.FunctionList.Add(diagnostics);
            // Shares FunctionId 1231 and the name OnlineMenuGroup with the Parameterize entry
            // above and with OnlinedefaultFunctionId; keep all three in step.
            StandardFunction standardFunctionForOnline = new StandardFunction()
            {
                Name = "OnlineMenuGroup",
                Help = $" text for Configuration",
                FunctionId = 1231,
                PrintableStandardFunction = BooleanType.False,
                OperationMode = OperationMode.Online,
                Status = new Status() { Enabled = BooleanType.True },
                ApplicationId = new FdtApplicationId() { ApplicationId = FdtApplicationIds.EAM }
            };

            // The offline group uses the Configuration application ID and offline mode, while the
            // online group uses EAM and online mode.
            StandardFunctions offlineFunctionListNew = new StandardFunctions(_FrameInfo.GetReleaseVersion())
            {
                Name = "Configuration",
                Help = "Help text for Configuration",
                ApplicationId = new FdtApplicationId() { ApplicationId = FdtApplicationIds.Configuration },
                Status = new uDTM.Common.DataContracts.Status() { Enabled = BooleanType.True },
                OperationMode = OperationMode.Offline,
                FunctionList = new List<uDTM.Common.DataContracts.Function>()//offlinefunction
                {
                    new Function() { Label = "Offline", Name = "OfflineMenuGroup",
                        Help = $" text for Configuration",
                        HasGUI = BooleanType.True,
                        Resizable = BooleanType.True,
                        FunctionId = 1232,
                        Printable = BooleanType.False, OperationMode = OperationMode.Offline,
                        Status = new Status()
                        { Enabled = BooleanType.True } },
                }
            };

            // Reuses the name OfflineMenuGroup from the 1232 entry but has its own ID, 103, and is
            // hidden.
            Function DeviceOfflineInformation = new Function
            {
                Label = "Offline",
                Name = "OfflineMenuGroup",
                Help = string.Empty,
                HasGUI = BooleanType.True,
                FunctionId = 103,
                Printable = BooleanType.True,
                Status = new uDTM.Common.DataContracts.Status() { Toggle = BooleanType.False, Hidden = BooleanType.True },
                OperationMode = OperationMode.Online
            };
            offlineFunctionListNew.FunctionList.Add(DeviceOfflineInformation);
            // Mirrors the online record for the offline group: ID 1232, name OfflineMenuGroup,
            // Configuration application ID.
            StandardFunction standardFunctionForOffline = new StandardFunction()
            {
                Name = "OfflineMenuGroup",
                Help = $" text for Configuration",
                FunctionId = 1232,
                PrintableStandardFunction = BooleanType.False,
                OperationMode = OperationMode.Offline,
                Status = new Status() { Enabled = BooleanType.True },
                ApplicationId = new FdtApplicationId() { ApplicationId = FdtApplicationIds.Configuration }
            };
            // About is the only plain function at the top level, and it is the only one in
            // diagnostic mode.
            Function about = new Function
            {
                Name = "About",
                Label = "About",
                Help = $"Help text for About",
                HasGUI = BooleanType.True,
                FunctionId = 1230,
                Resizable = BooleanType.True,
                Printable = BooleanType.False,
                Status = new Status() { Enabled = BooleanType.True },
                OperationMode = OperationMode.Diagnostic
            };
            List<StandardFunction> standardFunctionList = new List<StandardFunction>();
            standardFunctionList.Add(standardFunctionForOnline);
            standardFunctionList.Add(standardFunctionForOffline);

            // The groups and records are placed in the Functions object; the order is offline
            // before online in StandardFunctionList and online before offline in
            // StandardFunctionsList.
            functionLists.FunctionList = new List<Function>();
            functionLists.FunctionList.Add(about);
            functionLists.StandardFunctionList = new List<StandardFunction>();
            functionLists.StandardFunctionList.Add(standardFunctionForOffline);
            functionLists.StandardFunctionList.Add(standardFunctionForOnline);
            functionLists.StandardFunctionsList = new List<StandardFunctions>();
            functionLists.StandardFunctionsList.Add(onlineFunctionListNew);
            functionLists.StandardFunctionsList.Add(offlineFunctionListNew);
            // These default IDs point at the two group entries built above: 1232 is the offline
            // default and 1231 the online default.
            _DtmFunctions.OfflinedefaultFunctionId = 1232;
            _DtmFunctions.OnlinedefaultFunctionId = 1231;
            _DtmFunctions.Functions = functionLists;
        }

        /// <summary>
        /// Passes this DTM in both of the first two arguments, together with the assembly directory
        /// set in the constructor.
        /// </summary>
        protected override IUDeviceDtmBOModel CreateDeviceModel()
        {
            return new DeviceDtmBOModel(this, this, _DtmInfo.Path,1033);
        }

        /// <summary>
        /// Returns a serialized HART identification with a single entry. Only BusCategory takes its
        /// value from protocolId, and it is used as given; the upper-cased form is used for the
        /// enum lookup. Every other field is a constant.
        /// </summary>
        protected override string GetDeviceIdentificationData(string protocolId)
        {
            string busCategory = string.Empty;
            var busProtocol = (BusProtocols)(uDTM.Common.EnumUtility.GetEnumFromDescription(protocolId.ToUpper(), typeof(BusProtocols)));
            var busProtocols = ProtocolUtility.GetProtocol(busProtocol);
            FDTHartDeviceIdentification fdtDeviceIdentification = new FDTHartDeviceIdentification();
            fdtDeviceIdentification.DeviceIdentifications = new HartDeviceIdentifications();
            fdtDeviceIdentification.DeviceIdentifications.BusCategory = protocolId;
            fdtDeviceIdentification.DeviceIdentifications.DeviceIdentification = new List<HartDeviceIdentification>();
            var deviceIdentification = new HartDeviceIdentification();

            deviceIdentification.IdDTMSupportLevel = "specificSupport";

            deviceIdentification.IdBusProtocol = new HartIdBusProtocol();
            deviceIdentification.IdBusProtocol.BusProtocol = busProtocolEnum.HART;

            deviceIdentification.IdBusProtocolVersion = new HartIdBusProtocolVersion();
            // The pattern matches a single character 5, 6 or 7 and is set alongside a fixed
            // universal command revision level of 7.
            deviceIdentification.IdBusProtocolVersion.UniversalCommandRevisionLevel = 7;
            deviceIdentification.IdBusProtocolVersion.HartRegExpr = new List<HartRegExpr> {
                        new HartRegExpr(){Match="[567]"}
                    };

            deviceIdentification.IdManufacturer = new HartIdManufacturer();
            // Manufacturer code and device type ID are fixed hexadecimal constants; software,
            // hardware and device command revisions below are all 0.
            deviceIdentification.IdManufacturer.ManufacturerIdentificationCode = 0xe1;

            deviceIdentification.IdTypeID = new HartIdTypeID();
            deviceIdentification.IdTypeID.DeviceTypeID = 0xb5;

            deviceIdentification.IdSoftwareRevision = new HartIdSoftwareRevision();
            deviceIdentification.IdSoftwareRevision.SoftwareRevision = 0;

            deviceIdentification.IdHardwareRevision = new HartIdHardwareRevision();
            deviceIdentification.IdHardwareRevision.HardwareRevision = 0;

            deviceIdentification.DeviceCommandRevisionLevel = new HartDeviceCommandRevisionLevel();
            deviceIdentification.DeviceCommandRevisionLevel.DeviceCommandRevisionLevel = 0;

            deviceIdentification.DeviceFlag = new HartDeviceFlag();
            // ".*" matches any device flag value.
            deviceIdentification.DeviceFlag.HartRegExpr = new List<HartRegExpr> {
                        new HartRegExpr(){Match=".*"}
                    };

            fdtDeviceIdentification.DeviceIdentifications.DeviceIdentification.Add(deviceIdentification);

            return fdtDeviceIdentification.ToString();
        }

        #endregion
    }
    /// <summary>
    /// Static conversion helpers. The two transaction mappers handle HART types only and return
    /// null for anything else.
    /// </summary>
    internal static class Extension
    {
        /// <summary>
        /// Maps the <seealso cref="TransactionRequest"/> to its equivalent <see cref="uDTM.Common.DataContracts.TransactionRequest"/>
        /// Only for the following objects will the transformation be successful;
        /// <seealso cref="HartTransactionRequest"/> 
        /// </summary>
        /// <param name="transactionRequest"></param>
        /// <returns></returns>
        internal static uDTM.Common.DataContracts.TransactionRequest ToDtmTransactionRequest(uDPI.DataTypes.Communication.TransactionRequest transactionRequest)
        {

            // A null request and a request that is not a uDPI HartTransactionRequest both yield
            // null. BeginTransaction treats that null as invalid input.
            if (transactionRequest == null)
            {
                return null;
            }

            var hartTransaction = transactionRequest as uDPI.DataTypes.Communication.HART.HartTransactionRequest;

            if (hartTransaction == null)
            {
                return null;
            }

            // Only Id, CommandNumber, CommunicationData and DeviceAddress are carried across to
            // the uDTM request.
            return new uDTM.Common.DataContracts.HartTransactionRequest
            {
                Id = hartTransaction.Id,
                CommandNumber = hartTransaction.CommandNumber,
                CommunicationData = hartTransaction.CommunicationData,
                DeviceAddress = hartTransaction.DeviceAddress
            };
        }

        /// <summary>
        /// Maps the <seealso cref="uDTM.Common.DataContracts.TransactionResponse"/> to its equivalent <see cref="TransactionResponse"/>
        /// Only for the following objects will the transformation be successful;
        /// <seealso cref="uDTM.Common.DataContracts.HartTransactionResponse"/>
        /// </summary>
        /// <param name="transactionResponse"></param>
        /// <returns></returns>
        internal static uDPI.DataTypes.Communication.TransactionResponse ToDpiTransactionResponse(uDTM.Common.DataContracts.TransactionResponse transactionResponse)
        {

            // A null response and a response that is not a uDTM HartTransactionResponse both yield
            // null.
            if (transactionResponse == null)
            {
                return null;
            }

            var hartTransaction = transactionResponse as uDTM.Common.DataContracts.HartTransactionResponse;

            if (hartTransaction == null)
            {
                return null;
            }

            // ErrorInformation is read without a null check, so a HART response passed here must
            // carry it.
            var commError = new uDPI.DataTypes.CommunicationError
            {
                Error = transactionResponse.ErrorInformation.Error,
                ErrorCode = transactionResponse.ErrorInformation.ErrorCode,
                ErrorDescriptor = transactionResponse.ErrorInformation.ErrorDescriptor
            };

            // A HartStatus is created even when the source Status is null, so the converted
            // response always has a Status, with default fields in that case.
            var hartStatus = new uDPI.DataTypes.Communication.HART.HartStatus();
            if (hartTransaction.Status != null)
            {
                hartStatus.CommandStatus = hartTransaction.Status.CommandStatus;
                hartStatus.CommunicationStatus = hartTransaction.Status.CommunicationStatus;
                hartStatus.DeviceStatus = hartTransaction.Status.DeviceStatus;
            }


            return new uDPI.DataTypes.Communication.HART.HartTransactionResponse
            {
                Id = transactionResponse.Id,
                BurstFrame = hartTransaction.BurstFrame,
                CommandNumber = hartTransaction.CommandNumber,
                CommunicationData = hartTransaction.CommunicationData,
                ErrorInformation = commError,
                ServiceError = hartTransaction.ServiceError,
                Status = hartStatus
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any unlisted name, including null, falls to
        /// INTEGER. For example, "UInt24" gives UNSIGNED, while "uint24" falls through to INTEGER.
        /// </summary>
        internal static FdtDataType GetFdtDataType(string dtmDataType)
        {
            switch (dtmDataType)
            {
                case "Bit":
                case "Bool":
                case "Byte":
                    return FdtDataType.BINARY;

                case "UInt8":
                case "UInt16":
                case "UInt32":
                case "UInt24":
                    return FdtDataType.UNSIGNED;

                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    return FdtDataType.INTEGER;

                case "Float":
                    return FdtDataType.FLOAT;

                case "Double":
                    return FdtDataType.DOUBLE;

                case "String":
                    return FdtDataType.STRING;

                case "Packed":
                    return FdtDataType.PACKED;

                case "Time_Value":
                case "Time":
                    return FdtDataType.TIME;

                case "Duration":
                    return FdtDataType.DURATION;

                case "Date":
                    return FdtDataType.DATE;

                case "Date_Time":
                    return FdtDataType.DATE_AND_TIME;

                // All four bit string widths collapse to BITFIELD, so the width is not kept.
                case "BitString8":
                case "BitString16":
                case "BitString32":
                case "BitString64":
                    return FdtDataType.BITFIELD;

                default:
                    return FdtDataType.INTEGER;
            }
        }
    }
    /// <summary>
    /// Adapts an offline communication object to the uDPI offline channel. Only read and write are
    /// supported; enable and disable throw NotSupportedException. Read results need Device, which
    /// is assigned after construction, to look up variable definitions.
    /// </summary>
    public class OfflineCommunicationChannel : uDPI.Communication.IOfflineCommunicationChannel, IDisposable
    {

        #region Private Members

        /// <summary>
        /// Offline communication object of the device DTM
        /// </summary>
        private uDTM.Common.DtmCommunication.IOfflineCommunication _OfflineCommunication;

        /// <summary>
        /// The initialized server device object
        /// </summary>
        private uDPI.Device.IServerDevice _Device;

        /// <summary>
        /// The logger object:  Should be assigned before calling any API
        /// </summary>
        private uDPI.Log.ILogger _Log;
        #endregion

        #region Public properties

        /// <summary>
        /// Must be assigned before EndRead can return anything other than null, because
        /// ToDpiReadResult resolves the variable's data type through Device.FDADeviceConfiguration.
        /// </summary>
        public uDPI.Device.IServerDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }
        #endregion

        #region Constructor

        public OfflineCommunicationChannel(uDTM.Common.DtmCommunication.IOfflineCommunication offlineCommunication, uDPI.Log.ILogger logger)
        {
            _OfflineCommunication = offlineCommunication;
            _Log = logger;
        }

        #endregion


        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only drops the two references. After disposal, BeginRead returns null through the
        /// null-conditional call and EndRead returns null.
        /// </summary>
        public void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Device = null;
                _OfflineCommunication = null;
            }

        }

        #endregion

        #region IOfflineCommunicationChannel implementation
        /// <summary>
        /// Offline channels have no connection to manage, so enable and disable both throw
        /// NotSupportedException.
        /// </summary>
        public IAsyncResult BeginDisableCommunication(uDPI.DataTypes.Communication.DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public uDPI.DataTypes.Communication.DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

        public IAsyncResult BeginEnableCommunication(uDPI.DataTypes.Communication.ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            throw new NotSupportedException();
        }

        public uDPI.DataTypes.Communication.ConnectResponse EndEnableCommunication(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null request returns a null IAsyncResult instead of throwing. Otherwise Name and Path
        /// are copied into a uDTM ReadSpecifier, and the call returns null when no offline
        /// communication object is held.
        /// </summary>
        public IAsyncResult BeginRead(uDPI.DataTypes.ReadSpecifier readRequest, AsyncCallback asyncCallback, object asyncState)
        {
            if (readRequest == null)
            {
                return null;
            }
            var readSpecifier = new uDTM.Common.DataContracts.ReadSpecifier(readRequest.Name, readRequest.Path);
            return _OfflineCommunication?.BeginRead(readSpecifier, asyncCallback, asyncState);

        }

        /// <summary>
        /// Returns null when the offline object is gone or returns no result; otherwise the result
        /// is converted to its typed uDPI form.
        /// </summary>
        public uDPI.DataTypes.ReadResult EndRead(IAsyncResult asyncResult)
        {
            uDTM.Common.DataContracts.ReadResult readResponse = _OfflineCommunication?.EndRead(asyncResult);
            if (readResponse == null)
            {
                return null;
            }

            return ToDpiReadResult(readResponse);
        }

        /// <summary>
        /// Passes writeRequest.Value.Value, the raw value inside the uDPI data value, so the
        /// request's Value must be non-null.
        /// </summary>
        public IAsyncResult BeginWrite(uDPI.DataTypes.WriteSpecifier writeRequest, AsyncCallback asyncCallback, object asyncState)
        {
            if (writeRequest == null)
            {
                return null;
            }

            var writeSpecifier = new uDTM.Common.DataContracts.WriteSpecifier(writeRequest.Name, writeRequest.Path, writeRequest.Value.Value);
            return _OfflineCommunication.BeginWrite(writeSpecifier, asyncCallback, asyncState);
        }

        /// <summary>
        /// A null write result from the offline object is returned as null; otherwise it goes
        /// through ToDpiWriteResult.
        /// </summary>
        public uDPI.DataTypes.WriteResult EndWrite(IAsyncResult asyncResult)
        {
            uDTM.Common.DataContracts.WriteResult writeResponse = _OfflineCommunication.EndWrite(asyncResult);

            if (writeResponse == null)
            {
                return null;
            }

            return ToDpiWriteResult(writeResponse);
        }

        #endregion

        #region Internal Members
        /// <summary>
        /// Maps the <seealso cref="ReadResult"/> to its equivalent <see cref="uDPI.DataTypes.ReadResult"/>
        /// </summary>
        /// <param name="readresponse"></param>
        /// <returns></returns>
        internal uDPI.DataTypes.ReadResult ToDpiReadResult(uDTM.Common.DataContracts.ReadResult readresponse)
        {
            if ((readresponse == null) || (_Device == null) || (_Device.FDADeviceConfiguration == null))
            {
                return null;
            }

            var variable = _Device.FDADeviceConfiguration.GetVariableDefinition(readresponse.Name);
            if (variable == null)
            {
                return null;
            }

            // The variable's DataType is converted by DPIUtility.GetDataType before
            // DataValue.GetDataValue builds the typed value from readresponse.Value.
            var dataValue = uDPI.DataTypes.DataValues.DataValue.GetDataValue(uDPI.Util.DPIUtility.GetDataType(variable.DataType), readresponse.Value);

            // DiagnosticInfo is always created; when the source has no error text, the locale and
            // text reach LocalizedText as null through the null-conditional chain.
            return new uDPI.DataTypes.ReadResult
            {
                Name = readresponse.Name,
                Value = dataValue,
                DiagnosticInfo = new uDPI.DataTypes.DiagnosticInformation(new uDPI.DataTypes.LocalizedText(readresponse.DiagnosticInfo?.ErrorText?.Locale, readresponse.DiagnosticInfo?.ErrorText?.Text)),
                ServerTimestamp = readresponse.ServerTimestamp,
                SourceTimestamp = readresponse.SourceTimestamp,
                StatusCode = readresponse.StatusCode
            };
        }

        /// <summary>
        /// Maps the <see cref="WriteResult"/> to its equivalent <see cref="uDPI.DataTypes.WriteResult"/>
        /// </summary>
        /// <param name="writeResponse"></param>
        /// <returns></returns>
        internal uDPI.DataTypes.WriteResult ToDpiWriteResult(uDTM.Common.DataContracts.WriteResult writeResponse)
        {

            if (writeResponse == null)
            {
                return null;
            }

            uDPI.DataTypes.DiagnosticInformation diagnosticInformation = null;
            if (writeResponse.DiagnosticInfo != null)
            {
                diagnosticInformation = new uDPI.DataTypes.DiagnosticInformation(new uDPI.DataTypes.LocalizedText(writeResponse.DiagnosticInfo.ErrorText.Locale, writeResponse.DiagnosticInfo.ErrorText.Text));
            }

            return new uDPI.DataTypes.WriteResult(writeResponse.Name, writeResponse.ResultCode, diagnosticInformation);
        }
        #endregion


    }
    /// <summary>
    /// Adapts an online communication object to the uDPI online channel. Enable and disable run a
    /// delegate asynchronously against the device given at construction. Transactions are converted
    /// through Extension and forwarded to the online communication object. Members are protected,
    /// so derived channels can reach the device, the communication object and the logger.
    /// </summary>
    public class OnlineCommunicationChannel : uDPI.Communication.IOnlineCommunicationChannel, IDisposable
    {
        #region Protected Members

        /// <summary>
        /// Online communication object of the device DTM
        /// </summary>
        protected uDTM.Common.DtmCommunication.IOnlineCommunication _OnlineCommunication;

        /// <summary>
        /// The initialized server device object
        /// </summary>
        protected uDPI.Device.IServerDevice _Device;

        /// <summary>
        /// The logger object:  Should be assigned before calling any API
        /// </summary>
        protected uDPI.Log.ILogger _Log;

        #endregion

        #region Constructor

        public OnlineCommunicationChannel(uDPI.Device.IServerDevice device, uDTM.Common.DtmCommunication.IOnlineCommunication onlineCommunication, uDPI.Log.ILogger logger)
        {
            _Device = device;
            _OnlineCommunication = onlineCommunication;
            _Log = logger;
        }

        #endregion

        #region IOnlineCommunicationChannel implementation


        /// <summary>
        /// Begin asynchronous method for enabling the communication of the device.
        /// </summary>
        /// <param name="connectRequest"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginEnableCommunication(uDPI.DataTypes.Communication.ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // Passes this channel to the device. A failed enable is only logged, and a
            // ConnectResponse is still returned, so the response alone does not show whether the
            // enable succeeded. A null Device gives a null response.
            Func<uDPI.DataTypes.Communication.ConnectResponse> invoker = () =>
            {

                if (_Device == null)
                {
                    return null;
                }
                if (!_Device.EnableCommunication(this))
                {
                    _Log.Error("OnlineCommunicationChannel::BeginEnableCommunication:Failed to enable the online device communication");
                }

                return new uDPI.DataTypes.Communication.ConnectResponse();
            };

            // The delegate itself is passed as the async state so that EndEnableCommunication can
            // recover it from AsyncState and call EndInvoke. As a result, the caller's asyncState
            // never appears in the IAsyncResult given to the callback.
            return invoker.BeginInvoke(asyncCallback, invoker);
        }

        public uDPI.DataTypes.Communication.ConnectResponse EndEnableCommunication(IAsyncResult asyncResult)
        {
            // Must receive the IAsyncResult from BeginEnableCommunication; any other state fails
            // the cast and yields a null delegate. EndInvoke rethrows any exception raised inside
            // the invoker.
            return (asyncResult.AsyncState as Func<uDPI.DataTypes.Communication.ConnectResponse>).EndInvoke(asyncResult);
        }

        /// <summary>
        /// Begin asynchronous method for disabling the communication of the device.
        /// </summary>
        /// <param name="disconnectRequest"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginDisableCommunication(uDPI.DataTypes.Communication.DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // Same delegate pattern as enable. A null Device, including after Dispose, completes
            // with a null response instead of a DisconnectResponse.
            Func<uDPI.DataTypes.Communication.DisconnectResponse> invoker = () =>
            {

                if (_Device == null)
                {
                    return null;
                }
                _Device.DisableCommunication();
                return new uDPI.DataTypes.Communication.DisconnectResponse();
            };

            return invoker.BeginInvoke(asyncCallback, invoker);
        }

        public uDPI.DataTypes.Communication.DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult)
        {
            // Must receive the IAsyncResult from BeginDisableCommunication, whose AsyncState holds
            // the delegate to end.
            return (asyncResult.AsyncState as Func<uDPI.DataTypes.Communication.DisconnectResponse>).EndInvoke(asyncResult);
        }


        /// <summary>
        /// Performs communication transaction with the device
        /// </summary>
        /// <param name="transactionRequest"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns><see cref="IAsyncResult"/></returns>
        public IAsyncResult BeginTransaction(uDPI.DataTypes.Communication.TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState)
        {
            var request = Extension.ToDtmTransactionRequest(transactionRequest);
            if (request == null)
            {
                _Log.Error("OnlineCommunicationChannel::BeginTransaction:Transaction failed, Input Argument is invalid");
                return null;
            }
            return _OnlineCommunication.BeginTransaction(request, asyncCallback, asyncState);
        }

        /// <summary>
        /// Returns the end reponse of the transacion .. otwerwise returns null if the operation fails
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public uDPI.DataTypes.Communication.TransactionResponse EndTransaction(IAsyncResult asyncResult)
        {
            var response = _OnlineCommunication.EndTransaction(asyncResult);
            if (response == null)
            {
                _Log.Error("OnlineCommunicationChannel::EndTransaction:Transaction failed, Response is null");
                return null;
            }
            return Extension.ToDpiTransactionResponse(response);
        }

        /// <summary>
        /// Forwards cancellation with the same IAsyncResult that BeginTransaction returned.
        /// </summary>
        public void CancelTransaction(IAsyncResult asyncResult)
        {
            _OnlineCommunication.CancelTransaction(asyncResult);
        }
        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only drops the device and communication references. After that, enable and disable
        /// complete with null responses because the delegates check _Device.
        /// </summary>
        public void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Device = null;
                _OnlineCommunication = null;
            }
        }

        #endregion
    }
}
