/*
 * Builds a printable parameter report for one print function of a device. It first subscribes the
 * device's feature and formatter managers and blocks until each reports that its read is complete.
 * It then walks the print definition's groups and items, reading each item's value, unit and
 * limits from the device one item at a time. Each read callback turns the results into a
 * DocumentVariable with display text, status, unit entry and range, and adds it to its group.
 * Progress is reported after every read, and the finished tree, or null on an early failure, is
 * handed to the job's async result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using DataReadWrite = uDPI.DataTypes;
using Reports = uDTM.DataTypes;
using uDPI.Configuration;

namespace DeviceSD1.DTMBO.Jobs
{
    /// <summary>
    /// Execute blocks on each manager subscription and on each device read before moving on, and
    /// completes _AsyncResult itself on each of its return paths.
    /// </summary>
    internal class JobPrintParameters : Job
    {
        #region Fields

        /// <summary>
        /// Function call id; its string form is the key used to look up the print definition and
        /// appears in log text.
        /// </summary>
        private int _FuncCallID;
        /// <summary>
        /// Counter passed as Index into unit entries. It is bumped after a unit is set from a read
        /// unit variable or from a fixed unit, so each entry carries the value before the bump, and
        /// it is never reset within a run.
        /// </summary>
        private uint _Index;
        private IServerDevice _Device;
        private ILogger _Logger;
        private ProgressCallback _ProgressCallBack;
        private AbortCallback _AbortCallBack;
        private ErrorCallback _ErrorCallback;
        /// <summary>
        /// Signaled by FeatureManager_OnAllFeaturesReadComplete; created only when the device has a
        /// feature manager, otherwise left null.
        /// </summary>
        private AutoResetEvent _FeatureResetEvent;
        /// <summary>
        /// Signaled by FormatterManager_OnAllFormattersReadComplete; created only when the device
        /// has a formatter manager, otherwise left null.
        /// </summary>
        private AutoResetEvent _FormatterResetEvent;
        /// <summary>
        /// DTM mode, mapped to the uDPI mode at each device call: Offline stays Offline and any
        /// other value becomes Online.
        /// </summary>
        private uDTM.DataTypes.OperationMode _OperationMode;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the device, mode, logger and callbacks that Execute and the helper methods use;
        /// nothing is read from the device here.
        /// </summary>
        public JobPrintParameters(IJobManager jobManager, int funcCallId, IServerDevice serverDevice, uDTM.DataTypes.OperationMode operationMode, ILogger logger, ProgressCallback progressCallback,
                AbortCallback abortCallback, ErrorCallback errorCallback) : base(jobManager)
        {
            _FuncCallID = funcCallId;
            _Device = serverDevice;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
            _OperationMode = operationMode;
        }

        /// <summary>
        /// Leaves every field of this class at its default; only the base class receives the id and
        /// manager.
        /// </summary>
        public JobPrintParameters(Guid jobId, IJobManager jobManager) : base(jobId, jobManager)
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Wakes ReadFormatterManager when the manager reports all formatters read; does nothing
        /// once the event has been cleared, as after Dispose.
        /// </summary>
        private void FormatterManager_OnAllFormattersReadComplete()
        {
            if (_FormatterResetEvent != null)
            {
                _FormatterResetEvent.Set();
            }
        }

        /// <summary>
        /// Wakes ReadFeatureManager when the manager reports all features read; does nothing once
        /// the event has been cleared, as after Dispose.
        /// </summary>
        private void FeatureManager_OnAllFeaturesReadComplete()
        {
            if (_FeatureResetEvent != null)
            {
                _FeatureResetEvent.Set();
            }
        }
        #endregion

        #region Job Overrides

        protected override void Execute()
        {
            // Root node of the report: it takes the print definition's label and one child per
            // print group.
            DocumentVariables groupBaseReadVariables = new DocumentVariables();
            // Without a device, the job completes with null and no report.
            if (_Device == null)
            {
                _Logger.Error("JobPrintParameters:GetDocumentation:Unable to load Device instance. Device is null.", LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            // Both calls block until their manager signals completion, so the item loop below
            // starts only after features and formatters have been read.
            ReadFeatureManager();
            ReadFormatterManager();

            // The print definition is keyed by the id as a string, e.g. id 42 is looked up as
            // "42"; a missing definition or one with no groups ends the job with null.
            PrintDefinition printDefinition = _Device.FDADeviceConfiguration.GetPrintDefinition(_FuncCallID.ToString());
            if (printDefinition == null || printDefinition.GetChildren().Count == 0)
            {
                _Logger.Error(string.Format("JobPrintParameters:GetDocumentation:Unable to find the print definition for function ID {0}", _FuncCallID.ToString()), LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }
            groupBaseReadVariables.Name = _Device.ResourceProvider.GetString(printDefinition.Label);
            int numOfItems = 0;
            int printItemcount = 0;

            //Find the print item count
            var printItems = new List<PrintItemDefinition>();
            // This first pass only counts the items; the count is the denominator for progress and
            // is lowered later for items that get skipped.
            foreach (PrintGroupDefinition printGroup in printDefinition.GetChildren())
            {
                foreach (PrintItemDefinition printItemDefn in printGroup.Children)
                {
                    printItems.Add(printItemDefn);
                }
            }
            printItemcount = printItems.Count;
            // Groups exist but none of them holds an item, so there is nothing to read and the job
            // completes with null.
            if (printItemcount == 0)
            {
                _Logger.Error(string.Format("JobPrintParameters:GetDocumentation:No Print Items available in the Print {0}", _FuncCallID.ToString()), LogType.FileAndEvtLog);
                (_AsyncResult as AsyncOperation<object>).Complete(null);
                return;
            }

            groupBaseReadVariables.ChildDocumentVariables = new List<DocumentVariables>();

            // The null-conditional chain leaves Path null when the device has no device
            // definition, instead of throwing.
            groupBaseReadVariables.GraphicReference = new List<GraphicReference>() { new GraphicReference() { Path = _Device?.DeviceDefinition?.Path } };
            foreach (PrintGroupDefinition printGroup in printDefinition.GetChildren())
            {
                // One child node per print group, built even if every item in the group is later
                // skipped.
                DocumentVariables childDocumentVariables = new DocumentVariables();
                childDocumentVariables.Name = _Device.ResourceProvider.GetString(printGroup.Label);
                childDocumentVariables.DocumentVariable = new List<Reports.DocumentVariable>();
                foreach (PrintItemDefinition printItem in printGroup.Children)
                {
                    DocumentVariable docVariables = new DocumentVariable();
                    // Items with no variable definition, or whose IncludeIf does not match the
                    // device's feature set, are neither read nor reported, and printItemcount
                    // drops by one so that progress can still reach 100.
                    VariableDefinition variableDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(printItem.Name);
                    if (variableDefinition == null)
                    {
                        printItemcount -= 1;
                        continue;
                    }

                    if (!string.IsNullOrEmpty(variableDefinition.IncludeIf) && !_Device.IsFeatureSetMatch(variableDefinition.IncludeIf))
                    {
                        printItemcount -= 1;
                        continue;
                    }

                    // The read list holds the variable itself plus its unit, special unit and
                    // limit variables, so one read supplies everything the callback needs.
                    DataReadWrite.DpiList<DataReadWrite.ReadSpecifier> itemsToRead = GetItemsToRead(variableDefinition);
                    // WaitOne on the returned handle blocks until this read finishes, so callbacks
                    // run one after another in item order and each closure works on its own
                    // docVariables and variableDefinition; the completion delegate does nothing.
                    _Device.Read(new OperationContext() { Priority = uDPI.Core.Priorities.Normal, OperationMode = (_OperationMode == uDTM.DataTypes.OperationMode.Offline) ? uDPI.Common.OperationMode.Offline : uDPI.Common.OperationMode.Online }, itemsToRead, delegate (DataReadWrite.DpiList<DataReadWrite.ReadResult> readResponse)
                    {
                        Int16 progressValue = 0;
                        numOfItems++;
                        // Trace with 4 items: the first read gives 1/4*100 = 25. If the second
                        // item is then skipped the count becomes 3, and the next read gives
                        // 2/3*100 = 66.67, cast to 66; the last gives 3/3 = 100.
                        progressValue = (Int16)(((float)numOfItems / (float)printItemcount) * 100);
                        _ProgressCallBack(new uDTM.Common.DataContracts.ProgressInfo(progressValue));
                        // Status is Failed if any result in the response is bad, including the
                        // unit and limit reads, not just the main variable.
                        DataReadWrite.ReadResult statusItem = readResponse.Find(R => R.IsStatusBad());
                        docVariables.StatusFlag = (statusItem == null) ? StatusFlag.Valid : StatusFlag.Failed;
                        if (variableDefinition == null)
                        {
                            _Logger.Error("JobPrintParameters:BuildPrintReport:Unable to find the variableDefinition", LogType.FileAndEvtLog);
                            return;
                        }
                        docVariables.Name = _Device.ResourceProvider.GetString(variableDefinition.Label);
                        docVariables.Descriptor = _Device.ResourceProvider.GetString(variableDefinition.Description);
                        if (readResponse == null)
                        {
                            _Logger.Error("JobPrintParameters:BuildPrintReport:Unable to load the ItemValueResultCollection", LogType.FileAndEvtLog);
                            return;
                        }
                        // The main value is matched by name; a missing result or a null value
                        // marks the item Failed and leaves Display unset.
                        var itemResult = readResponse.Where(R => R.Name.Equals(variableDefinition.Name)).FirstOrDefault();
                        if (itemResult == null || itemResult.GetValue() == null)
                        {
                            docVariables.StatusFlag = StatusFlag.Failed;
                        }
                        else
                        {
                            var result = itemResult.GetValue();
                            SetValue(result.ToString(), variableDefinition, ref docVariables);
                        }
                        // A unit variable present in the response wins; otherwise the unit
                        // definition decides between a special unit code and a fixed label.
                        var unitItemResult = readResponse.Where(R => R.Name.Equals(variableDefinition.Unit)).FirstOrDefault();
                        if (unitItemResult != null && unitItemResult.GetValue() != null)
                        {
                            var result = unitItemResult.GetValue();
                            SetUnit(result.ToString(), variableDefinition, ref docVariables);
                            _Index++;
                        }
                        else
                        {
                            // Fixed units are never added to the read list by GetUnitVariable, so
                            // they always come through this branch rather than the one above.
                            if (!string.IsNullOrEmpty(variableDefinition.Unit))
                            {
                                var unitVarDefn = _Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
                                if (unitVarDefn != null)
                                {
                                    if (unitVarDefn is SpecialUnitVariableDefinition)
                                    {
                                        // For a special unit, the value of the variable named by
                                        // SpecialUnit is what is handed to SetUnit as the unit
                                        // code.
                                        var unitCode = readResponse.Where(R => R.Name.Equals(unitVarDefn.SpecialUnit)).FirstOrDefault();
                                        if (unitCode != null && unitCode.GetValue() != null)
                                        {
                                            var result = unitCode.GetValue();
                                            SetUnit(result.ToString(), variableDefinition, ref docVariables);
                                        }
                                    }
                                    else if (unitVarDefn is FixedUnitVariableDefinition)
                                    {
                                        // The label is passed as the value, but SetUnit's
                                        // fixed-unit branch ignores the value and resolves the
                                        // label itself.
                                        SetUnit(unitVarDefn.Label, variableDefinition, ref docVariables);
                                        _Index++;
                                    }
                                }
                            }
                        }

                        // A range is built only when both limit names are set; a limit missing
                        // from the response leaves its Number unset, but the range is still added.
                        if (!string.IsNullOrEmpty(variableDefinition.LowerLimit) && !string.IsNullOrEmpty(variableDefinition.UpperLimit))
                        {
                            RangeType lowerRange = new RangeType();
                            RangeType upperRange = new RangeType();
                            lowerRange.NumberData = new NumberData(); upperRange.NumberData = new NumberData();
                            var lowerLimitResult = readResponse.Where(R => R.Name.Equals(variableDefinition.LowerLimit)).FirstOrDefault();
                            if (lowerLimitResult != null && lowerLimitResult.GetValue() != null)
                            {
                                lowerRange.NumberData.Number = lowerLimitResult.GetValue().ToString();
                            }
                            var upperLimitResult = readResponse.Where(R => R.Name.Equals(variableDefinition.UpperLimit)).FirstOrDefault();
                            if (upperLimitResult != null && upperLimitResult.GetValue() != null)
                            {
                                upperRange.NumberData.Number = upperLimitResult.GetValue().ToString();
                            }

                            docVariables.Ranges = new uDTM.DataTypes.Ranges();
                            uDTM.DataTypes.Range range = new uDTM.DataTypes.Range { LowerRange = lowerRange, UpperRange = upperRange };
                            docVariables.Ranges.Range = new List<uDTM.DataTypes.Range>();
                            docVariables.Ranges.Range.Add(range);
                        }

                        // The item joins its group only when the callback gets this far; the early
                        // returns above leave it out of the report.
                        childDocumentVariables.DocumentVariable.Add(docVariables);
                    }, delegate (IAsyncResult resultCallback)
                    {

                    }, null).AsyncWaitHandle.WaitOne();
                }
                // The group is added after all its items' reads have completed, since each read
                // was awaited above.
                groupBaseReadVariables.ChildDocumentVariables.Add(childDocumentVariables);
            }

            (_AsyncResult as AsyncOperation<object>).Complete(groupBaseReadVariables);
        }

        /// <summary>
        /// The handler is attached before SubscribeAll, so a completion raised during the subscribe
        /// call still sets the AutoResetEvent, which stays signaled until WaitOne. The wait has no
        /// timeout and lasts until the manager raises the event.
        /// </summary>
        private void ReadFormatterManager()
        {
            if (_Device.FormatterManager != null)
            {
                _FormatterResetEvent = new AutoResetEvent(false);
                _Device.FormatterManager.FormattersReadComplete += FormatterManager_OnAllFormattersReadComplete;
                uDPI.Common.OperationMode operationMode = _OperationMode == uDTM.DataTypes.OperationMode.Offline ? uDPI.Common.OperationMode.Offline : uDPI.Common.OperationMode.Online;
                _Device.FormatterManager.SubscribeAll(operationMode);
                _FormatterResetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Same subscribe-and-wait sequence as ReadFormatterManager, for the feature manager; it
        /// runs first in Execute.
        /// </summary>
        private void ReadFeatureManager()
        {
            if (_Device.FeatureManager != null)
            {
                _FeatureResetEvent = new AutoResetEvent(false);
                _Device.FeatureManager.FeaturesReadComplete += FeatureManager_OnAllFeaturesReadComplete;
                uDPI.Common.OperationMode operationMode = _OperationMode == uDTM.DataTypes.OperationMode.Offline ? uDPI.Common.OperationMode.Offline : uDPI.Common.OperationMode.Online;
                _Device.FeatureManager.SubscribeAll(operationMode);
                _FeatureResetEvent.WaitOne();
            }
        }

        /// <summary>
        /// Values are compared by their string forms, e.g. a read value "3" matches an item whose
        /// Value prints as 3. Items whose IncludeIf does not match the device's feature set are
        /// passed over, the first match is returned, and null is returned when nothing matches.
        /// </summary>
        private EnumItemDefinition GetMatchingEnumItemValue(object value, EnumerationDefinition enumDefinition)
        {
            if (value == null)
            {
                _Logger.Error($"JobPrintParameters :: GetMatchingEnumItemValue : Failed to get item, value is null", LogType.FileAndEvtLog);
                return null;
            }
            if (_Device == null)
            {
                _Logger.Error($"JobPrintParameters :: GetMatchingEnumItemValue : Failed to get item, Device pointer is null", LogType.FileAndEvtLog);
                return null;
            }
            foreach (EnumItemDefinition item in enumDefinition.Children)
            {
                if (string.IsNullOrEmpty(item.IncludeIf) || _Device.IsFeatureSetMatch(item.IncludeIf))
                {
                    if (item.Value.ToString() == value.ToString())
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For a ConditionalEnumVariableDefinition the enumGroup argument is not used: every group
        /// of the variable's conditional enumeration is searched. For any other definition, the
        /// children of enumGroup's children are searched. Matching follows the same IncludeIf and
        /// string-comparison rules as GetMatchingEnumItemValue.
        /// </summary>
        private EnumItemDefinition GetMatchingCondtnEnumItemValue(object value, EnumGroupDefinition enumGroup, VariableDefinition variableDefinition)
        {

            if (value == null)
            {
                _Logger.Error($"JobPrintParametersManager :: GetMatchingCondtnEnumItemValue : Failed to get item, value is null", LogType.FileAndEvtLog);
                return null;
            }

            if (_Device == null)
            {
                _Logger.Error($"JobPrintParametersManager :: GetMatchingCondtnEnumItemValue : Failed to get item, Device pointer is null", LogType.FileAndEvtLog);
                return null;
            }

            if (variableDefinition is ConditionalEnumVariableDefinition)
            {
                var conditionalEnum = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum) as ConditionalEnumerationDefinition;
                if (conditionalEnum != null)
                {
                    foreach (EnumGroupDefinition group in conditionalEnum.Children)
                    {
                        foreach (EnumItemDefinition item in group.Children)
                        {
                            if (string.IsNullOrEmpty(item.IncludeIf) || _Device.IsFeatureSetMatch(item.IncludeIf))
                            {
                                if (item.Value.ToString() == value.ToString())
                                {
                                    return item;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (EnumGroupDefinition enumGrp in enumGroup.Children)
                {
                    foreach (EnumItemDefinition item in enumGrp.Children)
                    {
                        if (string.IsNullOrEmpty(item.IncludeIf) || _Device.IsFeatureSetMatch(item.IncludeIf))
                        {
                            if (item.Value.ToString() == value.ToString())
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Display comes from, in order of the checks, a plain enum label, a conditional enum
        /// label, or formatter output; if none applies, Display is left as it was. For Date
        /// variables the result is then replaced by the short date form when the value parses. When
        /// the device configuration is missing, the raw value is shown as is.
        /// </summary>
        private void SetValue(string value, VariableDefinition variableDefinition, ref DocumentVariable documentVariable)
        {
            // An empty value or no definition leaves the variable untouched, so Display stays
            // unset.
            if (string.IsNullOrEmpty(value) || variableDefinition == null)
            {
                return;
            }

            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Logger.Error($"JobPrintParameters :: SetValue : Failed to set value, _Device pointer is null", LogType.FileAndEvtLog);
                documentVariable.Display = value;
                return;
            }

            if (variableDefinition is EnumVariableDefinition)
            {
                // An enum whose definition or matching item cannot be found leaves Display unset
                // instead of falling back to the raw value.
                EnumerationDefinition enumDefinition = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum);
                if (enumDefinition != null)
                {
                    EnumItemDefinition matchedItem = GetMatchingEnumItemValue(value, enumDefinition);
                    if (matchedItem != null)
                    {
                        documentVariable.Display = _Device.ResourceProvider.GetString(matchedItem.Label);
                    }
                }
            }
            else if (variableDefinition is ConditionalEnumVariableDefinition)
            {
                var conditionalEnum = _Device.FDADeviceConfiguration.GetEnumeration(variableDefinition.Enum) as ConditionalEnumerationDefinition;
                //Get the conditional group
                if (conditionalEnum != null)
                {
                    foreach (EnumGroupDefinition group in conditionalEnum.Children)
                    {
                        if (group != null)
                        {
                            // The lookup runs once per group, and Display is overwritten on each
                            // call that finds a match, so the last match is the one shown.
                            EnumItemDefinition matchedConditionalEnumItem = GetMatchingCondtnEnumItemValue(value.ToString(), group, variableDefinition);
                            if (matchedConditionalEnumItem != null)
                            {
                                documentVariable.Display = _Device.ResourceProvider.GetString(matchedConditionalEnumItem.Label);
                            }

                        }
                    }
                }
            }
            else if (variableDefinition.Formatter != null)
            {
                // Formatter output is used only for non-enum variables, since the enum branches
                // above come first.
                documentVariable.Display = _Device.GetFormattedText(variableDefinition.Formatter, value, variableDefinition.DisplayFormat);
            }

            if (variableDefinition.DataType == "Date")
            {
                if (value == null || string.IsNullOrEmpty(value))
                {
                    documentVariable = null;
                }
                DateTime date = DateTime.MinValue;
                // DateTime.TryParse and ToShortDateString both use the current culture, so the
                // same value can parse and print differently on other systems.
                if (DateTime.TryParse(value.ToString(), out date))
                {
                    documentVariable.Display = date.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// Builds the nested Unit structure with an empty entry first, so any variable that names a
        /// unit gets a Unit object even when the lookup fails or the value does not parse. The
        /// entry's Name then comes from the fixed unit's label, from the unit enumeration, or from
        /// the handling for codes 255 and 253. Each entry is stamped with the current _Index.
        /// </summary>
        protected void SetUnit(string value, VariableDefinition variableDefinition, ref DocumentVariable documentVariable)
        {

            // A variable that names no unit gets no Unit object at all.
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.Unit))
            {
                return;
            }

            documentVariable.Unit = new Reports.Unit();
            documentVariable.Unit.EnumeratorVariable = new EnumeratorVariable();
            documentVariable.Unit.EnumeratorVariable.Variable = new FdtVariable();
            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry();
            var unitItemDefn = _Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);

            if (unitItemDefn != null)
            {
                if (unitItemDefn is FixedUnitVariableDefinition)
                {
                    // For a fixed unit the value argument is ignored, and the label is resolved
                    // through the resource provider.
                    documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry { Name = _Device.ResourceProvider.GetString(unitItemDefn.Label), Index = _Index };
                }
                else if (unitItemDefn is PVUnitVariableDefinition)
                {
                    int unitCode = 0;
                    // A unit code that does not parse as an integer leaves the empty entry in
                    // place.
                    if (!int.TryParse(value, out unitCode))
                    {
                        return;
                    }
                    //1.Get the Enum definition for this unit variable
                    var unitText = GetUnitText(variableDefinition.Name, unitCode);
                    documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry { Name = _Device.ResourceProvider.GetString(unitText), Index = _Index };
                }
                else
                {
                    int unitCode = 0;
                    if (!int.TryParse(value, out unitCode))
                    {
                        return;
                    }
                    // Codes 255 and 253 skip the enumeration lookup: the entry reads "Special"
                    // when no SpecialUnit is configured, and otherwise the value string itself is
                    // used as the resource key.
                    if (unitCode == 255 || unitCode == 253)
                    {
                        if (string.IsNullOrEmpty(unitItemDefn.SpecialUnit))
                        {
                            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry { Name = "Special", Index = _Index };
                        }
                        else
                        {
                            documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry { Name = _Device.ResourceProvider.GetString(value), Index = _Index };
                        }
                        return;
                    }
                    //1.Get the Enum definition for this unit variable
                    var unitText = GetUnitText(variableDefinition.Name, unitCode);
                    documentVariable.Unit.EnumeratorVariable.Variable.EnumeratorEntry = new Reports.EnumeratorEntry { Name = _Device.ResourceProvider.GetString(unitText), Index = _Index };
                }
            }
        }

        /// <summary>
        /// Returns the read list in order: variable, unit variables, lower limit, upper limit. Each
        /// name is added once, so a variable that serves as both limits, for example, is read only
        /// a single time.
        /// </summary>
        private DataReadWrite.DpiList<DataReadWrite.ReadSpecifier> GetItemsToRead(VariableDefinition variableDefinition)
        {

            DataReadWrite.DpiList<DataReadWrite.ReadSpecifier> itemsToRead = new DataReadWrite.DpiList<DataReadWrite.ReadSpecifier>();
            var varItem = new DataReadWrite.ReadSpecifier(variableDefinition.Name);
            if (varItem != null)
            {
                // The list is still empty here, so the main variable is always added.
                if (itemsToRead.Find(I => I.Name.Equals(varItem.Name)) == null)
                {
                    itemsToRead.Add(varItem);
                }
            }
            var unitItems = GetUnitVariable(variableDefinition);
            if (unitItems != null)
            {
                foreach (var item in unitItems)
                {
                    if (item != null)
                    {
                        // The name check also drops duplicates within the unit list itself.
                        if (itemsToRead.Find(I => I.Name.Equals(item.Name)) == null)
                        {
                            itemsToRead.Add(item);
                        }

                    }
                }
            }

            var lowerLimitItem = GetLowerLimitVariable(variableDefinition);
            if (lowerLimitItem != null)
            {
                if (itemsToRead.Find(I => I.Name.Equals(lowerLimitItem.Name)) == null)
                {
                    itemsToRead.Add(lowerLimitItem);
                }
            }

            var upperLimitItem = GetUpperLimitVariable(variableDefinition);
            if (upperLimitItem != null)
            {
                if (itemsToRead.Find(I => I.Name.Equals(upperLimitItem.Name)) == null)
                {
                    itemsToRead.Add(upperLimitItem);
                }
            }
            return itemsToRead;
        }

        /// <summary>
        /// Fixed units produce an empty list, since their text comes from the configuration.
        /// Special units add the unit variable and the SpecialUnit variable; PV units add every
        /// child of each group under the unit definition; any other unit adds the unit variable
        /// alone.
        /// </summary>
        private DataReadWrite.DpiList<DataReadWrite.ReadSpecifier> GetUnitVariable(VariableDefinition variableDefinition)
        {
            DataReadWrite.DpiList<DataReadWrite.ReadSpecifier> item = new DataReadWrite.DpiList<DataReadWrite.ReadSpecifier>();

            // Only a null Unit returns early here; an empty name is still passed to
            // GetVariableDefinition.
            if (variableDefinition == null || variableDefinition.Unit == null)
                return item;

            VariableDefinition unitItemDefn = _Device.FDADeviceConfiguration.GetVariableDefinition(variableDefinition.Unit);
            if (unitItemDefn != null && !(unitItemDefn is FixedUnitVariableDefinition))
            {
                if (unitItemDefn is SpecialUnitVariableDefinition)
                {
                    item.Add(new DataReadWrite.ReadSpecifier(unitItemDefn.Name));
                    item.Add(new DataReadWrite.ReadSpecifier(unitItemDefn.SpecialUnit));

                }
                else if (unitItemDefn is PVUnitVariableDefinition)
                {
                    foreach (IConfigurationElement child in unitItemDefn.Children)
                    {
                        GroupDefinition groupItem = (GroupDefinition)child;
                        if (groupItem != null)
                        {
                            groupItem.Children.ToList().ForEach(GI =>
                            {
                                if (GI != null)
                                {
                                    item.Add(new DataReadWrite.ReadSpecifier(GI.Name));
                                }
                            });
                        }
                    }
                }
                else
                {
                    item.Add(new DataReadWrite.ReadSpecifier(unitItemDefn.Name));
                }
            }
            return item;
        }

        /// <summary>
        /// Returns null, logged at Info level, when no lower limit is named; GetItemsToRead then
        /// skips it.
        /// </summary>
        private DataReadWrite.ReadSpecifier GetLowerLimitVariable(VariableDefinition variableDefinition)
        {
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.LowerLimit))
            {
                _Logger.Info("JobPrintParameters :: GetLowerLimitVariable : Failed to get LowerLimit variable, VariableDefinition is null", LogType.FileAndEvtLog);
                return null;
            }
            return new DataReadWrite.ReadSpecifier(variableDefinition.LowerLimit);
        }

        /// <summary>
        /// Same as GetLowerLimitVariable, for the upper limit name.
        /// </summary>
        private DataReadWrite.ReadSpecifier GetUpperLimitVariable(VariableDefinition variableDefinition)
        {
            if (variableDefinition == null || string.IsNullOrEmpty(variableDefinition.UpperLimit))
            {
                _Logger.Info("JobPrintParameters :: GetUpperLimitVariable : Failed to get unit variable, VariableDefinition is null", LogType.FileAndEvtLog);
                return null;
            }
            return new DataReadWrite.ReadSpecifier(variableDefinition.UpperLimit);
        }

        /// <summary>
        /// Resolves a unit code to a label resource key by going from the item name to its unit
        /// definition. A fixed unit yields its Value; an enum unit yields the label of the first
        /// enum item whose value equals the code. Any break in the chain returns an empty string.
        /// </summary>
        private string GetUnitText(string name, int unitCode)
        {
            string unitText = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                _Logger.Error($"FDADeviceConfiguration :: GetUnitText : Failed to get unit Text, Item name is empty", LogType.FileAndEvtLog);
                return unitText;
            }
            if (_Device == null || _Device.FDADeviceConfiguration == null)
                return unitText;

            VariableDefinition itemDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(name);
            if (itemDefinition == null || string.IsNullOrEmpty(itemDefinition.Unit))
            {
                _Logger.Error($"FDADeviceConfiguration :: GetUnitDefinitionForItem : Failed to get Unit Defintion for {name}, DataItemDefinition is null", LogType.FileAndEvtLog);
                return unitText;
            }

            VariableDefinition unitItemDefn = _Device.FDADeviceConfiguration.GetVariableDefinition(itemDefinition.Unit);
            if (unitItemDefn == null)
                return unitText;

            // The unit kind is chosen by comparing the TypeOf string, not by a type test as in the
            // other methods.
            if (unitItemDefn.TypeOf == "FixedUnitVariable")
            {
                //Value is the actual Unit text
                unitText = unitItemDefn.Value;
            }
            else
            {
                // Unit definitions that are neither fixed nor an EnumVariableDefinition with an
                // Enum name yield an empty string.
                EnumVariableDefinition unitItemDataEnum = unitItemDefn as EnumVariableDefinition;
                if (unitItemDataEnum == null || string.IsNullOrEmpty(unitItemDataEnum.Enum))
                    return unitText;

                //1.Get the Enum definition for this unit variable
                EnumerationDefinition unitItemEnumDefn = _Device.FDADeviceConfiguration.GetEnumeration(unitItemDataEnum.Enum);
                if (unitItemEnumDefn != null)
                {
                    foreach (EnumItemDefinition enumItem in unitItemEnumDefn.Children)
                    {
                        int unitItemVal = 0;
                        // An item value that does not parse is read as 0, so such items match a
                        // unit code of 0.
                        int.TryParse(enumItem.Value, out unitItemVal);
                        if (unitItemVal == unitCode)
                        {
                            unitText = enumItem.Label;
                            break;
                        }
                    }
                }
            }
            return unitText;
        }

        /// <summary>
        /// Closes both reset events and drops the callbacks and logger when disposing, then lets
        /// the base class finish its own cleanup.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                if (_FormatterResetEvent != null)
                {
                    _FormatterResetEvent.Close();
                    _FormatterResetEvent = null;
                }

                if (_FeatureResetEvent != null)
                {
                    _FeatureResetEvent.Close();
                    _FeatureResetEvent = null;
                }
                _ProgressCallBack = null;
                _ErrorCallback = null;
                _Logger = null;
            }
            base.Dispose(isDisposed);
        }
        #endregion
    }
}
