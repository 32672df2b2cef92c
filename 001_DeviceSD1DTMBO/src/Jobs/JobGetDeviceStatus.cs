/*
 * Reports a device's health by reading its "DeviceFaultStatus" variable from the online device and
 * completing the job's asynchronous result with a DeviceStatusConfiguration. Execute first rejects
 * a missing device, configuration or variable definition with a failure status. Otherwise it
 * starts an online read whose callback turns the returned error or value into the status and
 * completes the result. Execute does not wait for that read, so on those paths completion happens
 * inside the callback, not in Execute itself.
 */
using System;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.JobManager;
using uDPI.Common;
using uDPI.Delegates;
using uDPI.DataTypes;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;

namespace DeviceSD1.DTMBO.Jobs
{
    public class JobGetDeviceStatus : Job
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
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobManager">jobmanager</param>
        /// <param name="device">device</param>
        /// <param name="logger">logger</param>
        public JobGetDeviceStatus(IJobManager jobManager, IServerDevice device, ILogger logger)
            : base(jobManager)
        {
            // Both constructors store the same device and logger; they differ only in whether the
            // base job receives an explicit id.
            _Device = device;
            _Log = logger;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="jobId">job id</param>
        /// <param name="jobManager">jobmanager</param>
        /// <param name="device">device</param>
        /// <param name="logger">logger</param>
        public JobGetDeviceStatus(Guid jobId, IJobManager jobManager, IServerDevice device, ILogger logger)
            : base(jobId, jobManager)
        {
            _Device = device;
            _Log = logger;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Execute operation
        /// </summary>
        protected override void Execute()
        {
            // The status starts as an empty DtmDeviceStatus. That empty status is what gets
            // completed if the read returns no result for the variable, or a null value.
            DeviceStatusConfiguration deviceStatus = new DeviceStatusConfiguration() { DtmDeviceStatus = new DtmDeviceStatus() };
            if (_Device == null || _Device.FDADeviceConfiguration == null)
            {
                // Completing and returning here keeps the code below from dereferencing a null
                // device or configuration.
                deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus(uDTM.DataTypes.StatusFlag.failure, BooleanType.false_, "Device", "the device or its configuration is missing");
                ((AsyncOperation<object>)_AsyncResult).Complete(deviceStatus);
                return;
            }

            VariableDefinition deviceFaultStatus = _Device?.FDADeviceConfiguration?.GetVariableDefinition("DeviceFaultStatus");
            if (deviceFaultStatus == null)
            {
                // A configuration without a variable of this name cannot be queried, so the job
                // fails with a "Variable" status instead of issuing a read.
                _Log.Error("JobGetDeviceStatus::Execute::Failed to get the device status, unable to get the device status variable from dtm configuration", LogType.GUI);
                deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus(uDTM.DataTypes.StatusFlag.failure, BooleanType.false_, "Variable", "unable to get the device status variable from dtm configuration");
                ((AsyncOperation<object>)_AsyncResult).Complete(deviceStatus);
                return;
            }

            // Online mode sends the read to the connected device rather than the stored data set,
            // at normal priority.
            OperationContext operationContext = new OperationContext()
            {
                OperationMode = OperationMode.OnLine,
                Priority = uDPI.Core.Priorities.Normal
            };

            DpiList<ReadSpecifier> readCollection = new DpiList<ReadSpecifier>();
            readCollection.Add(new ReadSpecifier(deviceFaultStatus.Name));

            #region Read from online device to get DeviceFaultStatus
            DeviceReadCallback readAsyncCallback = delegate(DpiList<ReadResult> readresults)
            {
                // Any result with a bad status fails the whole job. Its status code becomes the
                // status text passed to GetDtmDeviceStatus, with an empty description.
                ReadResult badReadResult = readresults.Find(R => R.IsStatusBad());
                if (badReadResult != null && badReadResult.IsStatusBad())
                {
                    _Log.Error(string.Format("JobGetDeviceStatus::Execute::Failed to get the device status, Dtm returns error status code {0}", badReadResult.StatusCode), LogType.GUI);
                    deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus(uDTM.DataTypes.StatusFlag.failure, BooleanType.false_,
                        badReadResult.StatusCode.ToString(), string.Empty);
                    ((AsyncOperation<object>)_AsyncResult).Complete(deviceStatus);

                    return;
                }

                if (badReadResult != null && badReadResult.DiagnosticInfo != null)
                {
                    _Log.Error(string.Format("JobGetDeviceStatus::Execute::Failed to get the device status, Dtm returns error status code {0}", badReadResult.StatusCode), LogType.GUI);
                    deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus(uDTM.DataTypes.StatusFlag.failure, BooleanType.false_,
                        badReadResult.StatusCode.ToString(), badReadResult.DiagnosticInfo.ErrorText.Text);
                    ((AsyncOperation<object>)_AsyncResult).Complete(deviceStatus);
                    return;
                }

                // The value is matched by the definition's name. If the result is missing or its
                // value is null, the untouched empty status from the start of Execute is
                // completed.
                ReadResult deviceFaultStatusReadResult = readresults.Find(R => R.Name.Equals(deviceFaultStatus.Name));
                if (deviceFaultStatusReadResult != null && deviceFaultStatusReadResult.GetValue() != null)
                {
                    string faultStatus = deviceFaultStatusReadResult.GetValue().ToString();
                    // A value equal to JobReadDeviceInstanceParameters.DeviceStatusType.Good, or
                    // an empty string, counts as healthy and gives StatusFlag.ok,
                    // BooleanType.false_ and empty strings. Any other text gives
                    // StatusFlag.failure, BooleanType.True and that text as the description.
                    bool healthy = faultStatus == JobReadDeviceInstanceParameters.DeviceStatusType.Good || faultStatus == string.Empty;
                    deviceStatus.DtmDeviceStatus = deviceStatus.DtmDeviceStatus.GetDtmDeviceStatus(healthy ? uDTM.DataTypes.StatusFlag.ok : uDTM.DataTypes.StatusFlag.failure, healthy ? BooleanType.false_ : BooleanType.True, string.Empty, healthy ? string.Empty : faultStatus);
                }
                ((AsyncOperation<object>)_AsyncResult).Complete(deviceStatus);
                return;
            };

            // The returned handle is not waited on; completion relies on the callback above
            // calling Complete.
            _Device.Read(operationContext, readCollection, readAsyncCallback, null, null);
            #endregion
        }

        /// <summary>
        /// Dispose operation
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // References are dropped only on the disposing path, before the base job disposes its
            // own state.
            if (isDisposable)
            {
                if (_Device != null)
                    _Device = null;
                if (_Log != null)
                    _Log = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
