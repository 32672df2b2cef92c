/*
 * Runs one device write as a job. Execute takes the serialized operation context and
 * write-specifier list given to the constructor and deserializes both. It hands them to the
 * device's asynchronous Write and completes the job's async operation with the serialized write
 * results. Empty inputs, a failed deserialization and a null device response all complete the
 * operation with an empty string instead of throwing, so callers must treat an empty result as
 * failure.
 */
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common.JobManager;
using uDTM.DataTypes;

namespace DeviceSD1.DTMBO.Jobs
{
    public class JobDeviceWrite : Job
    {
        #region Variable Declaration
        /// <summary>
        /// Device that performs the write; its callback, not Execute, completes the job.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;

        /// <summary>
        /// Serialized OperationContext, deserialized only when Execute runs.
        /// </summary>
        private string _Context = string.Empty;
        /// <summary>
        /// Serialized DpiList&lt;WriteSpecifier&gt; describing the items and values to write.
        /// </summary>
        private string _ItemsToWrite = string.Empty;

        #endregion


        #region Constructor

        public JobDeviceWrite(IJobManager jobManager, string context, string itemsToWrite, IServerDevice device, ILogger logger)
           : base(jobManager)
        {
            _Context = context;
            _ItemsToWrite = itemsToWrite;
            _Device = device;
            _Log = logger;
        }

        /// <summary>
        /// Same as the other constructor, but passes a caller-chosen job id to the base Job.
        /// </summary>
        public JobDeviceWrite(System.Guid jobId, IJobManager jobManager, string context, string itemsToWrite, IServerDevice device, ILogger logger)
           : base(jobId, jobManager)
        {
            _Context = context;
            _ItemsToWrite = itemsToWrite;
            _Device = device;
            _Log = logger;
        }

        #endregion

        #region Protected Method

        protected override void Execute()
        {
            // Checked first so an empty string never reaches the serializer. The job still
            // completes, with an empty string, so a waiting caller is not left waiting.
            if (string.IsNullOrEmpty(_Context) || string.IsNullOrEmpty(_ItemsToWrite))
            {
                _Log.Error("JobDeviceRead::Execute:Failed to write the parameters, input arguments are invalid", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            var context = Serializer<OperationContext>.Deserialize(_Context);
            if (context == null)
            {
                _Log.Error("JobDeviceRead::Execute:Failed to write the parameters, unable to deserialize the operation context", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            // A null result means the text could not be turned into a write-specifier list, and
            // nothing is sent to the device.
            var writeSpecifier = Serializer<DpiList<WriteSpecifier>>.Deserialize(_ItemsToWrite);
            if (writeSpecifier == null)
            {
                _Log.Error("JobDeviceRead::Execute:Failed to write the parameters, unable to deserialize the WriteSpecifiers", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            // Execute returns right after starting the write; the job finishes only when the
            // device invokes this callback.
            _Device.Write(context, writeSpecifier, (writeResult) =>
             {
                 // A null response gets the same empty-string result as bad input, but nothing is
                 // logged for it.
                 if (writeResult == null)
                 {
                     (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
                 }
                 var response = Serializer<DpiList<WriteResult>>.Serialize(writeResult, null);
                 (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(response);
             }, null, null);
        }

        /// <summary>
        /// Clears the references only on explicit disposal, then lets the base class release its
        /// own state.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Device = null;
                _Log = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
