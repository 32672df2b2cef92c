// Stand-in for the uDTM framework's communication contracts (uDTM.Common.DtmCommunication): the DTM's
// online channel (HART transactions) and its offline instance data set.
using System;
using uDTM.Common.DataContracts;

namespace uDTM.Common.DtmCommunication
{
    public interface IOnlineCommunication
    {
        IAsyncResult BeginTransaction(TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState);
        TransactionResponse EndTransaction(IAsyncResult asyncResult);
        void CancelTransaction(IAsyncResult asyncResult);
    }

    public interface IOfflineCommunication
    {
        IAsyncResult BeginRead(ReadSpecifier readSpecifier, AsyncCallback asyncCallback, object asyncState);
        ReadResult EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(WriteSpecifier writeSpecifier, AsyncCallback asyncCallback, object asyncState);
        WriteResult EndWrite(IAsyncResult asyncResult);
    }
}
