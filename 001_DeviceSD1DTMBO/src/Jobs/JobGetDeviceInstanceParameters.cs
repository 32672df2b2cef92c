/*
 * Builds a DtmItemInfoList describing the device parameters that the export map names. Each map
 * entry pairs an exported item id (the key) with a variable name (the value). Execute looks each
 * variable up in the device configuration and fills an item with its name, data type, resource
 * texts, unit, range or enumeration data. Units and range limits become references to other
 * exported ids when the map holds the referenced variable; otherwise limits become literal values
 * shaped by GetRangeDescByType. Key "0" instead yields the fixed device-state item from
 * GetDeviceDiagnosticItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common.DataContracts;
using uDTM.Common.JobManager;
using uDTM.DataTypes;

namespace DeviceSD1.DTMBO.Jobs
{
    internal class JobGetDeviceInstanceParameters : Job
    {
        #region Variable Declaration

        private IServerDevice _Device;
        private ILogger _Log;
        /// <summary>
        /// Keys are the ids given to exported items and values are variable names in the device
        /// configuration. The map is also searched by value to turn unit and limit names back into
        /// ids.
        /// </summary>
        private Dictionary<string, string> _ExportItemMap;

        #endregion

        #region Constructor

        public JobGetDeviceInstanceParameters(IJobManager jobManager, Dictionary<string, string> exportItemMap, IServerDevice device, ILogger logger) : base(jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
        }
        public JobGetDeviceInstanceParameters(System.Guid jobId, IJobManager jobManager,  Dictionary<string, string> exportItemMap, IServerDevice device, ILogger logger)
            : base(jobId, jobManager)
        {
            _Device = device;
            _Log = logger;
            _ExportItemMap = exportItemMap;
        }
        #endregion

        #region Protected Method

        protected override void Execute()
        {
            // Completed unchanged when the device, configuration or map is missing. The caller
            // then gets a list whose DtmItemInfo was never set, not a null result.
            DtmItemInfoList itemList = new DtmItemInfoList();

            if(_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobGetDeviceInstanceParameters::Execute:Failed to get the device instance item list, Device or FDAConfiguration is null", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(itemList);
                return;
            }

            if(_ExportItemMap == null || _ExportItemMap.Count == 0)
            {
                _Log.Error("JobGetDeviceInstanceParameters::Execute:Failed to get the device instance item list, DTM doesn't defined export Items", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(itemList);
                return;
            }

            // The list is created only once the inputs are known to be usable.
            itemList.DtmItemInfo = new List<DtmItemInfo>();
            foreach (string exportItemKey in _ExportItemMap.Keys)
            {
                DtmItemInfo dtmInfoItem = new DtmItemInfo();
                dtmInfoItem.Id = exportItemKey;

                string ExportItemValue = _ExportItemMap[exportItemKey];
                // The map value is the variable name used for the lookup; the key only becomes the
                // item's Id.
                VariableDefinition varDef = _Device.FDADeviceConfiguration.GetVariableDefinition(ExportItemValue);
                // An entry whose variable is not in the configuration is skipped. Because this
                // check comes first, key "0" also needs its value to name an existing variable
                // before the device-state item is added.
                if (varDef == null)
                    continue;
                else if (exportItemKey == "0")
                {
                    // For key "0", the looked-up variable is not used, and the item built above is
                    // discarded in favour of the fixed device-state item.
                    itemList.DtmItemInfo.Add(GetDeviceDiagnosticItem());
                } 
                else
                {
                    // Each exported parameter carries one semantic entry whose id is the variable
                    // name.
                    dtmInfoItem.SemanticInformations = new List<SemanticInformation>();
                    SemanticInformation semInfo = new SemanticInformation()
                    {
                        SemanticId = varDef.Name,
                        ApplicationDomain = "DTMMaster"
                    };
                    dtmInfoItem.SemanticInformations.Add(semInfo);
                    dtmInfoItem.Name = varDef.Name;
                    // Every exported parameter is marked as both readable and writable, whatever
                    // its variable definition says.
                    dtmInfoItem.WriteAccess = uDTM.DataTypes.BooleanType.TRUE;
                    dtmInfoItem.ReadAccess = BooleanType.TRUE;
                    dtmInfoItem.DataType = varDef.DataType.GetFdtDataType();
                    dtmInfoItem.ItemType = uDTM.DataTypes.ItemType.Parameter;
                    // Description and label are used as resource keys and resolved through the
                    // device's resource provider.
                    dtmInfoItem.Descriptor = _Device.ResourceProvider.GetString(varDef.Description);
                    dtmInfoItem.Label = _Device.ResourceProvider.GetString(varDef.Label);
                    // A non-empty Source marks the item as numeric; the Source text itself is not
                    // copied.
                    if (!string.IsNullOrEmpty(varDef.Source))
                    {
                        dtmInfoItem.ItemKind = new List<ItemKind>();
                        dtmInfoItem.ItemKind.Add(new ItemKind() { ItemKindAttr = ItemKindEnum.Numeric });
                    }

                    if (!string.IsNullOrEmpty(varDef.Unit))
                    {
                        dtmInfoItem.UnitDescription = new UnitDescription();
                        dtmInfoItem.UnitDescription.ItemReference = new ItemReference();
                        // Reverse lookup finds the first exported id whose variable name equals
                        // the unit. For example, a map entry {"7":"temp_unit"} with Unit
                        // "temp_unit" gives Idref "7". When no id matches, the ItemReference is
                        // left without an Idref.
                        string unitKey = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(varDef?.Unit)).Key;
                        if (!string.IsNullOrEmpty(unitKey))
                        {
                            dtmInfoItem.UnitDescription.ItemReference.Idref = unitKey;
                        }

                    }
                    // Range data takes precedence over enumeration data: a variable with either
                    // limit gets no ValueDescription, even when Enum is set.
                    if (!string.IsNullOrEmpty(varDef.LowerLimit) || !string.IsNullOrEmpty(varDef.UpperLimit))
                    {
                        dtmInfoItem.RangeDescriptions = new RangeDescriptions() { RangeDescription = new List<RangeDescription>() };
                        RangeDescription rangeDesc = new RangeDescription();

                        if (!string.IsNullOrEmpty(varDef.LowerLimit))
                        {
                            rangeDesc.LowerRangeDescription = new RangeDescriptionType();
                            // Same reverse lookup as for the unit. A limit naming an exported
                            // variable becomes a reference to that variable's id; otherwise the
                            // limit text is treated as a literal value.
                            string lowerLimit = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(varDef?.LowerLimit)).Key;
                            if (!string.IsNullOrEmpty(lowerLimit))
                            {
                                rangeDesc.LowerRangeDescription.ItemReference = new ItemReference() { Idref = lowerLimit };
                            }
                            else
                            {

                                // Replaces the empty RangeDescriptionType created above. The
                                // result is null when the data type is not one GetRangeDescByType
                                // handles.
                                rangeDesc.LowerRangeDescription = GetRangeDescByType(varDef.DataType, varDef.LowerLimit);
                            }
                        }

                        if (!string.IsNullOrEmpty(varDef.UpperLimit))
                        {
                            rangeDesc.UpperRangeDescription = new RangeDescriptionType();
                            string upperLimit = _ExportItemMap.FirstOrDefault(E => E.Value.Equals(varDef?.UpperLimit)).Key;
                            if (!string.IsNullOrEmpty(upperLimit))
                            {
                                rangeDesc.UpperRangeDescription.ItemReference = new ItemReference() { Idref = upperLimit };
                            }
                            else
                            {
                                rangeDesc.UpperRangeDescription = GetRangeDescByType(varDef.DataType, varDef.UpperLimit);
                            }
                        }

                        // A single RangeDescription carries both limits; a side without a limit is
                        // left unset.
                        dtmInfoItem.RangeDescriptions.RangeDescription.Add(rangeDesc);
                    }
                    else if (!string.IsNullOrEmpty(varDef.Enum))
                    {
                        var enumDefinition = _Device.FDADeviceConfiguration.GetEnumeration(varDef.Enum);
                        // An enumeration name the configuration cannot resolve drops the whole
                        // item, not just its value description.
                        if (enumDefinition == null)
                            continue;
                        dtmInfoItem.ValueDescription = GetValueDescription(varDef);
                    }
                    itemList.DtmItemInfo.Add(dtmInfoItem);
                }                

            }
            (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(itemList);
        }

        /// <summary>
        /// Wraps a literal limit in the shape that matches the variable's data type name. The
        /// listed numeric names give NumberData, "String" and "Packed" give StringData, and "Date"
        /// and "Time" give TimeData. Any other name returns null. Number and string limits are
        /// stored as the original text without parsing.
        /// </summary>
        private RangeDescriptionType GetRangeDescByType(string dataType, string value)
        {
            RangeDescriptionType rangeDesc = null;
            switch (dataType)
            {
                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                case "UInt16":
                case "UInt32":
                case "Float":
                case "Double":
                case "UInt64":
                    rangeDesc = new RangeDescriptionType() { NumberData = new NumberData { Number = value.ToString() } };
                    break;
                case "String":
                case "Packed":
                    rangeDesc = new RangeDescriptionType() { StringData = new StringData { String = value.ToString() } };
                    break;
                case "Date":
                case "Time":

                    rangeDesc = new RangeDescriptionType();
                    DateTime result;
                    // Text that DateTime.TryParse rejects under the current culture becomes
                    // DateTime.MinValue instead of failing the item.
                    if (!DateTime.TryParse(value, out result))
                    {
                        rangeDesc.TimeData = new TimeData { Time = DateTime.MinValue };
                    }
                    else
                    {
                        rangeDesc.TimeData = new TimeData { Time = result };
                    }
                    break;
            }
            return rangeDesc;
        }

        /// <summary>
        /// Builds the enumeration list for a variable. Each child of the named enumeration becomes
        /// an entry with its name, and its Value is parsed as uint for the index; for example,
        /// Value "2" gives Index 2. uint.Parse throws on text such as "-1" or "on", and the
        /// exception leaves Execute.
        /// </summary>
        private ValueDescription GetValueDescription(VariableDefinition variableDefinition)
        {
            var enumDef = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);
            if (enumDef == null)
                return null;

            ValueDescription valueDesc = new ValueDescription();

            valueDesc.PossibleEnumerations = new PossibleEnumerations();
            valueDesc.PossibleEnumerations.EnumeratorEntries = new EnumeratorEntries();
            valueDesc.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();

            foreach (var item in enumDef.Children)
            {
                // A null child is skipped; the cast throws for a child that is not an
                // EnumItemDefinition.
                EnumItemDefinition enumItem = (EnumItemDefinition)item;
                if (enumItem == null)
                    continue;

                EnumeratorEntry enumeratorEntry = new EnumeratorEntry()
                {
                    Name = enumItem.Name,
                    Index = uint.Parse(enumItem.Value)
                };

                valueDesc.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(enumeratorEntry);
            }
            return valueDesc;
        }

        /// <summary>
        /// Builds the fixed item for export id "0": an enum-typed parameter named DeviceState with
        /// a numeric item kind. Its seven enumerator entries and their indices are fixed here
        /// rather than read from the device configuration, and the indices are not contiguous.
        /// </summary>
        private DtmItemInfo GetDeviceDiagnosticItem()
        {
            DtmItemInfo dtmInfoItem = new DtmItemInfo() { Id = "0", Name = "DeviceState", DataType = uDTM.DataTypes.FdtDataType.Enum, ItemType = uDTM.DataTypes.ItemType.Parameter, Label = "PACTware device status", SemanticInformations = new List<SemanticInformation>() };
            SemanticInformation semInfo = new SemanticInformation()
            {
                SemanticId = "DeviceState",
                ApplicationDomain = "PACTware"
            };
            // Unlike regular parameters, this item's semantic entry uses its own application
            // domain and a fixed id instead of a variable name.
            dtmInfoItem.SemanticInformations.Add(semInfo);
            dtmInfoItem.ItemKind = new List<ItemKind>();
            dtmInfoItem.ItemKind.Add(new ItemKind() { ItemKindAttr = ItemKindEnum.Numeric });

            dtmInfoItem.ValueDescription = new ValueDescription();
            dtmInfoItem.ValueDescription.PossibleEnumerations = new PossibleEnumerations();
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries = new EnumeratorEntries();
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry = new List<EnumeratorEntry>();
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "DIAGNOSIS_ACTIVE", Index = 0 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "MAINTENANCE_REQUIRED", Index = 1 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "FAILURE", Index = 3 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "OUT_OF_SPECIFICATION", Index = 4 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "CHECK_FUNCTION", Index = 7 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "DIAGNOSIS_PASSIVE", Index = 254 });
            dtmInfoItem.ValueDescription.PossibleEnumerations.EnumeratorEntries.EnumeratorEntry.Add(new EnumeratorEntry() { Name = "NOT_SUPPORTED", Index = 255 });

            return dtmInfoItem;
        }
        #endregion
    }
}
