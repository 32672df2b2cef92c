/*
 * Reads the current values of a selected set of exported items from the device and returns them as
 * a DTM item list through the job's async result. Each selection id is mapped through the export
 * map to a device variable name and looked up in the device configuration. It is then read online,
 * one at a time, because the job waits on each read's handle before moving on. Read callbacks turn
 * the raw value into a variant: enum values become enumerator variables, and the item with id "0"
 * becomes a numeric status code. The job is completed when the item count reaches the selection
 * count, and again after the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.DataTypes;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;
using uDTM.Common;
using uDPI.Common;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDTM.Hart.Common.DataContracts;

namespace DeviceSD1.DTMBO.Jobs
{
    class JobReadDeviceInstanceParameters : Job
    {
        /// <summary>
        ///   Device status names reported by the device
        /// </summary>
        public class DeviceStatusType
        {
            /// <summary>
            /// Status texts matched by GetDiagnosticVariant. The match is exact and case-sensitive,
            /// so the string values, not the constant names, must equal the device text.
            /// </summary>
            public const string Failed = "Failed";
            public const string Maintanance = "Maintenance";
            public const string Advisory = "Advisory";
            public const string OutOfSpecification = "OutOfSpecification";
            public const string FunctionCheck = "FunctionCheck";
            public const string Good = "Good";
        }

        /// <summary>
        /// Instance of Device
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// Instance of the logger
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// DtmItemSelection
        /// </summary>
        private DtmItemSelectionList _DtmSelectionItemIDs;

        /// <summary>
        /// Map list of export parameters with <exported parameters name, duplicate name of exported parameters>
        /// </summary>
        private Dictionary<string, string> _ExportItemMap;

        /// <summary>
        /// Stores what Execute needs. The export map may be null, which makes every lookup use a
        /// null variable name.
        /// </summary>
        public JobReadDeviceInstanceParameters(IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice device, ILogger logger, DtmItemSelectionList dtmSelectionItemIDs)
            : base(jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
            _DtmSelectionItemIDs = dtmSelectionItemIDs;
        }
        /// <summary>
        /// Passes only the job id and manager to the base class; device, logger, export map and
        /// selections stay unassigned.
        /// </summary>
        public JobReadDeviceInstanceParameters(Guid jobId, IJobManager jobManager) : base(jobId, jobManager)
        {

        }
        protected override void Execute()
        {
            // Shared result list, filled both here and from the read callbacks; its count decides
            // when the job completes.
            DtmItemList dtmItemList = new DtmItemList()
            {
                DtmItem = new List<DtmItem>()
            };
            // With no device or no device configuration nothing can be resolved, so the job
            // completes with null instead of a list.
            if (_Device == null)
            {
                _Log.Error("JobReadDeviceInstanceParameters:Execute:Failed to get the device instance parameters,_Device is null");
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            if (_Device?.FDADeviceConfiguration == null)
            {
                _Log.Error("JobReadDeviceInstanceParameters:Execute:Failed to get the device instance parameters,FDADeviceConfiguration is null");
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            foreach (DtmItemSelection dtmItemSelection in _DtmSelectionItemIDs.DtmItemSelections)
            {
                // Null selections add no item, so the count can then never match the selection
                // count; the Complete after the loop still delivers the list.
                if (dtmItemSelection == null)
                    continue;

                var id = dtmItemSelection.Id;
                // Formats the current local time to whole seconds and parses it back, so each
                // timestamp drops its fractional seconds; it is taken per selection, before the
                // read.
                var timeStamp = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                // Translates the selection id into the exported variable name; an id missing from
                // the map, or a null map, gives a null name.
                string variableName = (_ExportItemMap == null || !_ExportItemMap.ContainsKey(id) ? null : _ExportItemMap[id]);

                var variableDefinition = _Device?.FDADeviceConfiguration?.GetVariableDefinition(variableName);
                // Ids without a variable definition are reported as manual, not-found items, and
                // the loop moves on without touching the device.
                if (variableDefinition == null)
                {
                    dtmItemList.DtmItem.Add(DtmItem.GetDtmItem(id,
                                           new TimeData { Time = timeStamp },
                                             QualityBitsEnum.Manual,
                                             LimitBitsEnum.Unknown,
                                             "Item not found",
                                             ItemErrorDescriptionEnum.NotFound,
                                             null
                                 ));
                    // Completes as soon as the last expected item is added; with 3 selections, the
                    // third added item triggers completion.
                    if (dtmItemList.DtmItem.Count == _DtmSelectionItemIDs.DtmItemSelections.Count)
                        (_AsyncResult as AsyncOperation<object>).Complete(dtmItemList);
                    continue;
                }
                //Preaparation of readspecifier for reading the parameters from device

                DpiList<ReadSpecifier> readSpecifier = new DpiList<ReadSpecifier>() { new ReadSpecifier(variableDefinition.Name) };                
                // Reads live from the device rather than from stored data.
                var context = new OperationContext() { OperationMode = OperationMode.Online };
                // Waiting on the returned handle means the next selection is not read until this
                // read has signalled completion.
                _Device.Read(context, readSpecifier, (DpiList<ReadResult> readresults) =>
                {
                    // A bad-status result with diagnostic info becomes a not-good item whose text
                    // holds the status code and the device's error text. A bad result without
                    // diagnostic info falls through to the normal path.
                    var readResult = readresults.Find(R => R.IsStatusBad());
                    if (readResult != null && readResult.DiagnosticInfo != null)
                    {
                        var statusMessage = $"Device return statusCode {readResult.StatusCode}, Message {readResult.DiagnosticInfo.ErrorText.Text}";
                        dtmItemList.DtmItem.Add(DtmItem.GetDtmItem(
                                                id,
                                               new TimeData { Time = timeStamp },
                                               QualityBitsEnum.NotGoodValue,
                                               LimitBitsEnum.Unknown,
                                               statusMessage, //ErrorTextDescription
                                               ItemErrorDescriptionEnum.NotFound,
                                               null
                                    ));
                        if (dtmItemList.DtmItem.Count == _DtmSelectionItemIDs.DtmItemSelections.Count)
                            (_AsyncResult as AsyncOperation<object>).Complete(dtmItemList);
                        return;
                    }

                    // Picks the result for the requested variable by exact name; if none matches,
                    // the callback returns without adding an item for this id.
                    readResult = readresults.Find(R => R.Name.Equals(variableDefinition.Name));
                    if (readResult == null)
                        return;

                    object value = readResult.GetValue();
                    FdtDataType type = variableDefinition.DataType.GetFdtDataType();
                    //if datatype is ENUM or BITENUM,we should create enum variable;
                    if (type == FdtDataType.Enum || type == FdtDataType.BitEnum)
                    {
                        // Replaces the raw value with an EnumeratorVariable that lists all
                        // entries, with the read value marked as the selected one.
                        value = GetEnumeratorVariable(variableDefinition.Name, value);
                    }

                    Variant variant = Variant.GetVariant(type, value);
                    // Id "0" carries the device status. Its value text is mapped to a numeric code
                    // by GetDiagnosticVariant, replacing the variant built above, while other ids
                    // keep the typed variant.
                    if (id == "0")
                    {
                        variant = GetDiagnosticVariant(value.ToString());
                        dtmItemList.DtmItem.Add(DtmItem.GetDtmItem(
                                                 id,
                                                new TimeData { Time = timeStamp },
                                                QualityBitsEnum.SubstitutedValue | QualityBitsEnum.Manual,
                                                LimitBitsEnum.Unknown,
                                                string.Empty,
                                                ItemErrorDescriptionEnum.Okay,
                                                variant
                             ));
                    }
                    else
                    {
                        dtmItemList.DtmItem.Add(DtmItem.GetDtmItem(
                                                   id,
                                                  new TimeData { Time = timeStamp },
                                                  QualityBitsEnum.SubstitutedValue | QualityBitsEnum.Manual,
                                                  LimitBitsEnum.Unknown,
                                                  string.Empty,
                                                  ItemErrorDescriptionEnum.Okay,
                                                  variant
                               ));
                    }
                    if (dtmItemList.DtmItem.Count == _DtmSelectionItemIDs.DtmItemSelections.Count)
                    {
                        (_AsyncResult as AsyncOperation<object>).Complete(dtmItemList);
                    }

                }, null, null).AsyncWaitHandle.WaitOne();
            }
            (_AsyncResult as AsyncOperation<object>).Complete(dtmItemList);
        }
        /// <summary>
        /// Maps a device status text to a numeric code stored as number data. For example, "Failed"
        /// gives "3" and an empty text gives "0"; any unrecognised text is stored unchanged as the
        /// number string.
        /// </summary>
        public Variant GetDiagnosticVariant(string result)
        {
            Variant variant = new Variant();
            switch (result)
            {
                case DeviceStatusType.Failed:
                    result = "3";
                    break;
                case DeviceStatusType.Maintanance:
                    result = "1";
                    break;
                case DeviceStatusType.Advisory:
                    result = "255";
                    break;
                case DeviceStatusType.OutOfSpecification:
                    result = "4";
                    break;
                case DeviceStatusType.FunctionCheck:
                    result = "7";
                    break;
                case "":
                case DeviceStatusType.Good:
                    result = "0";
                    break;
                default:
                    break;
            }
            variant.NumberData = new NumberData
            {
                Number = result
            };
            return variant;
        }

        /// <summary>
        /// Builds an EnumeratorVariable from the variable's enumeration definition in the device
        /// configuration. Each failure (empty name, no configuration, no enum definition or no
        /// enumeration) is logged and returns an empty EnumeratorVariable with no variable or
        /// entries set.
        /// </summary>
        private object GetEnumeratorVariable(string name, object value)
        {
            EnumeratorVariable target = new EnumeratorVariable();
            if (string.IsNullOrEmpty(name))
            {
                _Log.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, argument name is empty");
                return target;
            }
            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, FDA Configuration is null");
                return target;
            }

            var variableDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(name) as EnumVariableDefinition;
            if (variableDefinition == null || variableDefinition.Enum == null)
            {
                _Log.Error($"JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get variable definition (or) Enumeration for the variable {name}");
                return target;
            }

            var enumDefinition = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);
            if (enumDefinition == null)
            {
                _Log.Error($"JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Definition for the variable {name}");
                return target;
            }

            target.Variable = new FdtVariable();
            target.EnumeratorEntries = new EnumeratorEntries();
            target.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            // Each child becomes an entry whose index is its value converted to an unsigned
            // integer. The child whose value text equals the read value's text becomes the
            // selected entry: a read value 2 selects the child with value "2". If no child
            // matches, the selected entry stays unset.
            foreach (var element in enumDefinition.Children)
            {
                var def = element as EnumItemDefinition;
                var item = new EnumeratorEntry()
                {
                    Name = def.Name,
                    Index = Convert.ToUInt32(def.Value)
                };
                if (def.Value.Equals(value.ToString()))
                {
                    target.Variable.EnumeratorEntry = item;
                }
                target.EnumeratorEntries.EnumeratorEntry.Add(item);
            }
            return target;
        }
    }
}
