/*
 * Writes DTM variables into the device's offline data and completes the job with true only when
 * every write reported a good status. The nested variable tree is first flattened into one list.
 * Every name is then checked against the device configuration before anything is written, so an
 * unknown name ends the job with no writes. Each value is taken out as a string according to its
 * FDT data type, converted to the device's declared type and written one at a time, waiting on
 * each write before the next.
 */
using System;
using System.Collections.Generic;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDPI;
using uDTM.Hart.Common.DataContracts;

namespace DeviceSD1.DTMBO.Jobs
{
    public class JobSetParameters : Job
    {
        /// <summary>
        /// Instance of the logger
        /// </summary>
        private ILogger _Logger = null;

        /// <summary>
        /// Instance of the Device
        /// </summary>
        private uDPI.Device.IServerDevice _Device;

        /// <summary>
        /// DTMVariables to be updated in the device
        /// </summary>
        private DtmVariables _DtmVariables;

        /// <summary>
        /// Error call back to communicate to DTM
        /// </summary>
        private uDTM.Common.ErrorCallback _ErrorCallback;

        /// <summary>
        /// List of DTMVaribles that are to be udated into the device
        /// </summary>
        private List<DtmVariable> _DtmVariableCollection;

        /// <summary>
        /// The collection starts empty and is filled by GetDtmVariableCollection during Execute.
        /// </summary>
        public JobSetParameters(IJobManager jobManager, IServerDevice device,
                                DtmVariables dtmVariables, uDTM.Common.ErrorCallback errorCallback,ILogger logger)
                               : base(jobManager)
        {
            _Device = device;
            _DtmVariables = dtmVariables;
            _ErrorCallback = errorCallback;
            _DtmVariableCollection = new List<DtmVariable>();
            _Logger = logger;
        }

        /// <summary>
        /// Runs synchronously: SetDtmVariables blocks on every write, and its bool becomes the job
        /// result.
        /// </summary>
        protected override void Execute()
        {
            (_AsyncResult as AsyncOperation<object>).Complete(SetDtmVariables());
        }

        private bool SetDtmVariables()
        {
            if (_DtmVariables == null)
            {
                _Logger.Error("JobSetParameters::SetDtmVariables:Failed to load DtmVariables.DtmVariables object is NULL.");
                return false;
            }

            GetDtmVariableCollection(_DtmVariables);

            // Validation covers the whole flattened list before any write, so a single unknown
            // name is reported through the error callback and leaves the device untouched.
            if(IsUnknownParametersAreChanged())
            {
                _ErrorCallback("Unknown Parameters are Changed");
                return false;
            }


            // Stays true unless a write callback reports a bad status; a failed write does not
            // stop the remaining writes.
            bool written = true;
            foreach (var dtmVariable in _DtmVariableCollection)
            {
                // Variables without a value or variant are skipped and do not affect the result.
                if (dtmVariable != null && dtmVariable.Value != null && dtmVariable.Value.Variant != null)
                {
                    string name = string.Empty;
                    string value = string.Empty;
                    switch (dtmVariable.Value.Variant.DataType)
                    {
                        case FdtDataType.UnsignedInt:
                        case FdtDataType.SignedInt:
                        case FdtDataType.Float:
                        case FdtDataType.FdtFloat:
                        case FdtDataType.FdtDouble:
                        case FdtDataType.FdtDoubleWithUnits:
                            name = dtmVariable.Name;
                            value = dtmVariable.Value.Variant.NumberData.Number;
                            break;
                        case FdtDataType.Enum:
                        case FdtDataType.BitEnum:
                            name = dtmVariable.Name;
                            // Only the first enumerator entry's index is written, so the value to
                            // set must be the first entry in the list.
                            value = dtmVariable.Value.Variant.EnumeratorVariable.EnumeratorEntries.EnumeratorEntry[0].Index.ToString();
                            break;
                        case FdtDataType.VisibleString:
                        case FdtDataType.FdtVisibleStringWithUnits:
                        case FdtDataType.Double:
                        case FdtDataType.Bit:
                        case FdtDataType.PackedAscii:
                            name = dtmVariable.Name;
                            value = dtmVariable.Value.Variant.StringData.String;
                            break;
                        case FdtDataType.Time_Value:
                            {
                                name = dtmVariable.Name;
                                StringData time = dtmVariable.Value?.Variant?.StringData;
                                DateTime dateTime = DateTime.MinValue;
                                // If the text does not parse as a date, value stays empty.
                                // Otherwise only the short date in the current culture is kept,
                                // and the time of day is dropped.
                                if (DateTime.TryParse(time.String, out dateTime))
                                {
                                    value = dateTime.ToShortDateString();
                                }
                            }
                            break;
                        case FdtDataType.FdtDate:
                        case FdtDataType.FdtTime:
                            name = dtmVariable.Name;
                            value = dtmVariable.Value.Variant.TimeData.Time.ToString();
                            break;
                        case FdtDataType.OctetString:
                        case FdtDataType.EnvelopedOctetString:
                            name = dtmVariable.Name;
                            value = dtmVariable.Value.Variant.BinaryVariable.BinData;
                            break;
                        // Unlisted types leave name empty, so the definition lookup below uses an
                        // empty name.
                        default:
                            break;
                    }

                    var parameter = _Device.FDADeviceConfiguration.GetVariableDefinition(name);

                    // A missing definition returns false at once, leaving variables already
                    // written in place and the rest unwritten.
                    if (parameter == null)
                        return false;

                    // The string value is converted to the type the device configuration declares
                    // for the variable, not to the variant's own type.
                    var dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(parameter.DataType), value);

                    //Set the Write options
                    DpiList<WriteSpecifier> writeSpecifier = new DpiList<WriteSpecifier>() { new WriteSpecifier(name, dataValue) };
                    // Offline mode writes to the stored data rather than to the live device.
                    var context = new OperationContext()
                    {
                        OperationMode = OperationMode.Offline

                    };
                    // Waiting on the handle blocks until this write completes, so writes happen in
                    // list order.
                    _Device.Write(context, writeSpecifier, new DeviceWriteCallback((DpiList<WriteResult> writeResponse) =>
                    {
                        var writeResult = writeResponse.Find(W => W.IsStatusBad());
                        if (writeResult != null)
                        {
                            _Logger.Error($"JobSetParameters::SetDtmVariables: Exported Variable {name} failed to write OfflineDatabase");
                            written = false;
                        }
                    }
                    ), null, null).AsyncWaitHandle.WaitOne();
                }
            }
            return written;
        }

        /// <summary>
        /// Recursively appends variables from this node and then from each nested list. It appends
        /// to the existing collection, so a second call would duplicate entries.
        /// </summary>
        private void GetDtmVariableCollection(DtmVariables dtmVariables)
        {
            if (dtmVariables == null)
            {
                _Logger.Error("JobSetParameters::GetDtmVariableCollection:failed to load DtmVariables.");
                return;
            }
            foreach (var variable in dtmVariables.DtmVariable)
            {
                _DtmVariableCollection.Add(variable);
            }
            foreach (var item in dtmVariables.DtmVariableList)
            {
                GetDtmVariableCollection(item);
            }
        }

        /// <summary>
        /// Returns true at the first non-null variable whose name has no definition in the device
        /// configuration; null entries are ignored.
        /// </summary>
        bool IsUnknownParametersAreChanged()
        {
            foreach (var dtmVariable in _DtmVariableCollection)
            {
                if (dtmVariable == null)
                    continue;

                if (_Device.FDADeviceConfiguration.GetVariableDefinition(dtmVariable.Name)== null)
                {
                    _Logger.Error($"JobSetParameters:: IsUnknownParametersAreChanged : VariableDefinition is not found for {dtmVariable.Name}");
                    return true;
                }
            }
               
            return false;
        }
        /// <summary>
        /// Drops references and empties the variable list when disposing managed state; the device
        /// reference is kept.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                if (_DtmVariables != null)
                {
                    _DtmVariables = null;
                }
                if (_ErrorCallback != null)
                {
                    _ErrorCallback = null;
                }
                if (_DtmVariableCollection != null)
                {
                    _DtmVariableCollection.Clear();
                    _DtmVariableCollection = null;
                }
                if (_Logger != null)
                {
                    _Logger = null;
                }
            }
            base.Dispose(isDisposed);
        }
    }
}
