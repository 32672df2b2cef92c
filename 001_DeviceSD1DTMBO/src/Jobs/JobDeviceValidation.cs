/*
 * Checks that the connected device matches the device definition this job was given. Execute reads
 * manufacturer_id, device_type and software_revision from the device in online mode and parses
 * each value as an integer into a DeviceIdentity. It then compares the vendor and device type
 * codes, as text, with the device definition. The job's async operation completes with true on a
 * match and false otherwise, and each failure also sends a readable message through the error
 * callback. The software revision is parsed but plays no part in the match.
 */
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDTM.Common;
using uDTM.Common.JobManager;
using ErrorCallback = uDTM.Common.ErrorCallback;

namespace DeviceSD1.DTMBO.Jobs
{
    public class JobDeviceValidation : Job
    {
        #region Variable declaration

        /// <summary>
        /// Device to read from; its DeviceDefinition also holds the expected vendor code and model.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;
        /// <summary>
        /// Receives user-facing messages whenever a value is missing, cannot be parsed or does not
        /// match.
        /// </summary>
        private ErrorCallback _ErrorCallback;

        #endregion

        #region Constructor

        public JobDeviceValidation(IJobManager jobManager,
                                   IServerDevice serverDevice ,
                                   ILogger logger, 
                                   ErrorCallback errorCallback)
            : base(jobManager)
        {
            _Device = serverDevice;
            _Log = logger;
            _ErrorCallback = errorCallback;
        }

        /// <summary>
        /// Overload that passes a caller-chosen job id to the base Job.
        /// </summary>
        public JobDeviceValidation(System.Guid jobId, 
                                    IJobManager jobManager, 
                                    IServerDevice serverDevice, 
                                    ILogger logger, 
                                    ErrorCallback errorCallback)
            : base(jobId, jobManager)
        {
            _Device = serverDevice;
            _Log = logger;
            _ErrorCallback = errorCallback;
        }
        #endregion

        #region Protected Method

        protected override void Execute()
        {
            DeviceIdentity identity = null;
            // These three names must match the names searched for with Find in the callback.
            // Renaming one side only leaves that value unread, so validation fails.
            DpiList<ReadSpecifier> readings = new DpiList<ReadSpecifier>();
            readings.Add(new ReadSpecifier("manufacturer_id"));
            readings.Add(new ReadSpecifier("device_type"));
            readings.Add(new ReadSpecifier("software_revision"));
            OperationContext context = new OperationContext { OperationMode = OperationMode.OnLine };

            // Checked before the read so a missing device completes the job with false instead of
            // throwing. The logger is still assumed to be non-null.
            if(_Device == null)
            {
                _Log.Error("JobDeviceValidation :: Execute : _Device is nulll",LogType.Logtype);
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                return;
            }

            _Device.Read(context, 
                        readings, 
                        deviceReadResponse => 
                        {
            // Vendor and device type codes start at -1, so a value that is missing or cannot be
            // parsed stays -1 and fails the comparison below unless the definition itself holds
            // "-1".
            identity = new DeviceIdentity { VendorCode = -1, DeviceTypeCode = -1, SoftwareRevision = 1, BoardType = -1 };

            // A null response completes with false without calling the error callback or logging.
            if (deviceReadResponse == null)
            {
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                return;
            }

            // Find returns null when the device left the item out of the response, and that case
            // goes to the same branch as a null value.
            var readResult = deviceReadResponse.Find(I => { return I.Name.Equals("manufacturer_id"); });

            if (readResult != null && readResult.GetValue() != null)
            {
                int convertedValue = 0;
                // The value is converted through ToString, so a boxed number and numeric text both
                // parse. For example, "26" becomes 26, while "1A" fails.
                if (int.TryParse(readResult.GetValue().ToString(), out convertedValue))
                {
                    identity.VendorCode = convertedValue;
                }
                else
                {
                    // Execution does not stop here: the remaining items are still parsed and the
                    // final comparison still runs.
                    _ErrorCallback.Invoke("Invalid Manufacturer specific device is connected.");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    _Log.Error("JobDeviceValidation :: Execute : Failed to convert the manufacturer_id value {0}" + readResult.GetValue().ToString(), LogType.Logtype);
                }
            }
            else
            {
                _ErrorCallback.Invoke("Invalid Manufacturer specific device is connected.");
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                _Log.Error("JobDeviceValidation ::  Execute : Failed to read the manufacturer_id value.", LogType.Logtype);
            }

            readResult = deviceReadResponse.Find(I => { return I.Name.Equals("device_type"); });

            if (readResult != null && readResult.GetValue() != null)
            {
                int convertedValue = 0;
                if (int.TryParse(readResult.GetValue().ToString(), out convertedValue))
                {
                    identity.DeviceTypeCode = convertedValue;
                }
                else
                {
                    _ErrorCallback.Invoke("Device with invalid device type code is connected.");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    _Log.Error("JobDeviceValidation ::  Execute : Failed to convert the Device Type Code value {0}" + readResult.GetValue().ToString(), LogType.Logtype);
                }
            }
            else
            {
                _ErrorCallback.Invoke("Device with invalid device type code is connected.");
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                _Log.Error("JobDeviceValidation ::  Execute : Failed to read the Device Type code value.", LogType.Logtype);
            }

            readResult = deviceReadResponse.Find(I => { return I.Name.Equals("software_revision"); });

            if (readResult != null && readResult.GetValue() != null)
            {
                int convertedValue = -1;
                if (int.TryParse(readResult.GetValue().ToString(), out convertedValue))
                {
                    identity.SoftwareRevision = convertedValue;
                }
                else
                {
                    _ErrorCallback.Invoke("Device with invalid software_revision is connected.");
                    (_AsyncResult as AsyncOperation<object>).Complete(false);
                    _Log.Error("JobDeviceValidation ::  Execute : Failed to convert the Software Revision value {0}" + readResult.Value.ToString(), LogType.Logtype);
                }
            }
            else
            {
                _ErrorCallback.Invoke("Invalid software revision is connected.");
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                _Log.Error("JobDeviceValidation ::  Execute : Failed to read the software revision value.", LogType.Logtype);
            }

            // The parsed codes are turned into decimal text before comparing. A match therefore
            // needs the definition's values to render exactly as that text; for example, a code of
            // 26 compares as "26".
            if (identity.VendorCode.ToString().Equals(_Device.DeviceDefinition.VendorCode) && identity.DeviceTypeCode.ToString().Equals(_Device.DeviceDefinition.DeviceModel.ToString()))
            {
                (_AsyncResult as AsyncOperation<object>).Complete(true);
            }
            else
            {
                // The message shows both the expected and the connected codes. A connected code
                // that could not be read or parsed appears as -1.
                _ErrorCallback.Invoke(string.Format("Invalid device connected!!." + "\n" + "Expected Device :Manufacturer - {0} and Device Type - {1}. " + "\n" + "Connected Device :Manufacturer - {2} and Device Type - {3}", _Device.DeviceDefinition.VendorCode, _Device.DeviceDefinition.DeviceModel, identity.VendorCode, identity.DeviceTypeCode));
                (_AsyncResult as AsyncOperation<object>).Complete(false);
                _Log.Debug("JobDeviceValidation :: Execute : Invalid Manufacturer and Device Type code is connected.", LogType.Logtype);
            }
        }, null, null);
        }

        /// <summary>
        /// On explicit disposal, releases the device, the error callback and the logger before the
        /// base cleanup.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Device = null;
                _ErrorCallback = null;
                _Log = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
