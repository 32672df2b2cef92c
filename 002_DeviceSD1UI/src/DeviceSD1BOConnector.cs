/*
 * Translates string-encoded DTM events from the back end into calls on a UIDeviceModel.
 * NotifyDtmEvent switches on the event type, parses the argument as a bool or an int, and forwards
 * the parsed value to the model. If parsing fails, the event is not forwarded and the method
 * returns false.
 */
using uDTM.Core;
using uDTM.DataTypes;

namespace DeviceSD1.UI
{
    public class DeviceSD1BOConnector : IUDtmBOConnector
    {
        /// <summary>
        /// The model given to the constructor; every forwarded event goes to it.
        /// </summary>
        private UIDeviceModel _UIDeviceModel;

        public DeviceSD1BOConnector(UIDeviceModel uIDeviceModel)
        {
            _UIDeviceModel = uIDeviceModel;
        }
        #region NotifyDtmEvent
        /// <summary>
        /// Used to notify back-end application for actions scheduled by FrameUI
        /// </summary>
        /// <param name="eventType">Type of event to notify BO</param>
        /// <param name="eventArg">Arguments passed with events if any</param>
        /// <returns>True if event is handled successfully</returns>
        public bool NotifyDtmEvent(EventTypes eventType, string eventArg)
        {
            // Stays false for online-state and upload-finished events, whose model calls return
            // nothing. It also stays false for None, for unknown types and whenever parsing fails.
            bool retValue = false;
            switch (eventType)
            {
                case EventTypes.OnlineStateChanged:
                    {
                        bool state = false;
                        // bool.TryParse accepts "true" or "false" in any letter case; "1" or an
                        // empty string fail, and the change is dropped.
                        if (bool.TryParse(eventArg, out state))
                        {
                            _UIDeviceModel.OnlineStateChanged(state);
                        }
                        break;
                    }
                case EventTypes.LanguageChanged:
                    {
                        int LocaleId = 1033;
                        // TryParse writes 0 on failure and overwrites the initial value, but in
                        // that case the model is not called.
                        if (int.TryParse(eventArg, out LocaleId))
                        {
                            retValue = _UIDeviceModel.LanguageChanged(LocaleId);
                        }
                        break;
                    }
                case EventTypes.OnDeviceDisconnect:
                    {
                        bool result = false;
                        if (bool.TryParse(eventArg, out result))
                        {
                            retValue = _UIDeviceModel.OnDeviceDisconnect(result);
                        }
                        break;
                    }
                case EventTypes.OnUploadFinished:
                    {
                        bool result = false;
                        if (bool.TryParse(eventArg, out result))
                        {
                            _UIDeviceModel.OnUploadFinished(result);
                        }
                        break;
                    }
                case EventTypes.None:
                default:
                    break;

            }
            return retValue;
        }
        #endregion
    }
}
