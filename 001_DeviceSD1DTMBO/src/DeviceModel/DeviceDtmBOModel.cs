/*
 * Adapts a device DTM business-object interface onto a device object that a factory creates, and
 * exposes each operation as a Begin/End pair, often with a Cancel method as well. Initialization
 * and communication enable and disable each run a lambda through the delegate's asynchronous
 * BeginInvoke. The delegate itself is carried as the async state so the matching End method can
 * recover it and call EndInvoke. All other operations are job objects that one shared JobManager
 * creates and starts; the End and Cancel methods find each job again by the Guid held in the
 * returned AsyncOperation. Calls must follow an order: construction, initialization to create the
 * device, enabling communication before disabling it, and Dispose last, because it clears the
 * shared fields that the operations read.
 */
using System;
using System.Collections.Generic;
using uDPI.Core;
using uDPI.Device;
using uDPI.Communication;
using uDPI.Interface;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.DtmCommunication;
using uDTM.Common.JobManager;
using uDTM.Executor;
using uDTM.DataTypes;
using uDTMBase.DeviceDtm.DeviceModel;
using DeviceSD1.DTMBO.Jobs;

namespace DeviceSD1.DTMBO.DeviceModel
{
    // For each Device DTM BO models we have to define a class with the same name as for the Device DTM class:
    // e.g.: Device DTM class "DeviceDtmBO" ... BO device DTM model class "DeviceDtmBOModel" (extension "Model")
    public class DeviceDtmBOModel : IUDeviceDtmBOModel, IDisposable
    {
        /// <summary>
        /// Set by the initialization lambda and passed to the online channel and to the jobs that
        /// take it; it is null before initialization finishes and after Dispose.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;
        /// <summary>
        /// Shared by every job-based operation: each Begin method registers a job here, and the
        /// matching End and Cancel methods locate that job by the Id of the AsyncOperation it
        /// returned.
        /// </summary>
        private JobManager _JobManager;
        private IOnlineCommunication _OnlineCommunication;
        private IOfflineCommunication _OfflineCommunication;
        /// <summary>
        /// A new instance is made on each BeginEnableCommunication, and BeginDisableCommunication
        /// uses whichever instance was made last.
        /// </summary>
        private IOnlineCommunicationChannel _OnlineCommChannel;
        /// <summary>
        /// Maps the string keys "0" to "59" to item names; it is filled once by the constructor,
        /// and the same reference is handed to the parameter-export and instance-data jobs.
        /// </summary>
        Dictionary<string, string> _ExportItemMap;

        #region IUDeviceDtmBOModel Members

        protected string _DTMPath = string.Empty;
        /// <summary>
        /// The constructor overwrites this default before any other member can read it; the value
        /// then goes to the device factory.
        /// </summary>
        private uint _LanguageID = 1033;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceDtmCommunication">Device DTM communication interface to communicate with connected devices</param>
        /// <param name="offlineCommunication">Interface for read/write devicedescription APIs</param>
        /// <param name="dtmPath">DTM install path</param>
        /// <param name="languageId">Language identifier</param>
        public DeviceDtmBOModel(IOnlineCommunication deviceDtmCommunication, IOfflineCommunication offlineCommunication, string dtmPath, uint languageId)
        {
            _OnlineCommunication = deviceDtmCommunication;
            _OfflineCommunication = offlineCommunication;
            // One logger per model, built from the install path and shared by both communication
            // channels and by all jobs.
            _Log = new Logger("uDPI", dtmPath);
            _DTMPath = dtmPath;
            _JobManager = new JobManager();
            this._LanguageID = languageId;
            // The map must be filled here, because jobs created later receive the dictionary
            // reference at the moment they are created.
            InitializeExportItemMap();
        }

        /// <summary>
        /// The asyncState argument is not used; the returned result's AsyncState is the delegate,
        /// which EndInitialize depends on.
        /// </summary>
        public IAsyncResult BeginInitialize(string dtmName, AsyncCallback callback, object asyncState)
        {
            // The lambda runs on the delegate's asynchronous invocation and sets _Device as a side
            // effect, so other members should not read _Device until EndInitialize has returned.
            Func<string, bool> func = (dtmname) =>
            {
                var assemblyInfo = GetPackageAssemblyInfo();

                // The offline channel is built before the device because the factory needs it. It
                // gets the device back through its Device property afterwards, so each ends up
                // referring to the other.
                var comm = new OfflineCommunicationChannel(_OfflineCommunication, _Log);

                _Device = DeviceFactory.CreateDevice(this._LanguageID, dtmName, assemblyInfo, comm);
                // A null device is the only case that returns before the channel is registered,
                // and EndInitialize then yields false.
                if (_Device == null)
                {
                    _Log.Error("DeviceDtmBOModel::BeginInitialize:Failed to create the device instance, device factory return null", LogType.Default);
                    return false;
                }

                // A false result is logged but does not return early: the channel is still
                // registered and linked below, and false reaches the caller through EndInitialize.
                bool result = _Device.Initialize();
                if (result == false)
                {
                    _Log.Error("DeviceDtmBOModel::BeginInitialize:Device initialization failed, return false", LogType.Default);
                }

                // Registers this same channel instance as the ICommunicationChannel in the
                // device's container.
                _Device?.Container.RegisterInstanceWithLifetimeManager<ICommunicationChannel>(comm);
                comm.Device = _Device;

                return result;

            };

            // Passing the delegate as the state object is what allows EndInitialize to cast
            // AsyncState back to Func<string, bool>.
            return func.BeginInvoke(dtmName, callback, func);
        }

        public bool EndInitialize(IAsyncResult asyncResult)
        {
            // EndInvoke blocks until the lambda finishes and rethrows any exception it raised. A
            // result from another Begin method fails the cast, giving null and a
            // NullReferenceException.
            return (asyncResult.AsyncState as Func<string, bool>).EndInvoke(asyncResult);
        }

        public IAsyncResult BeginEnableCommunication(AsyncCallback callback, object asyncState)
        {
            Func<bool> func = () =>
            {
                // Needs _Device from a finished initialization, and replaces any channel made by
                // an earlier call.
                this._OnlineCommChannel = new OnlineCommunicationChannel(_Device, _OnlineCommunication, _Log);
                // The channel's Begin and End calls run back to back, so the connection is made
                // synchronously on the delegate's worker; a null response is turned into false.
                var asyncObj = this._OnlineCommChannel.BeginEnableCommunication(null, null, null);
                var connectResponse = this._OnlineCommChannel.EndEnableCommunication(asyncObj);
                if (connectResponse == null)
                {
                    _Log.Error("DeviceDtmBOModel::BeginEnableCommunication:Failed to establish communication with device model, return false", LogType.Default);
                    return false;
                }
                else
                    return true;
            };
            // Follows the same pattern as initialization: the delegate goes in as the state object
            // so EndEnableCommunication can call EndInvoke on it.
            return func.BeginInvoke(callback, func);
        }

        public bool EndEnableCommunication(IAsyncResult asyncResult)
        {
            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }

        /// <summary>
        /// The invokeId and the error callback go to the validation job, while callback and
        /// asyncState go to BeginJob.
        /// </summary>
        public IAsyncResult BeginValidateDevice(Guid invokeId, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // CreateJob receives the job type followed by the arguments for that job. If the
            // created object is not that type, `as` gives null, no job starts, and the method
            // returns null.
            JobDeviceValidation job = _JobManager.CreateJob(typeof(JobDeviceValidation), invokeId, _JobManager, _Device, _Log, errorCallback) as JobDeviceValidation;
            if (job != null)
            {
                // The job starts under its own JobId, and the result is later expected to be an
                // AsyncOperation whose Id the End and Cancel methods read.
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            
            return resultAsyncOperation;
        }

        public bool EndValidateDevice(IAsyncResult asyncResult)
        {
            // Any result not returned by a JobManager-backed Begin method, including a null one,
            // makes `as` give null, and reading Id then throws a NullReferenceException.
            Guid id = (asyncResult as AsyncOperation).Id;
            // Unboxing the job's object result to bool throws if the job finished with null or
            // with a value of another type.
            return ((bool)_JobManager.EndJobWithResult(id));
        }

        public void CancelValidateDevice(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            // Cancellation goes through the manager by job id, so the result passed in must be one
            // returned by BeginValidateDevice.
            _JobManager.CancelJob(jobId);
        }

        public IAsyncResult BeginDisableCommunication(AsyncCallback callback, object asyncState)
        {
            Func<bool> func = () =>
            {
                // Uses the channel from the last BeginEnableCommunication. If there is none, the
                // resulting exception surfaces from EndInvoke in EndDisableCommunication.
                var asyncObj = this._OnlineCommChannel.BeginDisableCommunication(null, null, null);
                this._OnlineCommChannel.EndDisableCommunication(asyncObj);
                // The result is true on every normal completion; a failure shows up only as an
                // exception.
                return true;
            };
            return func.BeginInvoke(callback, func);
        }

        public bool EndDisableCommunication(IAsyncResult asyncResult)
        {

            return (asyncResult.AsyncState as Func<bool>).EndInvoke(asyncResult);
        }

        public void CancelDisconnect(IAsyncResult asyncResult)
        {
            // The null check comes first, then the type check, so the type of the exception tells
            // the caller which precondition failed.
            if (asyncResult == null)
                throw new ArgumentNullException("CancelDisConnect : Argument asyncResult  is null.");
            if (!(asyncResult is AsyncOperation<bool>))
                throw new InvalidCastException("CancelDisConnect : Argument asyncResult is not a AsyncOperation<bool> type.");

            (asyncResult as AsyncOperation<bool>).Cancel();
        }

        /// <summary>
        /// The print job receives the function call id, the operation mode and all three callbacks;
        /// only callback and asyncState go to BeginJob.
        /// </summary>
        public IAsyncResult BeginPrint(int funcCallID, OperationMode operationMode, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            JobPrintParameters job = _JobManager.CreateJob(typeof(JobPrintParameters), _JobManager, funcCallID, _Device, operationMode, _Log, progressCallBack, abortCallBack, errorCallBack) as JobPrintParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DocumentVariables EndPrint(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            // The cast throws InvalidCastException if the print job finished with a result of
            // another type.
            return (DocumentVariables)_JobManager.EndJobWithResult(id);
        }

        public void CancelPrint(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        /// <summary>
        /// The compare job gets the progress and abort callbacks but no error callback.
        /// </summary>
        public IAsyncResult BeginOnlineCompare(ProgressCallback progressCallBack, AbortCallback abortCallBack, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // Each compare creates a new job, so several compares can be registered with the
            // manager at the same time under different ids.
            JobOnlineCompare job = _JobManager.CreateJob(typeof(JobOnlineCompare), _JobManager, _Device, _Log, progressCallBack, abortCallBack) as JobOnlineCompare;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public OnlineCompareResult EndOnlineCompare(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (OnlineCompareResult)_JobManager.EndJobWithResult(id);
        }

        public void CancelOnlineCompare(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        public IAsyncResult BeginRead(String context, string itemsToRead, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // The context and item strings go unchanged to the read job, and EndRead returns the
            // string that the job produces.
            JobDeviceRead job = _JobManager.CreateJob(typeof(JobDeviceRead), _JobManager, context, itemsToRead, _Device, _Log) as JobDeviceRead;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public string EndRead(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (String)_JobManager.EndJobWithResult(id);
        }

        public void CancelRead(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        public IAsyncResult BeginWrite(String context, string itemToWrite, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // Mirrors BeginRead: the context and item strings go to the write job, and its string
            // result is what EndWrite returns.
            JobDeviceWrite job = _JobManager.CreateJob(typeof(JobDeviceWrite), _JobManager, context, itemToWrite, _Device, _Log) as JobDeviceWrite;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public string EndWrite(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (String)_JobManager.EndJobWithResult(id);
        }

        public void CancelWrite(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        /// <summary>
        /// The applicationDomain string and the export map are what set this job apart from the
        /// instance-list job.
        /// </summary>
        public IAsyncResult BeginGetParameters(string applicationDomain, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // The same map reference goes to every job that takes it, so changing the map after
            // construction would affect jobs created afterwards.
            JobGetParameters job = _JobManager.CreateJob(typeof(JobGetParameters), _JobManager, applicationDomain, _ExportItemMap, _Device, _Log) as JobGetParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmVariables EndGetParameters(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmVariables)_JobManager.EndJobWithResult(id);
        }

        /// <summary>
        /// The variables to set and the error callback go to the job; EndSetParameters then unboxes
        /// its result to bool.
        /// </summary>
        public IAsyncResult BeginSetParameters(DtmVariables dtmVariables, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            JobSetParameters job = _JobManager.CreateJob(typeof(JobSetParameters), _JobManager, _Device, dtmVariables, errorCallback, _Log) as JobSetParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public bool EndSetParameters(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (bool)_JobManager.EndJobWithResult(id);
        }

        // Get device status
        public IAsyncResult BeginGetDeviceStatus(AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // This job needs only the manager, the device and the log.
            JobGetDeviceStatus job = _JobManager.CreateJob(typeof(JobGetDeviceStatus), _JobManager, _Device, _Log) as JobGetDeviceStatus;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DeviceStatusConfiguration EndGetDeviceStatus(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DeviceStatusConfiguration)_JobManager.EndJobWithResult(id);
        }


        /// <summary>
        /// Builds the same job type with the same arguments as BeginGetSingleInstanceItemList, so
        /// both calls produce their lists the same way.
        /// </summary>
        public IAsyncResult BeginGetSingleDeviceDataItemList(AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            JobGetDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobGetDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log) as JobGetDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemInfoList EndGetSingleDeviceDataItemList(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemInfoList)_JobManager.EndJobWithResult(id);
        }

        /// <summary>
        /// The selection list is passed last to the read job, after the map, the device and the
        /// log.
        /// </summary>
        public IAsyncResult BeginSingleDeviceDataRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // This job type also serves BeginSingleInstanceRead, with the same argument order.
            JobReadDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobReadDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobReadDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemList EndSingleDeviceDataRead(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(id);
        }

        public IAsyncResult BeginSingleDeviceDataWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // Shares its job type with BeginSingleInstanceWrite; the item list to write is the
            // last argument.
            JobWriteDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobWriteDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobWriteDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemList EndSingleDeviceDataWrite(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(id);
        }
        public IAsyncResult BeginGetSingleInstanceItemList(AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // Same job type and arguments as the single-device-data item list.
            JobGetDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobGetDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log) as JobGetDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemInfoList EndGetSingleInstanceItemList(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemInfoList)_JobManager.EndJobWithResult(id);
        }

        public IAsyncResult BeginSingleInstanceRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            JobReadDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobReadDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobReadDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemList EndSingleInstanceRead(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(id);
        }

        public IAsyncResult BeginSingleInstanceWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            JobWriteDeviceInstanceParameters job = _JobManager.CreateJob(typeof(JobWriteDeviceInstanceParameters), _JobManager, _ExportItemMap, _Device, _Log, itemConfig) as JobWriteDeviceInstanceParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }
            return resultAsyncOperation;
        }

        public DtmItemList EndSingleInstanceWrite(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (DtmItemList)_JobManager.EndJobWithResult(id);
        }

        /// <summary>
        /// One cancel method serves the single-device-data and the single-instance operations,
        /// because each of them is a job found by its id.
        /// </summary>
        public void CancelSingleDeviceDataOperation(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        public IAsyncResult BeginUploadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {

            IAsyncResult resultAsyncOperation = null;
            // The invokeId comes before the manager in this argument list, as it does for the
            // validation job.
            JobUploadParameters job = _JobManager.CreateJob(typeof(JobUploadParameters), invokeId, _JobManager, _Device, _Log, progressCallBack, abortCallBack, errorCallback) as JobUploadParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }

            return resultAsyncOperation;
        }

        public bool EndUploadRequest(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (bool)_JobManager.EndJobWithResult(id);
        }

        public IAsyncResult BeginDownloadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult resultAsyncOperation = null;
            // Starts the download job with the invoke id and the device; its boolean result is
            // read by EndDownloadRequest.
            JobDownloadParameters job = _JobManager.CreateJob(typeof(JobDownloadParameters), invokeId, _JobManager, _Device, _Log, progressCallBack, errorCallback, abortCallBack) as JobDownloadParameters;
            if (job != null)
            {
                resultAsyncOperation = _JobManager.BeginJob(job.JobId, callback, asyncState);
            }

            return resultAsyncOperation;
        }

        public bool EndDownloadRequest(IAsyncResult asyncResult)
        {
            Guid id = (asyncResult as AsyncOperation).Id;
            return (bool)_JobManager.EndJobWithResult(id);
        }

        /// <summary>
        /// One cancel method serves both upload and download, because both are found by job id.
        /// </summary>
        public void CancelUploadDownloadOperation(IAsyncResult asyncResult)
        {
            Guid jobId = (asyncResult as AsyncOperation).Id;
            _JobManager.CancelJob(jobId);
        }

        #endregion

        /// <summary>
        /// Virtual so a derived model can name a different package; only the path comes from the
        /// constructor, and the other values are fixed strings.
        /// </summary>
        protected virtual AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            return new AssemblyPackageInformation("DeviceSD1.Package", "1.0.4.0", "a0dc82c0906bc0ae", _DTMPath);
        }

        private void InitializeExportItemMap()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so every key must stay
            // unique. The keys are strings, so lookups must use the string form, for example "7"
            // and not 7.
            _ExportItemMap = new Dictionary<string, string>();
            _ExportItemMap.Add("0", "DeviceFaultStatus");
            _ExportItemMap.Add("1", "gasConcentration");
            _ExportItemMap.Add("2", "percentRange");
            _ExportItemMap.Add("3", "loopCurrent");
            _ExportItemMap.Add("4", "upperRange_value");
            _ExportItemMap.Add("5", "lowerRange_value");
            _ExportItemMap.Add("6", "tag");
            _ExportItemMap.Add("7", "longTag");
            _ExportItemMap.Add("8", "gasConcentrationUnits");
            _ExportItemMap.Add("9", "transfer_function");
            _ExportItemMap.Add("10", "gasDampingValue");
            _ExportItemMap.Add("11", "private_label_distributor");
            _ExportItemMap.Add("12", "device_type");
            _ExportItemMap.Add("13", "device_id");
            _ExportItemMap.Add("14", "config_change_counter");
            _ExportItemMap.Add("15", "date");
            _ExportItemMap.Add("16", "write_protect");
            _ExportItemMap.Add("17", "descriptor");
            _ExportItemMap.Add("18", "message");
            _ExportItemMap.Add("19", "final_assembly_number");
            _ExportItemMap.Add("20", "universal_revision");
            _ExportItemMap.Add("21", "transmitter_revision");
            _ExportItemMap.Add("22", "software_revision");
            _ExportItemMap.Add("23", "hardware_revision");
            _ExportItemMap.Add("24", "loop_alarm_code");
            _ExportItemMap.Add("25", "loop_flags");
            _ExportItemMap.Add("26", "loop_current_mode");
            _ExportItemMap.Add("27", "polling_address");
            _ExportItemMap.Add("28", "response_preambles");
            _ExportItemMap.Add("29", "request_preambles");
            _ExportItemMap.Add("30", "max_num_device_variables");
            _ExportItemMap.Add("31", "Full_Scale_data");
            _ExportItemMap.Add("32", "Digit_Value_data");
            _ExportItemMap.Add("33", "Sensor_type_data");
            _ExportItemMap.Add("34", "Model_data");
            _ExportItemMap.Add("35", "Gas_Name_data");
            _ExportItemMap.Add("36", "inhibit_data");
            _ExportItemMap.Add("37", "Alarm_1st_data");
            _ExportItemMap.Add("38", "Alarm_delay_data");
            _ExportItemMap.Add("39", "Suppress_data");
            _ExportItemMap.Add("40", "Mainte_Out_data");
            _ExportItemMap.Add("41", "mainte_data");
            _ExportItemMap.Add("42", "Alarm_test_denst");
            _ExportItemMap.Add("43", "alarm_test_data");
            _ExportItemMap.Add("44", "Alarm_reset_data");
            _ExportItemMap.Add("45", "zero_cal_data");
            _ExportItemMap.Add("46", "zero_result_data");
            _ExportItemMap.Add("47", "Span_cal_denst");
            _ExportItemMap.Add("48", "span_cal_data");
            _ExportItemMap.Add("49", "span_result_data");
            _ExportItemMap.Add("50", "device_specific_status_0");
            _ExportItemMap.Add("51", "device_specific_status_1");
            _ExportItemMap.Add("52", "device_specific_status_17");
            _ExportItemMap.Add("53", "device_specific_status_18");
            _ExportItemMap.Add("54", "device_specific_status_19");
            _ExportItemMap.Add("55", "device_specific_status_21");
            _ExportItemMap.Add("56", "device_specific_status_22");
            _ExportItemMap.Add("57", "device_specific_status_23");
            _ExportItemMap.Add("58", "device_specific_status_24");
            _ExportItemMap.Add("59", "maintenance_mode");
        }

        #region IDisposable Members

        /// <summary>
        /// Calls only the disposing path, which is the one branch that clears fields.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposable)
        {
            // When the flag is false, the method does nothing.
            if (isDisposable)
            {
                // Once these fields are cleared, any later Begin, End or Cancel call dereferences
                // null and throws, so Dispose must come after all operations have finished.
                this._JobManager = null;
                this._OnlineCommunication = null;
                this._OfflineCommunication = null;
                this._OnlineCommChannel = null;
                if (_Device != null)
                {
                    // The device is the only object disposed here; the channels, the job manager
                    // and the logger are only dereferenced.
                    _Device.Dispose();
                }
                this._Device = null;
                this._Log = null;
                
            }
        }

        #endregion
    }
}
