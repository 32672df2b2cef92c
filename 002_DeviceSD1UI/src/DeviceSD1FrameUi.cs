/*
 * Bridges a device UI to its DTM frame through an IUDtmUIConnector. Message boxes, progress
 * displays, audit trail entries, and device reads and writes are turned into serialized FDT data
 * types and passed through the connector; string replies are deserialized back. The constructor
 * takes a single snapshot of the DTM info, which only IsObserver later reads. LaunchPopup and
 * LaunchMethod fetch fresh state on each call and raise the ShowPopup or ShowMethod events only in
 * allowed states. Progress calls share one transaction id: ShowProgress creates it, and
 * UpdateProgress and EndShowProgress ignore any ProgressInfo carrying another id.
 */
using System;
using System.Collections.Generic;
using uDPI.Common;
using uDPI.DataTypes;

using uDPI.Delegates;
using uDPI.Interfaces;
using uDPI.Log;
using uDTM.Core;
using uDTM.DataTypes;
using uDTMBase.Common;

namespace DeviceSD1.UI
{
    public class DeviceSD1FrameUi : IFrameUi, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Represents DTM connector to UI
        /// </summary>
        private IUDtmUIConnector _UDtmUIConnector;

        /// <summary>
        /// Pointer to the logger object
        /// </summary>
        private ILogger _Log;

        /// <summary>
        /// Cancel callback passed with the progress display
        /// </summary>
        private CancelEventHandler _CancelCallback;       

        /// <summary>
        /// Message of the progress in display
        /// </summary>
        private string _ProgressMessage;

        /// <summary>
        /// ID for the execution in progress
        /// </summary>
        private Guid _ProgressId;

        /// <summary>
        /// Defines whole DTM state
        /// </summary>
        private DtmInfo _DtmInfo;
        #endregion

        #region Protected Members

        /// <summary>
        /// Raised by LaunchPopup with the popup name; subscribers attach through the ShowPopup
        /// event, and Dispose clears them.
        /// </summary>
        protected ShowPopupDelegate _ShowPopup;

        /// <summary>
        /// Raised by LaunchMethod with the method name, and only while the DTM is online.
        /// </summary>
        protected ShowMethodDelegate _ShowMethod;
        #endregion

        #region Public Events

        public event ShowPopupDelegate ShowPopup { add { _ShowPopup += value; } remove { _ShowPopup -= value; } }

        public event ShowMethodDelegate ShowMethod { add { _ShowMethod += value; } remove { _ShowMethod -= value; } }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor - creates a new instances of DeviceSD1FrameUi.
        /// </summary>
        /// <param name="uDtmUIConnector">Base UI connector for DTM</param>
        public DeviceSD1FrameUi(IUDtmUIConnector uDtmUIConnector, ILogger logger)
        {
            _UDtmUIConnector = uDtmUIConnector;
            _Log = logger;

            // A null connector leaves _DtmInfo null. The instance is still built, but IsObserver
            // reads through that snapshot and so needs valid DTM info to have been supplied here.
            if (null != _UDtmUIConnector)
            {
                // GetDtmInfo returns a serialized DtmInfo string, which is decoded below. Both
                // early returns only log, so bad DTM info is recorded rather than thrown from the
                // constructor.
                var dtmInfo = _UDtmUIConnector.GetDtmInfo();
                if (null == dtmInfo)
                {
                    _Log.Error("DeviceDtmSD1FrameUi:DtmInfo is null", LogType.VerboseLog);
                    return;
                }
                _DtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfo);
                if (_DtmInfo == null)
                {
                    _Log.Error("DeviceDtmSD1FrameUi:DtmInfo is null.Failed to get DTM State", LogType.VerboseLog);
                    return;
                }
            }
        }
        #endregion

        #region Public Methods
        public void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> auditTrailNotifications, String additionalDescription, Boolean isOnlineNotification)
        {
            // Each non-null notification becomes its own FdtAuditTrail entry and is sent on its
            // own; null entries in the list are skipped.
            foreach (AuditTrailNotification auditTrailNotification in auditTrailNotifications)
            {
                if (null != auditTrailNotification)
                {
                    FdtAuditTrail fdtAuditTrailEvent = new FdtAuditTrail();
                    AuditTrailEvent auditTrailEvent = new AuditTrailEvent();
                    // The caller's additional description is attached to every entry built from
                    // this list.
                    auditTrailEvent.Descriptor = additionalDescription;
                    AuditTrailVariableEvent auditTrailVariableEvent = null;
                    AuditTrailFunctionEvent auditTrailFunctionEvent = null;
                    // A parameter change is recorded as a variable event with before and after
                    // text. For example, a change of a value from 4 to 20 gives "Name: X & Value:
                    // 4" as ChangedFrom and "Name: X & Value: 20" as ChangedTo.
                    if (auditTrailNotification is ParameterChangeNotification)
                    {
                        auditTrailVariableEvent = new AuditTrailVariableEvent();
                        ParameterChangeNotification paramChangeNotification = auditTrailNotification as ParameterChangeNotification;
                        auditTrailVariableEvent.Name = paramChangeNotification.BeforeChange.Name;
                        auditTrailVariableEvent.ChangedFrom = new ChangedFrom();
                        auditTrailVariableEvent.ChangedFrom.AuditTrailVariable = new AuditTrailVariable();
                        auditTrailVariableEvent.ChangedFrom.AuditTrailVariable.Display = string.Format("Name: {0} & Value: {1}", paramChangeNotification?.BeforeChange?.Name, paramChangeNotification?.BeforeChange?.Value);
                        auditTrailVariableEvent.ChangedTo = new ChangedTo();
                        auditTrailVariableEvent.ChangedTo.AuditTrailVariable = new AuditTrailVariable();
                        auditTrailVariableEvent.ChangedTo.AuditTrailVariable.Display = string.Format("Name: {0} & Value: {1}", paramChangeNotification?.AfterChange?.Name, paramChangeNotification?.AfterChange?.Value);
                        auditTrailEvent.AuditTrailVariableEvent = auditTrailVariableEvent;
                    }
                    else if (auditTrailNotification is FunctionNotication)
                    {
                        auditTrailFunctionEvent = new AuditTrailFunctionEvent();
                        // A function notification that is neither a start nor an end still yields
                        // a function event, but with no Display text.
                        if (auditTrailNotification is FunctionStartNotification)
                        {
                            var startNotification = auditTrailNotification as FunctionStartNotification;
                            auditTrailFunctionEvent.Display = string.Format("Function Name: {0} & Descriptor: {1}", startNotification?.Name, startNotification?.Descriptor);
                        }
                        else if (auditTrailNotification is FunctionEndNotification)
                        {
                            var endNotification = auditTrailNotification as FunctionEndNotification;
                            // An end notification adds the execution result and failure info to
                            // the name and descriptor shown for a start.
                            auditTrailFunctionEvent.Display = string.Format("Function Name: {0} & Descriptor: {1} & Result {2} & FailureInfo {3}", endNotification?.Name, endNotification?.Descriptor, endNotification?.ExecutionResult, endNotification?.FailureInfo);
                        }
                        auditTrailEvent.AuditTrailFunctionEvent = auditTrailFunctionEvent;
                    }
                    // A notification of any other type still produces an entry, with neither a
                    // variable event nor a function event set.
                    fdtAuditTrailEvent.AuditTrailEvent = auditTrailEvent;

                    // ToString supplies the text sent to the frame. An empty result returns from
                    // the whole method, so any later notifications in the list are not sent.
                    string auditTrailInfo = fdtAuditTrailEvent.ToString();
                    if (String.IsNullOrEmpty(auditTrailInfo))
                    {
                        _Log.Error("DeviceDtmSD1FrameUi::NotifyAuditTrailEvents:Unable to invoke audit trail event, failed to serialize the fdtAuditTrailEvent", LogType.VerboseLog);
                        return;
                    }
                    else
                    {
                        // The null-conditional call means that, once the connector has been
                        // cleared by Dispose, the entry is dropped without an error.
                        _UDtmUIConnector?.LogAuditTrailEvent(auditTrailInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Each overload builds an FDTUserMessage with one text line, serializes it, hands it to
        /// the frame through ShowUserDialog, and turns the returned string back into a result. This
        /// one always uses an OK button, the information type and no title.
        /// </summary>
        public MessageBoxResult ShowMessageBox(String messageBoxText)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.TextLine = new List<TextLine>
            {
                new TextLine
                {
                    String = messageBoxText
                }
            };
            fdtUserMessage.MessageButtons = uDTM.DataTypes.MessageButtons.OK;
            fdtUserMessage.MessageType = uDTM.DataTypes.MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.InProgress;
            // A null or empty serialization means nothing can be shown, so Error is returned
            // without calling the connector.
            string messageBox = Serializer<FDTUserMessage>.Serialize(fdtUserMessage, null);
            if (string.IsNullOrEmpty(messageBox))
            {
                _Log.Error("DeviceDtmSD1FrameUi::ShowMessaageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.VerboseLog);
                return MessageBoxResult.Error;
            }
            string messageResult = this._UDtmUIConnector.ShowUserDialog(messageBox);
            MessageBoxResult Result;
            // Enum.TryParse accepts an enum name or a number. Anything it cannot parse, including
            // a null reply, becomes Error.
            if (!Enum.TryParse(messageResult, out Result))
            {
                Result = MessageBoxResult.Error;
            }
            return Result;
        }

        /// <summary>
        /// Same as the single-argument overload, plus a title. An empty or null reply is mapped to
        /// Error before parsing is attempted.
        /// </summary>
        public MessageBoxResult ShowMessageBox(String messageBoxText, String caption)
        {
            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.Title = caption;
            fdtUserMessage.TextLine = new List<TextLine>
            {
                new TextLine
                {
                    String = messageBoxText
                }
            };
            fdtUserMessage.MessageButtons = uDTM.DataTypes.MessageButtons.OK;
            fdtUserMessage.MessageType = uDTM.DataTypes.MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.InProgress;
            string messageBox = Serializer<FDTUserMessage>.Serialize(fdtUserMessage, null);
            if (string.IsNullOrEmpty(messageBox))
            {
                _Log.Error("DeviceDtmSD1FrameUi::ShowMessaageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.VerboseLog);
                return MessageBoxResult.Error;
            }
            string messageResult = _UDtmUIConnector.ShowUserDialog(messageBox);
            if (string.IsNullOrEmpty(messageResult))
            {
                return MessageBoxResult.Error;
            }
            MessageBoxResult Result;
            if (!Enum.TryParse(messageResult, out Result))
            {
                Result = MessageBoxResult.Error;
            }
            return Result;
        }

        /// <summary>
        /// Unlike the other overloads, the reply is read as a serialized FDTUserMessageRoot and its
        /// ResultMessage is taken from it. If deserializing fails or the root carries no message,
        /// the default of Cancel is returned.
        /// </summary>
        public MessageBoxResult ShowMessageBox(String messageBoxText, String caption, uDPI.Common.MessageButtons button)
        {

            FDTUserMessage fdtUserMessage = new FDTUserMessage();
            fdtUserMessage.Title = caption;
            fdtUserMessage.TextLine = new List<TextLine>
            {
                new TextLine
                {
                    String = messageBoxText
                }
            };
            fdtUserMessage.MessageButtons = button;
            fdtUserMessage.MessageType = uDTM.DataTypes.MessageType.Information;
            fdtUserMessage.ResultStatus = ResultStatus.InProgress;
            string messageBox = Serializer<FDTUserMessage>.Serialize(fdtUserMessage, null);
            if (string.IsNullOrEmpty(messageBox))
            {
                _Log.Error("DeviceDtmSD1FrameUi::ShowMessaageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.VerboseLog);
                return MessageBoxResult.Error;
            }
            string messageResult = _UDtmUIConnector.ShowUserDialog(messageBox);
            ResultMessage resultMessage = ResultMessage.Cancel;
            FDTUserMessageRoot fdtUserDialog = Serializer<FDTUserMessageRoot>.Deserialize(messageResult);
            if (fdtUserDialog != null && fdtUserDialog.FDTUserMessage != null)
            {
                resultMessage = fdtUserDialog.FDTUserMessage.ResultMessage;
            }
            return resultMessage;
        }

        /// <summary>
        /// The caller chooses both the buttons and the message type; the reply is parsed by name or
        /// number as in the first overload.
        /// </summary>
        public MessageBoxResult ShowMessageBox(String messageBoxText, String caption, uDPI.Common.MessageButtons button, uDPI.Common.MessageType messageType)
        {
            FDTUserMessage fdtUserDialog = new FDTUserMessage();
            fdtUserDialog.Title = caption;
            fdtUserDialog.TextLine = new List<TextLine>
            {
                new TextLine
                {
                    String = messageBoxText
                }
            };
            fdtUserDialog.MessageButtons = button;
            fdtUserDialog.MessageType = messageType;
            fdtUserDialog.ResultStatus = ResultStatus.InProgress;

            string messageBox = Serializer<FDTUserMessage>.Serialize(fdtUserDialog, null);
            if (string.IsNullOrEmpty(messageBox))
            {
                _Log.Error("DeviceDtmSD1FrameUi::ShowMessaageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.VerboseLog);
                return MessageBoxResult.Error;
            }
            string messageResult = _UDtmUIConnector.ShowUserDialog(messageBox);
            MessageBoxResult Result;
            if (!Enum.TryParse(messageResult, out Result))
            {
                Result = MessageBoxResult.Error;
            }
            return Result;
        }

        /// <summary>
        /// The default result is written into the message both as MessageDefault and as the initial
        /// ResultMessage. It is returned directly only when serialization fails; an unparseable
        /// reply still yields Error, not the default.
        /// </summary>
        public MessageBoxResult ShowMessageBox(String messageBoxText, String caption, uDPI.Common.MessageButtons button, uDPI.Common.MessageType messageType, MessageBoxResult defaultResult)
        {
            FDTUserMessage fdtUserDialog = new FDTUserMessage
            {
                Title = caption,
                TextLine = new List<TextLine>
                     {
                         new TextLine
                         {
                             String = messageBoxText
                         }
                     },
                MessageButtons = button,
                MessageType = messageType,
                MessageDefault = defaultResult,
                ResultMessage = defaultResult,
                ResultStatus = ResultStatus.InProgress
            };

            string messageBox = Serializer<FDTUserMessage>.Serialize(fdtUserDialog, null);
            if (string.IsNullOrEmpty(messageBox))
            {
                _Log.Error("DeviceDtmSD1FrameUi::ShowMessaageBox:Unable to show an user dialog, failed to serialize the fdtUserMessage", LogType.VerboseLog);
                return defaultResult;
            }
            string messageResult = _UDtmUIConnector.ShowUserDialog(messageBox);
            MessageBoxResult Result;
            if (!Enum.TryParse(messageResult, out Result))
            {
                Result = MessageBoxResult.Error;
            }
            return Result;
        }

        /// <summary>
        /// Starts a progress display at 0 percent and stores the message and cancel callback. The
        /// returned new GUID must come back as ProgressInfo.TransactionId for later updates.
        /// Calling this again replaces the id, so updates carrying an earlier id are then rejected.
        /// </summary>
        public Guid ShowProgress(String message, CancelEventHandler cancelCallback)
        {
            _CancelCallback = cancelCallback;
            _ProgressMessage = message;
            _UDtmUIConnector.DisplayProgressBar(0, message, true /* isShow */);
            return _ProgressId = System.Guid.NewGuid();
        }

        /// <summary>
        /// Updates the BO/User about the progress state of the transaction engaged.
        /// </summary>
        /// <param name="progressInfo">object containing complete information about current progress status</param>
        public void UpdateProgress(ProgressInfo progressInfo)
        {
            if (null == progressInfo)
            {
                _Log.Error("DeviceDtmSD1FrameUi::UpdateProgress:Failed to update progress, invalid input arguments", LogType.VerboseLog);
                return;
            }
            // Updates for any transaction other than the one last started by ShowProgress are
            // logged and ignored.
            if (_ProgressId != progressInfo.TransactionId)
            {
                _Log.Error("DeviceDtmSD1FrameUi::UpdateProgress:Failed to update progress, TransactionId is mismatched", LogType.VerboseLog);
                return;
            }
            // PercentComplete is converted to short for the connector, and the show flag stays
            // true so the display remains visible.
            _UDtmUIConnector.DisplayProgressBar((short)progressInfo.PercentComplete, progressInfo.Message, true /* isShow */);
        }

        /// <summary>
        /// Used to notify FrameUI to finish the progress display state.
        /// </summary>
        /// <param name="progressInfo">object containing complete information about current progress status</param>
        public void EndShowProgress(ProgressInfo progressInfo)
        {
            if (null == progressInfo)
            {
                _Log.Error("DeviceDtmSD1FrameUi::EndShowProgress:Failed to endShow progress, invalid input arguments", LogType.VerboseLog);
                return;
            }
            // Uses the same id check as UpdateProgress.
            if (_ProgressId != progressInfo.TransactionId)
            {
                _Log.Error("DeviceDtmSD1FrameUi::EndShowProgress:Failed to update progress, TransactionId is mismatched", LogType.VerboseLog);
                return;
            }
            // The final percent and message are sent with the show flag false to close the
            // display. The stored id is kept, so it is not cleared by ending the progress.
            _UDtmUIConnector.DisplayProgressBar((short)progressInfo.PercentComplete, progressInfo.Message, false /* isShow */);
        }

        /// <summary>
        /// Used to launch popup in FrameUI
        /// </summary>
        /// <param name="popupName">Name of the popup to load</param>
        public void LaunchPopup(String popupName)
        {
            // Without a subscriber nothing can show the popup, so the DTM state is not even
            // fetched.
            if (_ShowPopup == null)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchPopup: Failed to load ShowOverlay event.", LogType.VerboseLog);
                return;
            }
            // State is fetched fresh on each call rather than taken from the constructor's
            // snapshot, so changes since construction are seen.
            var dtmInfo = _UDtmUIConnector.GetDtmInfo();
            if (null == dtmInfo)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchPopup:DtmInfo is null", LogType.VerboseLog);
                return;
            }
            DtmInfo currentDtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfo);
            if (currentDtmInfo == null)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchPopup:DtmInfo is null.Failed to get DTM State", LogType.VerboseLog);
                return;
            }
            // Popups are allowed while Online or Connected; any other state is only logged at info
            // level, and nothing is shown.
            if (currentDtmInfo.StateMachine == DTMState.Online || currentDtmInfo.StateMachine == DTMState.Connected)
            { 
                _ShowPopup(popupName);
            }
            else
            {
                _Log.Info(String.Format("DeviceDtmSD1FrameUi::LaunchPopup:current dtm state is {0}", currentDtmInfo.StateMachine), LogType.VerboseLog);
            }
        }

        public void LaunchMethod(String methodName)
        {
            // As in LaunchPopup, a missing subscriber stops the call before any state is fetched.
            if (_ShowMethod == null)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchMethod: methodOverlay is null.failed to Launch method overlay.", LogType.VerboseLog);
                return;
            }
            var dtmInfo = _UDtmUIConnector.GetDtmInfo();
            if (null == dtmInfo)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchMethod:DtmInfo is null", LogType.VerboseLog);
                return;
            }
            DtmInfo currentDtmInfo = Serializer<DtmInfo>.Deserialize(dtmInfo);
            if (currentDtmInfo == null)
            {
                _Log.Error("DeviceDtmSD1FrameUi::LaunchMethod:DtmInfo is null.Failed to get DTM State", LogType.VerboseLog);
                return;
            }
            // Methods are stricter than popups: only Online is accepted, not Connected.
            if (currentDtmInfo.StateMachine == DTMState.Online)
            {
                _ShowMethod(methodName);
            }
            else
            {
                _Log.Info(String.Format("DeviceDtmSD1FrameUi::LaunchMethod:current dtm state is {0}", currentDtmInfo.StateMachine), LogType.VerboseLog);
            }
        }

        /// <summary>
        /// Reads Device Variables
        /// </summary>
        /// <param name="context">context containing details of execution environment</param> 
        /// <param name="itemsToRead">Collection of data objects which describes the device variable to read.</param>
        /// <param name="readResults">Collection of result object containing Value and quality of the device variable.</param>
        public void Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, out DpiList<ReadResult> readResults)
        {
            // The output starts as null, so each early return leaves the caller with null rather
            // than a partial list.
            readResults = null;
            string dataList = Serializer<DpiList<ReadSpecifier>>.Serialize(itemsToRead, null);
            string operationContext = Serializer<OperationContext>.Serialize(context, null);
            // Both inputs are serialized before the connector is checked. Any failure logs and
            // returns with readResults null, and the logger is accessed with ?. so a cleared
            // logger does not throw here.
            if(string.IsNullOrEmpty(dataList)|| string.IsNullOrEmpty(operationContext)|| this._UDtmUIConnector == null)
            {
                _Log?.Error("DeviceDtmSD1FrameUi::Read: Serialization Failed, IUDtmUIConnector or dataList and operationContext pointers are NULL, Returning Bad StatusCode", LogType.VerboseLog);
                return;
            }
            string replyData = string.Empty;
            // The connector fills replyData by reference with the serialized results, starting
            // from an empty string.
            this._UDtmUIConnector.Read(operationContext, dataList, ref replyData);
            object deserializedReply = Serializer<DpiList<ReadResult>>.Deserialize(replyData);
            // The type check also rejects a null result from deserialization. In that case the
            // failure is logged and the caller gets null.
            if (deserializedReply is DpiList<ReadResult>)
            {
                readResults = (deserializedReply as DpiList<ReadResult>);
            }
            else
            {
                _Log?.Error("DeviceDtmSD1FrameUi::Read: Failed to Deserialize the replyData, Values attribute Contains NULL data", LogType.VerboseLog);
                readResults = null;
            }
        }

        /// <summary>
        /// Writes data to Device Variables
        /// </summary>
        /// <param name="context">context containing details of execution environment</param>       
        /// <param name="itemsToWrite">Collection of data objects containing details for writing to the device variable.</param>
        /// <param name="resultCollection">Collection of result objects containing result code indicating the result of corresponding write operation.</param>
        public void Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, out DpiList<WriteResult> resultCollection)
        {
            // Follows the same serialize, call and deserialize path as Read. Its early returns for
            // a serialization failure or a null connector give null without logging.
            resultCollection = null;
            string operationContext = Serializer<OperationContext>.Serialize(context, null);
            string DataList = Serializer<DpiList<WriteSpecifier>>.Serialize(itemsToWrite, null);
            if (string.IsNullOrEmpty(operationContext) || string.IsNullOrEmpty(DataList))
            {
                return;
            }
            string writeResults = string.Empty;
            if (_UDtmUIConnector == null) {
                return;
            }
            _UDtmUIConnector?.Write(operationContext, DataList, ref writeResults);
            object deserializedReply = Serializer<DpiList<WriteResult>>.Deserialize(writeResults);
            // Only a reply that deserializes to a DpiList<WriteResult> is handed back; otherwise
            // the failure is logged and resultCollection stays null.
            if (deserializedReply is DpiList<WriteResult>)
            {
                resultCollection = (deserializedReply as DpiList<WriteResult>);
            }
            else
            {
                _Log?.Error("DeviceDtmSD1FrameUi::Write: Failed to Deserialize the writeResults", LogType.VerboseLog);
            }
        } 
        
        #endregion

        #region IDisposable Members
        /// <summary>
        /// To dispose any data
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// To dispose any data
        /// </summary>
        /// <param name="isDisposable">Dispoasable parameter</param>
        protected virtual void Dispose(Boolean isDisposable)
        {
            // Nulls the connector, the logger, the cancel callback and both event subscriber
            // lists. Methods that use the connector or logger without ?. throw
            // NullReferenceException after this, so nothing should call them once the object is
            // disposed.
            if (isDisposable)
            {
                _UDtmUIConnector = null;
                _Log = null;
                _CancelCallback = null;
                _ShowMethod = null;
                _ShowPopup = null;
            }
        }
        #endregion
        /// <summary>
        /// Reads the user level from the constructor's snapshot, so a change of user after
        /// construction is not seen. Returns true only when the level is Observer, and needs the
        /// snapshot that the constructor fills from valid DTM info.
        /// </summary>
        public bool IsObserver() 
        {
            if (_DtmInfo.UserInfo.FDTUserInformation.UserLevel != UserLevel.Observer)
            {
                return false;
            }
            return true;
        }
    }
}
