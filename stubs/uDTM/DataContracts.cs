// Stand-in for the uDTM framework's data contracts (uDTM.Common.DataContracts): the DTM's function list
// and its offline/online communication records. Plain classes; ToString() gives their XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using uDTM.DataTypes;

namespace uDTM.Common
{
    /// <summary>Base of the data contracts: ToString() gives the object's XML.</summary>
    public abstract class XmlDataContract
    {
        public override string ToString()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}

namespace uDTM.Common.DataContracts
{
    public class Status : XmlDataContract
    {
        public BooleanType Enabled { get; set; }
        public BooleanType Toggle { get; set; }
        public BooleanType Hidden { get; set; }
    }

    public enum FdtApplicationIds { EAM, Configuration, Diagnosis, Documentation }

    public class FdtApplicationId : XmlDataContract
    {
        public FdtApplicationIds ApplicationId { get; set; }
    }

    public class Function : XmlDataContract
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Help { get; set; }
        public int FunctionId { get; set; }
        public BooleanType HasGUI { get; set; }
        public BooleanType Resizable { get; set; }
        public BooleanType Printable { get; set; }
        public Status Status { get; set; }
        public OperationMode OperationMode { get; set; }
    }

    public class StandardFunction : XmlDataContract
    {
        public string Name { get; set; }
        public string Help { get; set; }
        public int FunctionId { get; set; }
        public BooleanType PrintableStandardFunction { get; set; }
        public OperationMode OperationMode { get; set; }
        public Status Status { get; set; }
        public FdtApplicationId ApplicationId { get; set; }
    }

    public class StandardFunctions : XmlDataContract
    {
        public StandardFunctions() { }
        public StandardFunctions(string fdtVersion) { FdtVersion = fdtVersion; }
        [XmlAttribute] public string FdtVersion { get; set; }
        public string Name { get; set; }
        public string Help { get; set; }
        public FdtApplicationId ApplicationId { get; set; }
        public Status Status { get; set; }
        public OperationMode OperationMode { get; set; }
        public List<Function> FunctionList { get; set; } = new List<Function>();
    }

    public class Functions : XmlDataContract
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Help { get; set; }
        public List<Function> FunctionList { get; set; }
        public List<StandardFunction> StandardFunctionList { get; set; }
        public List<StandardFunctions> StandardFunctionsList { get; set; }
    }

    public class FdtDtmFunctions : XmlDataContract
    {
        public int OnlinedefaultFunctionId { get; set; }
        public int OfflinedefaultFunctionId { get; set; }
        public Functions Functions { get; set; }
    }

    public class LocalizedText : XmlDataContract
    {
        public string Locale { get; set; }
        public string Text { get; set; }
    }

    public class DiagnosticInfo : XmlDataContract
    {
        public LocalizedText ErrorText { get; set; }
    }

    /// <summary>A read of the DTM's instance data set.</summary>
    public class ReadSpecifier : XmlDataContract
    {
        public ReadSpecifier() { }
        public ReadSpecifier(string name, string path) { Name = name; Path = path; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class ReadResult : XmlDataContract
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public uDPI.DataTypes.StatusCode StatusCode { get; set; }
        public DiagnosticInfo DiagnosticInfo { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public DateTime SourceTimestamp { get; set; }
    }

    /// <summary>A write into the DTM's instance data set.</summary>
    public class WriteSpecifier : XmlDataContract
    {
        public WriteSpecifier() { }
        public WriteSpecifier(string name, string path, object value) { Name = name; Path = path; Value = value; }
        public string Name { get; set; }
        public string Path { get; set; }
        public object Value { get; set; }
    }

    public class WriteResult : XmlDataContract
    {
        public string Name { get; set; }
        public uDPI.DataTypes.StatusCode ResultCode { get; set; }
        public DiagnosticInfo DiagnosticInfo { get; set; }
    }

    public class ErrorInformation : XmlDataContract
    {
        public bool Error { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescriptor { get; set; }
    }

    [XmlInclude(typeof(HartTransactionRequest))]
    public class TransactionRequest : XmlDataContract
    {
        public Guid Id { get; set; }
    }

    /// <summary>A HART command sent through the frame's communication channel.</summary>
    public class HartTransactionRequest : TransactionRequest
    {
        public byte CommandNumber { get; set; }
        public byte[] CommunicationData { get; set; }
        public byte DeviceAddress { get; set; }
    }

    [XmlInclude(typeof(HartTransactionResponse))]
    public class TransactionResponse : XmlDataContract
    {
        public Guid Id { get; set; }
        public ErrorInformation ErrorInformation { get; set; } = new ErrorInformation();
    }

    public class HartStatus : XmlDataContract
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

    public class ProgressInfo : XmlDataContract
    {
        public ProgressInfo() { }
        public ProgressInfo(short percentComplete, Guid transactionId = default(Guid))
        {
            PercentComplete = percentComplete; TransactionId = transactionId;
        }
        public short PercentComplete { get; set; }
        public Guid TransactionId { get; set; }
        public string Message { get; set; }
    }

    public class AbortMessage : XmlDataContract
    {
        public AbortMessage() { }
        public AbortMessage(string details) { Details = details; }
        public string Details { get; set; }
    }
}
