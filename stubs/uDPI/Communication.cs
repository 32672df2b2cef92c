// Stand-in for the uDPI framework's communication channel contracts (uDPI.Communication and
// uDPI.DataTypes.Communication[.HART]), written from how the project calls them.
using System;
using uDPI.DataTypes;
using uDPI.DataTypes.Communication;

namespace uDPI.Communication
{
    public interface ICommunicationChannel
    {
        IAsyncResult BeginEnableCommunication(ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState);
        ConnectResponse EndEnableCommunication(IAsyncResult asyncResult);
        IAsyncResult BeginDisableCommunication(DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState);
        DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult);
    }

    public interface IOfflineCommunicationChannel : ICommunicationChannel
    {
        IAsyncResult BeginRead(ReadSpecifier readRequest, AsyncCallback asyncCallback, object asyncState);
        ReadResult EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(WriteSpecifier writeRequest, AsyncCallback asyncCallback, object asyncState);
        WriteResult EndWrite(IAsyncResult asyncResult);
    }

    public interface IOnlineCommunicationChannel : ICommunicationChannel
    {
        IAsyncResult BeginTransaction(TransactionRequest transactionRequest, AsyncCallback asyncCallback, object asyncState);
        TransactionResponse EndTransaction(IAsyncResult asyncResult);
        void CancelTransaction(IAsyncResult asyncResult);
    }
}

namespace uDPI.DataTypes.Communication
{
    public class ConnectRequest { }
    public class ConnectResponse { }
    public class DisconnectRequest { }
    public class DisconnectResponse { }

    public class TransactionRequest
    {
        public Guid Id { get; set; }
    }

    public class TransactionResponse
    {
        public Guid Id { get; set; }
        public CommunicationError ErrorInformation { get; set; }
    }
}

namespace uDPI.DataTypes.Communication.HART
{
    public class HartTransactionRequest : TransactionRequest
    {
        public byte CommandNumber { get; set; }
        public byte[] CommunicationData { get; set; }
        public byte DeviceAddress { get; set; }
    }

    public class HartStatus
    {
        public byte CommandStatus { get; set; }
        public byte CommunicationStatus { get; set; }
        public byte DeviceStatus { get; set; }
    }

    public class HartTransactionResponse : TransactionResponse
    {
        public bool BurstFrame { get; set; }
        public byte CommandNumber { get; set; }
        public byte[] CommunicationData { get; set; }
        public bool ServiceError { get; set; }
        public HartStatus Status { get; set; }
    }
}
