/*
 * Runs the device's download as a cancellable job. Execute starts BeginDownload with a fresh
 * transaction id and forwards progress, abort and error notifications to the callbacks given to
 * the constructor, converting progress and abort data into the job layer's types. The completion
 * callback calls EndDownload and completes the job's async operation with its result. A
 * cancellation raised by EndDownload completes with true, and an exception while starting
 * completes with false. Cancel uses the handle stored by Execute, so it reaches the device only
 * once the download has begun.
 */
using System;
using uDPI.Device;
using uDPI.Log;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.JobManager;
namespace DeviceSD1.DTMBO.Jobs
{
    internal class JobDownloadParameters : Job
    {
        #region Variable Declaration
        private IServerDevice _Device;
        private ILogger _Logger;
        /// <summary>
        /// These callbacks may be null; each is checked before it is invoked.
        /// </summary>
        private ProgressCallback _ProgressCallBack;
        private AbortCallback _AbortCallBack;
        private ErrorCallback _ErrorCallback;
        /// <summary>
        /// Handle returned by BeginDownload, kept so Cancel can stop this particular transfer. It
        /// stays null until Execute has started the download.
        /// </summary>
        private IAsyncResult _DeviceAsyncResult;
        private string _DownloadSection = "downloadSection";
        #endregion

        #region Constructor

        public JobDownloadParameters(IJobManager jobManager, 
                                     IServerDevice device, 
                                     ILogger logger, 
                                     ProgressCallback progressCallback, 
                                     ErrorCallback errorCallback, 
                                     AbortCallback abortCallback) 
                                : base(jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _ErrorCallback = errorCallback;
            _AbortCallBack = abortCallback;
        }

        public JobDownloadParameters(System.Guid jobId, 
                                    IJobManager jobManager, 
                                    IServerDevice device, 
                                    ILogger logger, 
                                    ProgressCallback progressCallback, 
                                    ErrorCallback errorCallback, 
                                    AbortCallback abortCallback) 
                                    : base(jobId, jobManager)
        {
            _Device = device;
            _Logger = logger;
            _ProgressCallBack = progressCallback;
            _ErrorCallback = errorCallback;
            _AbortCallBack = abortCallback;
        }
        #endregion

        #region Protected Method

        protected override void Execute()
        {
            // Captured by the completion callback, which overwrites it with EndDownload's result
            // before completing the job.
            bool downloadResult = true;
            try
            {
                // If cancellation was already requested and this throws, the catch below completes
                // the job with false and no transfer starts.
                ThrowIfCancellationRequested();

                // Guid.NewGuid gives each download its own transaction id.
                _DeviceAsyncResult = _Device.BeginDownload(Guid.NewGuid(), (progress) =>
                {
                    // Copies the percentage, transaction id and message into the job layer's
                    // ProgressInfo before forwarding it.
                    var monitorProgress = new ProgressInfo(progress.PercentComplete, progress.TransactionId) { Message = progress.Message };
                    if (_ProgressCallBack != null)
                        _ProgressCallBack(monitorProgress);
                }, (abortMessage) =>
                {
                    // Only the abort details are passed on, wrapped in an AbortMessage.
                    if (_AbortCallBack != null)
                        _AbortCallBack(new AbortMessage(abortMessage.Details));
                }, (errorMessage) =>
                {

                    if (_ErrorCallback != null)
                        _ErrorCallback(errorMessage);
                }, (asyncResult) =>
                {
                    try
                    {
                        // EndDownload's return value becomes the job's result. A cancellation is
                        // logged and then completed as true, not treated as a failure.
                        downloadResult = _Device.EndDownload(asyncResult);
                    }
                    catch (DpiAsyncOperationCancelledException cancelEx)
                    {
                        _Logger.Exception(string.Format("JobDownloadParameters::Execute:Exception occured during the upload operations. Exception Message => {0}", cancelEx.Message), cancelEx,LogType.Logtype);
                        (_AsyncResult as AsyncOperation<object>).Complete(true);
                        return;
                    }
                    (_AsyncResult as AsyncOperation<object>).Complete(downloadResult);
                }, null);
            }
            catch (Exception ex)
            {
                // Exceptions raised while starting the download are logged and complete the job
                // with false.
                _Logger.Exception(string.Format("JobDownloadParameters::Execute:Exception occured during the download operation. Exception Message => {0}", ex.Message), ex,LogType.Logtype);
                (_AsyncResult as AsyncOperation<object>).Complete(false);
            }

        }

        /// <summary>
        /// Stops the device transfer first when one has been started, then cancels the base job.
        /// Before Execute has stored a handle, only the base job is cancelled.
        /// </summary>
        public override void Cancel()
        {
            if ((_Device == null) || (_DeviceAsyncResult == null))
            {
                base.Cancel();
                return;
            }
            _Device.CancelUploadDownload(_DeviceAsyncResult);
            base.Cancel();
        }

        /// <summary>
        /// On explicit disposal, clears the device, the logger and all three callbacks before the
        /// base cleanup.
        /// </summary>
        protected override void Dispose(bool isDisposed)
        {
            if (isDisposed)
            {
                _Device = null;
                _Logger = null;
                _ProgressCallBack = null;
                _AbortCallBack = null;
                _ErrorCallback = null;
            }

            base.Dispose(isDisposed);
        }
        #endregion
    }
}
