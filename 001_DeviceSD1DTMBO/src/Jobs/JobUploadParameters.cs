/*
 * Runs a device upload asynchronously and turns its outcome into the job result. Execute starts
 * the upload and returns at once. The device's progress, abort and error notifications are
 * rewrapped into DTM contracts and passed to the caller's callbacks, while the completion callback
 * ends the upload and completes the job. The handle returned by the start call is kept so Cancel
 * can stop the device operation before cancelling the job.
 */
using uDPI.Device;
using uDPI.Log;
using System;
using uDTM.Common.JobManager;
using uDTM.Common;
using uDPI.DataTypes;
using uDPI.Util;
using uDTM.Hart.Common.DataContracts;

namespace DeviceSD1.DTMBO.Jobs
{
    class JobUploadParameters : Job
    {
        /// <summary>
        /// Instance of device
        /// </summary>
        private IServerDevice _Device;

        /// <summary>
        /// Instance of logger
        /// </summary>
        private ILogger _Logger;

        /// <summary>
        /// Callback for progress
        /// </summary>
        private uDTM.Common.ProgressCallback _ProgressCallBack;

        /// <summary>
        /// Callback for abrot
        /// </summary>
        private uDTM.Common.AbortCallback _AbortCallBack;

        /// <summary>
        /// Callback for Error
        /// </summary>
        private uDTM.Common.ErrorCallback _ErrorCallback;

        /// <summary>
        /// Acquired during the Device BeginUpload and to be used during device Abort
        /// </summary>
        private IAsyncResult _DeviceAsyncResult;
        
        public JobUploadParameters(IJobManager jobManager,
                                    IServerDevice device,
                                    ILogger logger,
                                    uDTM.Common.ProgressCallback progressCallback,
                                    uDTM.Common.AbortCallback abortCallback,
                                    uDTM.Common.ErrorCallback errorCallback) : base(jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
        }

        /// <summary>
        /// Same as the other constructor, but reuses a given job id.
        /// </summary>
        public JobUploadParameters(
                                    Guid jobId,
                                    IJobManager jobManager,
                                    IServerDevice device,
                                    ILogger logger,
                                    uDTM.Common.ProgressCallback progressCallback,
                                    uDTM.Common.AbortCallback abortCallback,
                                    uDTM.Common.ErrorCallback errorCallback) : base(jobId, jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _AbortCallBack = abortCallback;
            _ErrorCallback = errorCallback;
        }

        protected override void Execute()
        {
            // Captured by the completion callback, which stores the EndUpload result here.
            bool uploadResult = true;

            try
            {
                // Checked before the upload starts; any exception it raises is caught below and
                // completes the job with false.
                ThrowIfCancellationRequested();
                // Each upload gets a fresh transaction id, and the returned handle is stored for
                // Cancel.
                _DeviceAsyncResult = _Device.BeginUpload(Guid.NewGuid(), (ProgressInfo progress) =>
                     {
                         var progressInfo = new uDTM.Common.DataContracts.ProgressInfo(progress.PercentComplete, progress.TransactionId)
                         {
                             Message = progress.Message
                         };
                         _ProgressCallBack?.Invoke(progressInfo);
                     }, (AbortMessage abortMessage) =>
                     {
                         _AbortCallBack?.Invoke(new uDTM.Common.DataContracts.AbortMessage(abortMessage.Details));
                     }, (string errorMessage) =>
                     {
                         _ErrorCallback?.Invoke(errorMessage);
                     }, asyncResult =>
                     {
                         //Handling Exception with in this lambda itself because complete(or) abort the device operation internally the Exception is raised uDPI.Util.DpiAsyncOperationCancelledException.
                         try
                         {
                             // EndUpload returns the upload outcome that becomes the job result.
                             uploadResult = _Device.EndUpload(asyncResult);
                         }
                         catch(DpiAsyncOperationCancelledException E)
                         {
                             //If DP1 Upload operation aborted explicitely DPI throws DpiAsyncOperationCancelledException exception.
                             _Logger.Exception($"JobUploadParameter::Execute:Exception occured during the upload operations. Exception Message => {E.Message}", E);
                             (_AsyncResult as AsyncOperation<object>).Complete(true);
                             // An aborted upload is logged but completes the job with true, so a
                             // cancellation is not reported as a failed upload.
                             return;
                         }
                         (_AsyncResult as AsyncOperation<object>).Complete(uploadResult); 
                     }, null);
            }
            catch (Exception e)
            {
                // Failures raised while starting the upload complete the job with false.
                _Logger.Exception($"JobUploadParameter::Execute:Exception occured during the upload operations. Exception Message => {e.Message}", e);
                (_AsyncResult as AsyncOperation<object>).Complete(false);
            }
        }
        /// <summary>
        /// If no upload handle is stored yet, only the job is cancelled. Otherwise the device
        /// upload is cancelled first through the stored handle, then the job.
        /// </summary>
        public override void Cancel()
        {
            if (_Device == null || _DeviceAsyncResult == null)
            {
                base.Cancel();
                return;
            }
            _Device.CancelUploadDownload(_DeviceAsyncResult);
            base.Cancel();
        }
        /// <summary>
        /// Releases the device, logger and callbacks. Later device notifications then reach null
        /// callbacks, which the null-conditional invokes skip.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                _Device = null;
                _ErrorCallback = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _Logger = null;
            }
            base.Dispose(isDisposed);
        }
    }
}
