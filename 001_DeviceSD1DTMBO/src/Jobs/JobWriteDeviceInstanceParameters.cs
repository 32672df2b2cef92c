/*
 * Writes a list of DTM items to a device and reports one result item per request. Each request id
 * is mapped to an exported parameter name, which is resolved to the device's variable definition.
 * The request's variant is converted to a typed DataValue, and the write goes through the server
 * device one request at a time. Write callbacks and the not-found branch append to one shared
 * result list, and the job's async operation is completed with that list once every request has an
 * entry, and again after the loop. Enumeration and bitstring results are rebuilt from the device
 * configuration's enumeration entries.
 */
using System;
using System.Collections.Generic;

using uDPI.Core;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.DataTypes.DataValues;
using uDPI.Common;
using uDPI.Util;
using uDPI.Log;

using uDTM.Common.JobManager;
using uDTM.Common;

using uDTM.DataTypes;
using OperationMode = uDTM.DataTypes.OperationMode;

namespace DeviceSD1.DTMBO.Jobs
{
    internal class JobWriteDeviceInstanceParameters : Job
    {
        /// <summary>
        /// Source of the variable and enumeration definitions, and the target of every write.
        /// </summary>
        private IServerDevice _Device;

        private ILogger _Log;

        private DtmItemList _DtmItemList;

        /// <summary>
        /// Keys are the incoming DTM item ids and values are the parameter names used to look up
        /// variable definitions.
        /// </summary>
        private Dictionary<string, string> _ExportItemMap;

        /// <summary>
        /// In Execute, Control maps to the device's Command mode and any other value maps to Auto.
        /// </summary>
        private OperationMode _OperationMode;

        public JobWriteDeviceInstanceParameters(IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice serverDevice, ILogger logger, DtmItemList writeRequests)
            : base(jobManager)
        {
            _Device = serverDevice;
            _Log = logger;
            _DtmItemList = writeRequests;
            _ExportItemMap = exportItemMap;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobId">JobId</param>
        /// <param name="jobManager">The reference to the job manager.The job manager is the base class for all jobs.</param>
        /// <param name="log">Reference to logger </param>
        /// <param name="serverDevice">DPI.ServerDevice reference</param>
        /// <param name="exportItemMap">Map of the item ids to the exported parameters' names.</param>
        /// <param name="writeRequests">List of DtmItems to the write.</param>
        public JobWriteDeviceInstanceParameters(Guid jobId, IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice serverDevice, ILogger logger, DtmItemList writeRequests)
            : base(jobId, jobManager)
        {
            _Device = serverDevice;
            _Log = logger;
            _DtmItemList = writeRequests;
            _ExportItemMap = exportItemMap;
        }

        protected override void Execute()
        {
            // Shared by the not-found branch and the write callbacks; its count compared with the
            // request count decides when the job completes.
            DtmItemList resultList = new DtmItemList();
            resultList.DtmItem = new List<DtmItem>();

            foreach (DtmItem writeRequest in _DtmItemList.DtmItem)
            {
                // Null entries are skipped and get no result item, so the count check inside the
                // loop cannot be met when the list contains nulls.
                if(writeRequest != null)
                {
                    string variableId = writeRequest.Id;
                    // Round-tripping through a format without fractions drops sub-second
                    // precision, so 12:34:56.789 becomes 12:34:56 for every result item of this
                    // request.
                    DateTime stamp = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                    // An id that is absent from the map passes a null name to the definition
                    // lookup.
                    string name = _ExportItemMap.ContainsKey(variableId) ? _ExportItemMap[variableId] : null;
                    VariableDefinition varDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(name);

                    if (varDefinition == null)
                    {
                        resultList.DtmItem.Add(DtmItem.GetDtmItem(variableId, new TimeData() { Time = stamp }, QualityBitsEnum.BAD_CONFIGURATION_ERROR, LimitBitsEnum.NONE, "Item not found", ItemErrorDescriptionEnum.ERROR, null));
                        // Completes early when this failed item is the last result still missing.
                        if (resultList.DtmItem.Count == _DtmItemList.DtmItem.Count)
                        {
                            (_AsyncResult as AsyncOperation<object>).Complete(resultList);
                        }
                    }
                    else
                    {
                        // This may be null if the text does not parse for the definition's type;
                        // the write is still issued with it.
                        DataValue dataValue = GetDataValue(varDefinition, writeRequest.Variant);

                        DpiList<WriteSpecifier> writeSpecifier = new DpiList<WriteSpecifier>();
                        writeSpecifier.Add(new WriteSpecifier(varDefinition.Name, dataValue));

                        // Normal priority is always used; only the mode depends on _OperationMode.
                        OperationContext context = new OperationContext() { Priority = Priorities.Normal, OperationMode = _OperationMode == OperationMode.Control ? uDPI.Common.OperationMode.Command : uDPI.Common.OperationMode.Auto};

                        // The lambda captures this iteration's variableId, stamp, writeRequest and
                        // dataValue, so each callback reports against its own request.
                        IAsyncResult asyncResult = _Device.Write(context, writeSpecifier, itemResult =>
                        {
                            // Only the first bad status is examined. A bad status that has no
                            // DiagnosticInfo is not reported here and falls through to the GOOD
                            // path.
                            WriteResult result = itemResult.Find(W => { return W.IsStatusBad(); });
                            if (result != null && result.DiagnosticInfo != null)
                            {
                                string errorMessage = string.Format("Device return statusCode {0}, Message {1}", result.StatusCode, result.DiagnosticInfo.ErrorText.Text);
                                resultList.DtmItem.Add(DtmItem.GetDtmItem(variableId, new TimeData() { Time = stamp }, QualityBitsEnum.BAD, LimitBitsEnum.NONE, errorMessage, ItemErrorDescriptionEnum.ERROR, null));
                                if (resultList.DtmItem.Count == _DtmItemList.DtmItem.Count)
                                {
                                    (_AsyncResult as AsyncOperation<object>).Complete(resultList);
                                }
                                return;
                            }

                            // The GOOD result echoes the value that was sent; the device is not
                            // read back.
                            object valueObj = dataValue == null ? null : dataValue.Value;
                            FdtDataType dataType = writeRequest.Variant.DataType;


                            // For these types the plain value is replaced by an EnumeratorVariable
                            // that lists every entry and marks the one matching the written value.
                            if (dataType == FdtDataType.Enumeration || dataType == FdtDataType.Bitstring)
                            {
                                valueObj = GetEnumeratorVariable(varDefinition.Name, dataValue.Value);
                            }

                            Variant variant = Variant.GetVariant(dataType, valueObj);

                            // Success items carry an empty message and no error description,
                            // unlike the two failure paths.
                            resultList.DtmItem.Add(DtmItem.GetDtmItem(variableId, new TimeData() { Time = stamp }, QualityBitsEnum.GOOD, LimitBitsEnum.NONE, string.Empty, ItemErrorDescriptionEnum.NONE, variant));
                            if (resultList.DtmItem.Count == _DtmItemList.DtmItem.Count)
                            {
                                (_AsyncResult as AsyncOperation<object>).Complete(resultList);
                            }

                        }, null, null);
                        // A null result skips the wait, and the loop moves straight on to the next
                        // request.
                        if(asyncResult != null)
                        {
                            // Blocks until the device signals this write's handle, so the loop
                            // issues writes one after another.
                            asyncResult.AsyncWaitHandle.WaitOne();
                        }
                    }
                }
            }
            (_AsyncResult as AsyncOperation<object>).Complete(resultList);
        }

        /// <summary>
        /// Function for converting the uDtm's Variant to the uDPI DataValue
        /// </summary>
        /// <param name="variableDefinition">Variable Definition</param>
        /// <param name="variant">uDtm variant</param>
        /// <returns></returns>
        private DataValue GetDataValue(VariableDefinition variableDefinition, Variant variant)
        {
            // Either argument being null yields a null DataValue, and the caller still writes it.
            if (variableDefinition == null || variant == null)
            {
                return null;
            }
            object valueObj = null;
            // The switch is on the definition's type name, not on the variant's FdtDataType, so a
            // string-typed definition reads StringData even if the request carried a number.
            switch (variableDefinition.DataType)
            {
                case "Bool":
                    // An absent or empty number skips parsing, so valueObj stays null and a
                    // DataValue is still built for the type. Only non-empty text that fails to
                    // parse returns null.
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        bool boolVal = false;
                        // bool.TryParse accepts "true" or "False" in any case, but "1" fails and
                        // returns null.
                        if (!bool.TryParse(variant.NumberData.Number, out boolVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into bool type, return null");
                            return null;
                        }
                        valueObj = boolVal;
                    }
                    break;
                case "Byte":
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        byte ubyteVal = 0;
                        // Byte accepts 0 to 255 only, so "256" or "-1" fails parsing and returns
                        // null.
                        if (!byte.TryParse(variant.NumberData.Number, out ubyteVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into byte type, return null");
                            return null;
                        }
                        valueObj = ubyteVal;
                    }
                    break;
                case "Int32":
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        int intVal = 0;
                        if (!int.TryParse(variant.NumberData.Number, out intVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into Int type, return null");
                            return null;
                        }
                        valueObj = intVal;
                    }
                    break;
                // UInt16 definitions are parsed with uint's range, so "70000" is accepted here
                // even though it exceeds 65535.
                case "UInt16":
                case "UInt32":
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        uint uintVal = 0;
                        if (!uint.TryParse(variant.NumberData.Number, out uintVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into uInt type, return null");
                            return null;
                        }
                        valueObj = uintVal;
                    }
                    break;
                // Packed values travel as plain strings. An empty string leaves valueObj null, the
                // same as a missing one.
                case "String":
                case "Packed":
                    if (variant.StringData != null && !string.IsNullOrEmpty(variant.StringData.String))
                    {
                        valueObj = variant.StringData.String;
                    }
                    break;
                case "Float":
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        float floatVal = 0.0f;
                        // float and double parsing use the current culture, so "1.5" may fail
                        // where the decimal separator is a comma.
                        if (!float.TryParse(variant.NumberData.Number, out floatVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into Float type, return null");
                            return null;
                        }
                        valueObj = floatVal;
                    }
                    break;
                case "Double":
                    if (variant.NumberData != null && !string.IsNullOrEmpty(variant.NumberData.Number))
                    {
                        double doubleVal = 0.0f;
                        if (!double.TryParse(variant.NumberData.Number, out doubleVal))
                        {
                            _Log.Error("JobWriteDeviceInstanceParameters::GetDataValue:Failed to parse the value into Double type, return null");
                            return null;
                        }
                        valueObj = doubleVal;
                    }
                    break;
                // Time and Date both take the variant's TimeData.Time directly, without parsing.
                case "Time":
                case "Date":
                    if (variant.TimeData != null)
                    {
                        valueObj = variant.TimeData.Time;
                    }
                    break;
                // An unrecognised type name still reaches the factory below with a null value.
                default:
                    valueObj = null;
                    break;
            }

            // DPIUtility maps the same type name to the device data type used for the DataValue.
            return DataValue.GetDataValue(DPIUtility.GetDataType(variableDefinition.DataType), valueObj);
        }

        /// <summary>
        /// Builds the FDT enumerator form of a written value. Every failure path logs the reason
        /// and returns an EnumeratorVariable with nothing filled in.
        /// </summary>
        private object GetEnumeratorVariable(string name, object value)
        {
            EnumeratorVariable variable = new EnumeratorVariable();
            if (string.IsNullOrEmpty(name))
            {
                _Log.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, argument name is empty");
                return variable;
            }
            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, FDA Configuration is null");
                return variable;
            }

            // The same lookup as in Execute, now cast; a definition that is not an enum variable
            // is treated like a missing one.
            EnumVariableDefinition enumVarDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(name) as EnumVariableDefinition;
            if (enumVarDefinition == null || enumVarDefinition.Enum == null)
            {
                _Log.Error(string.Format("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get variable definition (or) Enumeration for the variable {0}", name));
                return variable;
            }
            EnumerationDefinition enumDefinition = _Device.FDADeviceConfiguration.GetEnumeration(enumVarDefinition.Enum);
            if (enumDefinition == null)
            {
                _Log.Error(string.Format("JobGetParameter::GetEnumeratorVariable:Failed to create the EnumeratorVariable, unable to get Enumeration Definition for the variable {0}", name));
                return variable;
            }
            // These are created only after all lookups succeed, which is why the early returns
            // carry empty collections.
            variable.Variable = new FdtVariable();
            variable.EnumeratorEntries = new EnumeratorEntries();
            variable.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            foreach (uDPI.Configuration.IConfigurationElement iterator in enumDefinition.Children)
            {
                EnumItemDefinition enumItem = (EnumItemDefinition)iterator;
                // The index comes from the item's Value text, so an item with Value "3" gets Index
                // 3.
                EnumeratorEntry entry = new EnumeratorEntry() { Name = enumItem.Name, Index = Convert.ToUInt32(enumItem.Value) };
                // Matching compares the text form, so a written value of 2 selects the item whose
                // Value is "2". If nothing matches, the entry list is filled but no selected entry
                // is set.
                if (enumItem.Value.Equals(value.ToString()))
                {
                    variable.Variable.EnumeratorEntry = entry;
                }
                variable.EnumeratorEntries.EnumeratorEntry.Add(entry);
            }
            return variable;
        }
    }
}
