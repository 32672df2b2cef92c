/*
 * Runs one device read as a job. Execute takes the serialized operation context and read-specifier
 * list given to the constructor and deserializes both. It passes them to the device's asynchronous
 * Read and completes the job's async operation with the serialized read results. Empty inputs, a
 * failed deserialization and a null device response all complete the operation with an empty
 * string instead of throwing, so callers must treat an empty result as failure.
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
    public class JobDeviceRead : Job
    {
        #region Variable Declaration

        /// <summary>
        /// Device that performs the read; its callback, not Execute, completes the job.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;

        /// <summary>
        /// Serialized OperationContext. It is deserialized only when Execute runs, so bad text is
        /// reported then and not in the constructor.
        /// </summary>
        private string _Context = string.Empty;
        /// <summary>
        /// Serialized DpiList&lt;ReadSpecifier&gt; naming the items to read.
        /// </summary>
        private string _ItemsToRead = string.Empty;

        #endregion

        #region Constructor

        public JobDeviceRead(IJobManager jobManager, string context, string itemsToRead, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            _Context = context;
            _ItemsToRead = itemsToRead;
            _Device = device;
            _Log = logger;
        }

        /// <summary>
        /// Same as the other constructor, but passes a caller-chosen job id to the base Job.
        /// </summary>
        public JobDeviceRead(System.Guid jobId, IJobManager jobManager, string context, string itemsToRead, IServerDevice device, ILogger logger)
            : base(jobId, jobManager)
        {
            _Context = context;
            _ItemsToRead = itemsToRead;
            _Device = device;
            _Log = logger;
        }
        #endregion

        #region Protected Method

        protected override void Execute()
        {
            // Checked before deserializing so an empty string never reaches the serializer. The
            // job still completes, with an empty string, so a waiting caller is not left waiting.
            if (string.IsNullOrEmpty(_Context) || string.IsNullOrEmpty(_ItemsToRead))
            {
                _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, input arguments are invalid", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            var context = Serializer<OperationContext>.Deserialize(_Context);
            if (context == null)
            {
                _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, unable to deserialize the operation context", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            var readSpecifier = Serializer<DpiList<ReadSpecifier>>.Deserialize(_ItemsToRead);
            if (readSpecifier == null)
            {
                _Log.Error("JobDeviceRead::Execute:Failed to read the parameters, unable to deserialize the ReadSpecifiers", LogType.Logtype);
                (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
            }

            // Execute returns right after this call; the job finishes only when the device invokes
            // the callback.
            _Device.Read(context, readSpecifier, (readResult) =>
            {
                // A null response gets the same empty-string result as bad input, but nothing is
                // logged for it.
                if (readResult == null)
                {
                    (_AsyncResult as uDTM.Common.AsyncOperation<object>).Complete(string.Empty); return;
                }
                var response = Serializer<DpiList<ReadResult>>.Serialize(readResult, null);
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
