/*
 * Compares the stored offline values of a device's upload items with the values read from the
 * connected device, and completes the job's asynchronous result with an OnlineCompareResult.
 * Execute gets the item list from the configuration, then reads it once in offline mode and once
 * in online mode, blocking on each read in turn. The online callback walks the offline results and
 * skips items whose storage type is "Dynamic". It records every differing value as an
 * EnumeratorEntry; if there are no differences, the status is equal. A bad status in either read
 * sets a hardware communication error instead of a comparison.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common.JobManager;
using uDTM.Common;
using uDPI.DataTypes;
using uDPI.Common;
using uDPI.Delegates;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;

namespace DeviceSD1.DTMBO.Jobs
{
    class JobOnlineCompare : Job
    {
        #region private members
        /// <summary>
        /// device
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// logger
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// progress delegate for onlinecompare for cancel operation with ttcn
        /// </summary>
        private ProgressCallback _ProgressCallBack;

        /// <summary>
        /// Abort delegate for abort online compare operation with ttcn 
        /// </summary>
        private AbortCallback _AbortCallBack;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobManager">jobmanager</param>
        /// <param name="device">device</param>
        /// <param name="logger">logger</param>
        /// <param name="progressCallback">progresscallback</param>
        /// <param name="abortCallback">abortcallback</param>
        public JobOnlineCompare(IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback)
            : base(jobManager)
        {
            // Both constructors store the same device, logger and callbacks; only the base job id
            // differs.
            _Device = device;
            _Log = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobId">job id</param>
        /// <param name="jobManager">jobmanager</param>
        /// <param name="device">device</param>
        /// <param name="logger">logger</param>
        /// <param name="progressCallback">progresscallback</param>
        /// <param name="abortCallback">abortcallback</param>
        public JobOnlineCompare(Guid jobId, IJobManager jobManager, IServerDevice device, ILogger logger, ProgressCallback progressCallback, AbortCallback abortCallback)
            : base(jobId, jobManager)
        {
            _Device = device;
            _Log = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Execute operation
        /// </summary>
        protected override void Execute()
        {
            // Without a device, the result is completed at once with no comparison filled in.
            OnlineCompareResult onlineCompareResult = new OnlineCompareResult();

            if (_Device == null)
            {
                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                return;
            }

            // A null or empty upload list is reported as equal rather than as an error.
            DpiList<ReadSpecifier> parameters = GetParameterCollection();
            if (parameters == null || parameters.Count <= 0)
            {
                _Log.Debug("JobOnlineCompare::Compare: No parameters found to compare the data.");
                onlineCompareResult.CompareResult = new CompareResult() { StatusFlag = CompareStatusFlag.equal };
                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                return;
            }

            // The entry list is created up front so the online callback can append mismatches;
            // StatusFlag is not set at this point.
            onlineCompareResult.CompareResult = new CompareResult()
            {
                StatusInformation = new StatusInformation() { EnumeratorEntries = new List<EnumeratorEntry>() }
            };

            #region Offline read data for all the parameters
            DpiList<ReadResult> dtmInstanceParameters = null;

            OperationContext offlineReadContext = new OperationContext()
            {
                OperationMode = OperationMode.OffLine
            };

            // A bad status in any offline result records a hardware error and leaves
            // dtmInstanceParameters null. The online read is then never started.
            DeviceReadCallback offlineReadCallback = delegate(DpiList<ReadResult> readResponse)
            {
                ReadResult badReadresult = readResponse.Find(R => R.IsStatusBad());
                if (badReadresult != null)
                {
                    FdtCommunicationError commError = new FdtCommunicationError()
                    {
                        CommunicationErrorAttr = CommunicationErrorsEnum.hardwareError,
                        Tag = "Failed to read dtm instance data set."
                    };
                    onlineCompareResult.CommunicationError = commError;
                    return;
                }

                dtmInstanceParameters = readResponse;
            };

            // Blocking on the wait handle makes the offline data available before the online read
            // begins.
            _Device.Read(offlineReadContext, parameters, offlineReadCallback, null, null).AsyncWaitHandle.WaitOne();
            #endregion

            // Offline failures complete here, with CompareResult still holding the empty entry
            // list.
            if (onlineCompareResult.CommunicationError != null)
            {
                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                return;
            }

            #region Prepare Online device Context and GetValues to monitor the items which is not not dynamic	

            DpiList<ReadResult> deviceInstanceParameters = null;
            OperationContext readContext = new OperationContext()
            {
                OperationMode = OperationMode.OnLine
            };

            // The online callback performs the comparison itself and completes the result on every
            // path it takes.
            DeviceReadCallback readCallback = delegate(DpiList<ReadResult> readResults)
            {
                ReadResult badReadresult = readResults.Find(R => R.IsStatusBad());

                if (badReadresult != null)
                {
                    FdtCommunicationError commError = new FdtCommunicationError()
                    {
                        CommunicationErrorAttr = CommunicationErrorsEnum.hardwareError,
                        Tag = "Failed to read device instance data set."
                    };
                    // A failed online read reports only the communication error; CompareResult is
                    // cleared.
                    onlineCompareResult.CommunicationError = commError;
                    onlineCompareResult.CompareResult = null;
                    ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                    return;
                }

                deviceInstanceParameters = readResults;
                // index counts only mismatches, so entries are numbered 0, 1, 2 in the order of
                // the offline results.
                UInt32 index = 0;
                bool hasDifferences = false;
                foreach (ReadResult dtmInstanceParameter in dtmInstanceParameters)
                {
                    if (dtmInstanceParameter != null)
                    {
                        // Items with no definition in the configuration are logged and skipped,
                        // and are not counted as differences.
                        VariableDefinition varDefinition = _Device.FDADeviceConfiguration.GetVariableDefinition(dtmInstanceParameter.Name);
                        if (varDefinition == null)
                        {
                            _Log.Error(String.Format("JobOnlineCompare::Compare: VariableDefinition is Null for ItemName = {0}", dtmInstanceParameter.Name));
                            continue;
                        }
                        // Only a storage type exactly equal to "Dynamic" is excluded from the
                        // comparison.
                        if (!varDefinition.StorageType.Equals("Dynamic"))
                        {
                            if (deviceInstanceParameters == null)
                            {
                                onlineCompareResult.CompareResult = null;
                                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                                return;
                            }
                            // The online value is matched by name. If an item is absent from the
                            // online results, the whole comparison stops with notCompared and
                            // keeps any entries already collected.
                            ReadResult odInstanceParameter = (from P in deviceInstanceParameters where P.Name == dtmInstanceParameter.Name select P).FirstOrDefault();

                            if (odInstanceParameter == null)
                            {
                                onlineCompareResult.CompareResult.StatusFlag = CompareStatusFlag.notCompared;
                                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                                return;
                            }
                            String odInstanceValue = String.Empty;
                            String dtmInstanceValue = String.Empty;
                            // Numeric Float values are formatted to two decimals before comparing.
                            // Offline 1.004 and online 1.0 both give "1.00" and count as equal,
                            // while 1.006 gives "1.01" and differs.
                            if (varDefinition.DataType.Equals("Float"))
                            {
                                odInstanceValue = odInstanceParameter.GetValue() == null ? String.Empty : String.Format("{0:0.00}", odInstanceParameter.GetValue());
                                dtmInstanceValue = dtmInstanceParameter.GetValue() == null ? String.Empty : String.Format("{0:0.00}", dtmInstanceParameter.GetValue());
                            }
                            else
                            {
                                // Other types compare by their ToString text; a null value on
                                // either side becomes an empty string.
                                odInstanceValue = odInstanceParameter.GetValue() == null ? String.Empty : odInstanceParameter.GetValue().ToString();
                                dtmInstanceValue = dtmInstanceParameter.GetValue() == null ? String.Empty : dtmInstanceParameter.GetValue().ToString();
                            }

                            // The comparison is exact, case-sensitive string equality.
                            if (!odInstanceValue.Equals(dtmInstanceValue))
                            {
                                hasDifferences = true;
                                // The descriptor shows both sides' formatted text, so the entry
                                // explains the mismatch without another read.
                                String descriptor = String.Format("Dtm value = {0}, Device value = {1}", dtmInstanceValue, odInstanceValue);
                                EnumeratorEntry enumerator = new EnumeratorEntry()
                                {
                                    Index = index,
                                    Name = odInstanceParameter.Name,
                                    Descriptor = descriptor
                                };

                                onlineCompareResult.CompareResult.StatusInformation.EnumeratorEntries.Add(enumerator);
                                index++;
                            }
                        }
                    }
                }

                if (!hasDifferences)
                {
                    // With no differences, the status becomes equal and StatusInformation is
                    // cleared. When differences exist, StatusFlag is not set here and the entries
                    // carry the details.
                    onlineCompareResult.CompareResult.StatusFlag = CompareStatusFlag.equal;
                    onlineCompareResult.CompareResult.StatusInformation = null;
                    _Log.Debug("JobOnlineCompare::Compare: Values are equal");
                }
                else
                {
                    _Log.Debug("JobOnlineCompare::Compare: Values are not equal");
                }
                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
            };
            #endregion

            // Blocks until the online read's wait handle is signalled.
            _Device.Read(readContext, parameters, readCallback, null, null).AsyncWaitHandle.WaitOne();

            // If the online callback recorded a communication error, CompareResult is cleared and
            // the result is completed from here as well.
            if (onlineCompareResult.CommunicationError != null)
            {
                onlineCompareResult.CompareResult = null;
                ((AsyncOperation<object>)_AsyncResult).Complete(onlineCompareResult);
                return;
            }
        }

        /// <summary>
        /// get the parameter collection 
        /// </summary>
        /// <returns>list of parameters to be read.</returns>
        private DpiList<ReadSpecifier> GetParameterCollection()
        {
            // Returns an empty list when there is no configuration. Otherwise it returns whatever
            // GetUploadItems gives, which Execute also checks for null.
            DpiList<ReadSpecifier> readSpecifierList = new DpiList<ReadSpecifier>();

            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Error("JobOnlineCompare::GetParameterCollection: Failed to get Parameter Collection. FDA Configuration Object is null");
                return readSpecifierList;
            }

            return _Device.FDADeviceConfiguration.GetUploadItems();
        }

        /// <summary>
        /// Dispose Operation
        /// </summary>
        /// <param name="isDisposed"></param>
        protected override void Dispose(bool isDisposed)
        {
            // On the disposing path, the logger and both callbacks are cleared before the base job
            // disposes. The device reference is kept.
            if (isDisposed)
            {
                _Log = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
            }
            base.Dispose(isDisposed);
        }
        #endregion
    }
}
