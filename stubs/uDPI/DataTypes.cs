// Stand-in for the uDPI framework's data types (uDPI.DataTypes, uDPI.DataTypes.DataValues, uDPI.Delegates,
// uDPI.Util), written from how the project calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;

namespace uDPI.DataTypes
{
    /// <summary>The list type of every uDPI request and result.</summary>
    [Serializable]
    public class DpiList<T> : List<T>
    {
        public DpiList() { }
        public DpiList(T item) { Add(item); }
        public DpiList(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>Result of a request; the high bit marks a bad result.</summary>
    public enum StatusCode : uint
    {
        Good = 0,
        Uncertain = 0x40000000,
        Bad = 0x80000000,
        BadNotFound = 0x803E0000,
        BadTypeMismatch = 0x80740000,
        BadOutOfRange = 0x803C0000,
        BadNotWritable = 0x803B0000,
        BadCommunicationError = 0x80050000,
        BadDeviceFailure = 0x808B0000,
        BadCancelled = 0x800B0000
    }

    [Serializable]
    public class LocalizedText
    {
        public LocalizedText() { }
        public LocalizedText(string locale, string text) { Locale = locale; Text = text; }
        public string Locale { get; set; }
        public string Text { get; set; }
    }

    [Serializable]
    public class DiagnosticInformation
    {
        public DiagnosticInformation() { }
        public DiagnosticInformation(LocalizedText errorText) { ErrorText = errorText; }
        public LocalizedText ErrorText { get; set; }
    }

    [Serializable]
    public class ReadSpecifier
    {
        public ReadSpecifier() { }
        public ReadSpecifier(string name) { Name = name; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    [Serializable]
    public class ReadResult
    {
        public string Name { get; set; }
        public DataValue Value { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInformation DiagnosticInfo { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public DateTime SourceTimestamp { get; set; }

        public object GetValue() { return Value?.Value; }
        public bool IsStatusBad() { return StatusCodes.IsBad(StatusCode); }
        public bool IsStatusGood() { return StatusCodes.IsGood(StatusCode); }
        public bool IsStatusWarning() { return StatusCodes.IsUncertain(StatusCode); }
    }

    [Serializable]
    public class WriteSpecifier
    {
        public WriteSpecifier() { }
        public WriteSpecifier(string name, DataValue value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Path { get; set; }
        public DataValue Value { get; set; }
        public object GetValue() { return Value?.Value; }
    }

    [Serializable]
    public class WriteResult
    {
        public WriteResult() { }
        public WriteResult(string name, StatusCode statusCode, DiagnosticInformation diagnosticInfo)
        {
            Name = name; StatusCode = statusCode; DiagnosticInfo = diagnosticInfo;
        }
        public string Name { get; set; }
        public StatusCode StatusCode { get; set; }
        public DiagnosticInformation DiagnosticInfo { get; set; }
        public bool IsStatusBad() { return StatusCodes.IsBad(StatusCode); }
        public bool IsStatusGood() { return StatusCodes.IsGood(StatusCode); }
        public bool IsStatusWarning() { return StatusCodes.IsUncertain(StatusCode); }
    }

    public static class StatusCodes
    {
        public static bool IsBad(StatusCode code) { return ((uint)code & 0x80000000) != 0; }
        public static bool IsGood(StatusCode code) { return ((uint)code & 0xC0000000) == 0; }
        public static bool IsUncertain(StatusCode code) { return ((uint)code & 0xC0000000) == 0x40000000; }
    }

    public class CommunicationError
    {
        public bool Error { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescriptor { get; set; }
    }

    /// <summary>Progress of an upload or download.</summary>
    public class ProgressInfo
    {
        public short PercentComplete { get; set; }
        public Guid TransactionId { get; set; }
        public string Message { get; set; }
    }

    public class AbortMessage
    {
        public string Details { get; set; }
    }
}

namespace uDPI.DataTypes.DataValues
{
    /// <summary>The data types of package variables.</summary>
    public enum DpiDataType
    {
        Unknown, Bool, Bit, Byte, Int8, Int16, Int24, Int32, Int64, UInt8, UInt16, UInt24, UInt32, UInt64,
        Float, Double, String, Packed, Date, Time, Time_Value, Duration, Date_Time,
        BitString8, BitString16, BitString32, BitString64
    }

    /// <summary>A value typed by its variable's data type.</summary>
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ByteValue))]
    public class DataValue
    {
        public object Value { get; set; }

        /// <summary>Converts the value to the CLR type of the data type; throws FormatException or
        /// OverflowException when the data type cannot hold it.</summary>
        public static DataValue GetDataValue(DpiDataType dataType, object value)
        {
            return new DataValue { Value = Convert(dataType, value) };
        }

        public static Type GetClrType(DpiDataType dataType)
        {
            switch (dataType)
            {
                case DpiDataType.Bool: return typeof(bool);
                case DpiDataType.Bit:
                case DpiDataType.Byte:
                case DpiDataType.UInt8:
                case DpiDataType.BitString8: return typeof(byte);
                case DpiDataType.Int8: return typeof(sbyte);
                case DpiDataType.Int16: return typeof(short);
                case DpiDataType.Int24:
                case DpiDataType.Int32: return typeof(int);
                case DpiDataType.Int64: return typeof(long);
                case DpiDataType.UInt16:
                case DpiDataType.BitString16: return typeof(ushort);
                case DpiDataType.UInt24:
                case DpiDataType.UInt32:
                case DpiDataType.BitString32:
                case DpiDataType.Time_Value:
                case DpiDataType.Time:
                case DpiDataType.Duration: return typeof(uint);
                case DpiDataType.UInt64:
                case DpiDataType.BitString64: return typeof(ulong);
                case DpiDataType.Float: return typeof(float);
                case DpiDataType.Double: return typeof(double);
                case DpiDataType.Date:
                case DpiDataType.Date_Time: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        private static object Convert(DpiDataType dataType, object value)
        {
            if (value == null) return null;
            var type = GetClrType(dataType);
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(bool) && value is string text && int.TryParse(text, out int number)) return number != 0;
            if (type == typeof(DateTime) && value is string date)
                return DateTime.Parse(date, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace uDPI.Delegates
{
    public delegate void DeviceReadCallback(DpiList<ReadResult> readResults);
    public delegate void DeviceWriteCallback(DpiList<WriteResult> writeResults);
}

namespace uDPI.Util
{
    public static class DPIUtility
    {
        /// <summary>The data type named in the package ("Float", "UInt8", …); Unknown for any other name.</summary>
        public static DpiDataType GetDataType(string dataTypeName)
        {
            return Enum.TryParse(dataTypeName, out DpiDataType dataType) ? dataType : DpiDataType.Unknown;
        }
    }

    /// <summary>Thrown by EndUpload/EndDownload when the operation was cancelled.</summary>
    public class DpiAsyncOperationCancelledException : OperationCanceledException
    {
        public DpiAsyncOperationCancelledException(string message) : base(message) { }
    }
}
