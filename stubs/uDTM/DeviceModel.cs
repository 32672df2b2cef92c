// Stand-in for the uDTM framework's device model contract (uDTMBase.DeviceDtm.DeviceModel): the
// business-object model the DTM base drives. Signatures as the project's DeviceDtmBOModel implements them.
using System;
using uDTM.Common;
using uDTM.DataTypes;

namespace uDTMBase.DeviceDtm.DeviceModel
{
    public interface IUDeviceDtmBOModel
    {
        IAsyncResult BeginInitialize(string dtmName, AsyncCallback callback, object asyncState);
        bool EndInitialize(IAsyncResult asyncResult);
        IAsyncResult BeginEnableCommunication(AsyncCallback callback, object asyncState);
        bool EndEnableCommunication(IAsyncResult asyncResult);
        IAsyncResult BeginValidateDevice(Guid invokeId, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndValidateDevice(IAsyncResult asyncResult);
        void CancelValidateDevice(IAsyncResult asyncResult);
        IAsyncResult BeginDisableCommunication(AsyncCallback callback, object asyncState);
        bool EndDisableCommunication(IAsyncResult asyncResult);
        void CancelDisconnect(IAsyncResult asyncResult);
        IAsyncResult BeginPrint(int funcCallID, OperationMode operationMode, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallBack, AsyncCallback callback, object asyncState);
        DocumentVariables EndPrint(IAsyncResult asyncResult);
        void CancelPrint(IAsyncResult asyncResult);
        IAsyncResult BeginOnlineCompare(ProgressCallback progressCallBack, AbortCallback abortCallBack, AsyncCallback callback, object asyncState);
        OnlineCompareResult EndOnlineCompare(IAsyncResult asyncResult);
        void CancelOnlineCompare(IAsyncResult asyncResult);
        IAsyncResult BeginRead(string context, string itemsToRead, AsyncCallback callback, object asyncState);
        string EndRead(IAsyncResult asyncResult);
        void CancelRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(string context, string itemToWrite, AsyncCallback callback, object asyncState);
        string EndWrite(IAsyncResult asyncResult);
        void CancelWrite(IAsyncResult asyncResult);
        IAsyncResult BeginGetParameters(string applicationDomain, AsyncCallback callback, object asyncState);
        DtmVariables EndGetParameters(IAsyncResult asyncResult);
        IAsyncResult BeginSetParameters(DtmVariables dtmVariables, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndSetParameters(IAsyncResult asyncResult);
        IAsyncResult BeginGetDeviceStatus(AsyncCallback callback, object asyncState);
        DeviceStatusConfiguration EndGetDeviceStatus(IAsyncResult asyncResult);
        IAsyncResult BeginGetSingleDeviceDataItemList(AsyncCallback callback, object asyncState);
        DtmItemInfoList EndGetSingleDeviceDataItemList(IAsyncResult asyncResult);
        IAsyncResult BeginSingleDeviceDataRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleDeviceDataRead(IAsyncResult asyncResult);
        IAsyncResult BeginSingleDeviceDataWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleDeviceDataWrite(IAsyncResult asyncResult);
        IAsyncResult BeginGetSingleInstanceItemList(AsyncCallback callback, object asyncState);
        DtmItemInfoList EndGetSingleInstanceItemList(IAsyncResult asyncResult);
        IAsyncResult BeginSingleInstanceRead(DtmItemSelectionList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleInstanceRead(IAsyncResult asyncResult);
        IAsyncResult BeginSingleInstanceWrite(OperationMode operationMode, DtmItemList itemConfig, AsyncCallback callback, object asyncState);
        DtmItemList EndSingleInstanceWrite(IAsyncResult asyncResult);
        void CancelSingleDeviceDataOperation(IAsyncResult asyncResult);
        IAsyncResult BeginUploadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndUploadRequest(IAsyncResult asyncResult);
        IAsyncResult BeginDownloadRequest(Guid invokeId, ProgressCallback progressCallBack, AbortCallback abortCallBack, ErrorCallback errorCallback, AsyncCallback callback, object asyncState);
        bool EndDownloadRequest(IAsyncResult asyncResult);
        void CancelUploadDownloadOperation(IAsyncResult asyncResult);
    }
}
