// Stand-in for the uDTM framework's data types (uDTM.DataTypes): the FDT documents the DTM exchanges with
// the frame (parameters, documentation, comparison, device status, single device data items).
// Plain classes; ToString() gives their XML. Written from how the project calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using uDTM.Common;

namespace uDTM.DataTypes
{
    /// <summary>FDT boolean; the project spells its members True/TRUE and False/false_.</summary>
    public enum BooleanType { False, True, [XmlEnum("TRUE")] TRUE = True, [XmlEnum("false_")] false_ = False }

    public enum OperationMode { Online, Offline, Diagnostic, Control }

    public enum EventTypes { None, OnlineStateChanged, LanguageChanged, OnDeviceDisconnect, OnUploadFinished, PrepareToReleaseCommunication }

    public enum ItemType { Parameter, Input, Output }

    public enum StatusFlag { ok, failure, Valid, Failed }

    /// <summary>The FDT data types, in the three vocabularies the project uses; a short name is the same data
    /// type as its D_ counterpart.</summary>
    public enum FdtDataType
    {
        Enumerator, D_BOOLEAN, D_DOUBLE, D_FLOAT, D_INTEGER, D_UNSIGNED, Index, BitEnumerator, D_VISIBLESTRING,
        D_OCTETSTRING, Password, Filename, DateDiagnostic, D_TIME, D_TIME_AND_DATE, TimePical, D_OCTETSTRING_FIXED,
        Bitstring, Structure, D_UNICODESTRING,
        UnsignedInt, SignedInt, Float, FdtFloat, FdtDouble, FdtDoubleWithUnits, Enum, BitEnum, VisibleString,
        FdtVisibleStringWithUnits, Double, Bit, PackedAscii, Time_Value, FdtDate, FdtTime, OctetString,
        EnvelopedOctetString, Enumeration,
        BINARY = D_BOOLEAN, UNSIGNED = D_UNSIGNED, INTEGER = D_INTEGER, FLOAT = D_FLOAT, DOUBLE = D_DOUBLE, STRING = D_VISIBLESTRING,
        PACKED = D_OCTETSTRING, TIME = D_TIME, DURATION = D_TIME, DATE = D_TIME_AND_DATE, DATE_AND_TIME = D_TIME_AND_DATE, BITFIELD = Bitstring
    }

    public static class FdtDataTypeExtension
    {
        /// <summary>The variant data type that holds a value of the package data type.</summary>
        public static FdtDataType GetFdtDataType(this string dataType)
        {
            switch (dataType)
            {
                case "Enum": return FdtDataType.Enum;
                case "BitEnum": return FdtDataType.BitEnum;
                case "Float": return FdtDataType.Float;
                case "Double": return FdtDataType.FdtDouble;
                case "Int8": case "Int16": case "Int24": case "Int32": case "Int64": return FdtDataType.SignedInt;
                case "String": return FdtDataType.VisibleString;
                case "Packed": return FdtDataType.PackedAscii;
                case "Date": case "Date_Time": return FdtDataType.FdtDate;
                case "Time": case "Time_Value": case "Duration": return FdtDataType.FdtTime;
                default: return FdtDataType.UnsignedInt;
            }
        }

        internal static FdtDataType VariantKind(FdtDataType type)
        {
            switch (type)
            {
                case FdtDataType.Enumerator: case FdtDataType.Enum: case FdtDataType.Enumeration: return FdtDataType.Enum;
                case FdtDataType.BitEnumerator: case FdtDataType.BitEnum: return FdtDataType.BitEnum;
                case FdtDataType.D_FLOAT: case FdtDataType.Float: case FdtDataType.FdtFloat: return FdtDataType.Float;
                case FdtDataType.D_DOUBLE: case FdtDataType.FdtDouble: case FdtDataType.FdtDoubleWithUnits: return FdtDataType.FdtDouble;
                case FdtDataType.D_INTEGER: case FdtDataType.SignedInt: return FdtDataType.SignedInt;
                case FdtDataType.D_BOOLEAN:
                case FdtDataType.D_UNSIGNED: case FdtDataType.Index: case FdtDataType.UnsignedInt: return FdtDataType.UnsignedInt;
                case FdtDataType.D_VISIBLESTRING: case FdtDataType.Password: case FdtDataType.Filename:
                case FdtDataType.DateDiagnostic: case FdtDataType.D_UNICODESTRING: case FdtDataType.VisibleString:
                case FdtDataType.FdtVisibleStringWithUnits: case FdtDataType.Double: case FdtDataType.Bit: return FdtDataType.VisibleString;
                case FdtDataType.PackedAscii: return FdtDataType.PackedAscii;
                case FdtDataType.Time_Value: return FdtDataType.Time_Value;
                case FdtDataType.D_TIME_AND_DATE: case FdtDataType.FdtDate: return FdtDataType.FdtDate;
                case FdtDataType.D_TIME: case FdtDataType.TimePical: case FdtDataType.FdtTime: return FdtDataType.FdtTime;
                default: return FdtDataType.OctetString;
            }
        }
    }

    public class NumberData { public string Number { get; set; } }
    public class StringData { public string String { get; set; } }
    public class TimeData { public DateTime Time { get; set; } }
    public class BinaryVariable { public string BinData { get; set; } }

    public class EnumeratorEntry
    {
        [XmlAttribute] public uint Index { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Descriptor { get; set; }
    }

    public class EnumeratorEntries { public List<EnumeratorEntry> EnumeratorEntry { get; set; } = new List<EnumeratorEntry>(); }
    public class FdtVariable { public EnumeratorEntry EnumeratorEntry { get; set; } }

    public class EnumeratorVariable
    {
        public FdtVariable Variable { get; set; }
        public EnumeratorEntries EnumeratorEntries { get; set; }
    }

    public class StructElement
    {
        [XmlAttribute] public string Name { get; set; }
        public Variant Variant { get; set; }
    }

    /// <summary>A value in one of the FDT data forms, chosen by its data type.</summary>
    public class Variant : XmlDataContract
    {
        [XmlAttribute] public FdtDataType DataType { get; set; }
        public NumberData NumberData { get; set; }
        public StringData StringData { get; set; }
        public TimeData TimeData { get; set; }
        public EnumeratorVariable EnumeratorVariable { get; set; }
        public BinaryVariable BinaryVariable { get; set; }
        public List<StructElement> StructElement { get; set; }

        public static Variant GetVariant(FdtDataType dataType, object value)
        {
            var variant = new Variant { DataType = dataType };
            switch (FdtDataTypeExtension.VariantKind(dataType))
            {
                case FdtDataType.Enum:
                case FdtDataType.BitEnum:
                    variant.EnumeratorVariable = value as EnumeratorVariable;
                    if (variant.EnumeratorVariable == null && value != null)
                        variant.NumberData = new NumberData { Number = Text(value) };
                    break;
                case FdtDataType.VisibleString:
                case FdtDataType.PackedAscii:
                case FdtDataType.Time_Value:
                    variant.StringData = new StringData { String = Text(value) };
                    break;
                case FdtDataType.FdtDate:
                case FdtDataType.FdtTime:
                    variant.TimeData = new TimeData { Time = value is DateTime time ? time : DateTime.Parse(Text(value), CultureInfo.InvariantCulture) };
                    break;
                case FdtDataType.OctetString:
                    variant.BinaryVariable = new BinaryVariable { BinData = Text(value) };
                    break;
                default:
                    variant.NumberData = new NumberData { Number = Text(value) };
                    break;
            }
            return variant;
        }

        internal static string Text(object value)
        {
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
        }
    }

    public class SemanticInformation
    {
        [XmlAttribute] public string ApplicationDomain { get; set; }
        [XmlAttribute] public string SemanticId { get; set; }
    }

    public class RangeType { public NumberData NumberData { get; set; } }
    public class Range { public RangeType LowerRange { get; set; } public RangeType UpperRange { get; set; } }
    public class Ranges { public List<Range> Range { get; set; } }

    public class DtmVariableValue { public Variant Variant { get; set; } }

    public class DtmVariable : XmlDataContract
    {
        [XmlAttribute] public string Name { get; set; }
        public List<SemanticInformation> SemanticInformation { get; set; }
        public DtmVariableValue Value { get; set; }
        public Ranges Ranges { get; set; }

        private static DtmVariable Create(string name, Variant variant)
        {
            return new DtmVariable { Name = name, Value = new DtmVariableValue { Variant = variant } };
        }

        public static DtmVariable CreateNumberVariable(string name, FdtDataType dataType, object value, string lowerLimit, string upperLimit)
        {
            var kind = FdtDataTypeExtension.VariantKind(dataType);
            if (kind != FdtDataType.SignedInt && kind != FdtDataType.UnsignedInt && kind != FdtDataType.FdtDouble) kind = FdtDataType.Float;
            var variable = Create(name, new Variant { DataType = kind, NumberData = new NumberData { Number = Variant.Text(value) } });
            if (!string.IsNullOrEmpty(lowerLimit) || !string.IsNullOrEmpty(upperLimit))
            {
                variable.Ranges = new Ranges { Range = new List<Range> { new Range {
                    LowerRange = new RangeType { NumberData = new NumberData { Number = lowerLimit } },
                    UpperRange = new RangeType { NumberData = new NumberData { Number = upperLimit } } } } };
            }
            return variable;
        }

        public static DtmVariable CreateEnumeratorVariable(string name, FdtDataType dataType, string value, Dictionary<uint, string> enumeratorItems)
        {
            var entries = new EnumeratorEntries();
            uint.TryParse(value, out uint index);
            enumeratorItems.TryGetValue(index, out string entryName);
            entries.EnumeratorEntry.Add(new EnumeratorEntry { Index = index, Name = entryName });
            var kind = FdtDataTypeExtension.VariantKind(dataType) == FdtDataType.BitEnum ? FdtDataType.BitEnum : FdtDataType.Enum;
            return Create(name, new Variant { DataType = kind, EnumeratorVariable = new EnumeratorVariable { EnumeratorEntries = entries } });
        }

        public static DtmVariable CreateStringVariable(string name, FdtDataType dataType, string value)
        {
            return Create(name, new Variant { DataType = FdtDataType.VisibleString, StringData = new StringData { String = value } });
        }

        public static DtmVariable CreateDateTimeVariable(string name, FdtDataType dataType, DateTime value)
        {
            return Create(name, new Variant { DataType = FdtDataType.FdtDate, TimeData = new TimeData { Time = value } });
        }

        public static DtmVariable CreateBinaryVariable(string name, FdtDataType dataType, string value)
        {
            return Create(name, new Variant { DataType = FdtDataType.OctetString, BinaryVariable = new BinaryVariable { BinData = value } });
        }

        public static DtmVariable CreateStructuredVariable(string name, FdtDataType dataType, string value, List<StructElement> elements)
        {
            return Create(name, new Variant { DataType = FdtDataType.Structure, StringData = new StringData { String = value }, StructElement = elements });
        }
    }

    public class DtmVariables : XmlDataContract
    {
        [XmlAttribute] public string Name { get; set; }
        public List<DtmVariable> DtmVariable { get; set; } = new List<DtmVariable>();
        public List<DtmVariables> DtmVariableList { get; set; } = new List<DtmVariables>();
    }


    public class Unit { public EnumeratorVariable EnumeratorVariable { get; set; } }

    public class DocumentVariable
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Descriptor { get; set; }
        [XmlAttribute] public string Display { get; set; }
        [XmlAttribute] public StatusFlag StatusFlag { get; set; }
        public Unit Unit { get; set; }
        public Ranges Ranges { get; set; }
    }

    public class GraphicReference { [XmlAttribute] public string Path { get; set; } }

    public class DocumentVariables : XmlDataContract
    {
        [XmlAttribute] public string Name { get; set; }
        public List<GraphicReference> GraphicReference { get; set; }
        public List<DocumentVariable> DocumentVariable { get; set; }
        public List<DocumentVariables> ChildDocumentVariables { get; set; }
    }

    public enum CompareStatusFlag { notEqual, equal, notCompared }
    public enum CommunicationErrorsEnum { hardwareError, noDevice, timeout, abort }

    public class StatusInformation { public List<EnumeratorEntry> EnumeratorEntries { get; set; } }

    public class CompareResult
    {
        [XmlAttribute] public CompareStatusFlag StatusFlag { get; set; }
        public StatusInformation StatusInformation { get; set; }
    }

    public class FdtCommunicationError
    {
        [XmlAttribute] public CommunicationErrorsEnum CommunicationErrorAttr { get; set; }
        [XmlAttribute] public string Tag { get; set; }
    }

    public class OnlineCompareResult : XmlDataContract
    {
        public CompareResult CompareResult { get; set; }
        public FdtCommunicationError CommunicationError { get; set; }
    }

    public class DtmDeviceStatus
    {
        [XmlAttribute] public StatusFlag StatusFlag { get; set; }
        [XmlAttribute] public BooleanType DeviceFailure { get; set; }
        [XmlAttribute] public string Tag { get; set; }
        [XmlAttribute] public string ErrorText { get; set; }

        public DtmDeviceStatus GetDtmDeviceStatus(StatusFlag statusFlag, BooleanType deviceFailure, string tag, string errorText)
        {
            return new DtmDeviceStatus { StatusFlag = statusFlag, DeviceFailure = deviceFailure, Tag = tag, ErrorText = errorText };
        }
    }

    public class DeviceStatusConfiguration : XmlDataContract
    {
        public DtmDeviceStatus DtmDeviceStatus { get; set; }
    }

    public enum ItemKindEnum { Numeric, Text, Enumerated }
    public class ItemKind { [XmlAttribute] public ItemKindEnum ItemKindAttr { get; set; } }
    public class ItemReference { [XmlAttribute] public string Idref { get; set; } }
    public class UnitDescription { public ItemReference ItemReference { get; set; } }

    public class RangeDescriptionType
    {
        public ItemReference ItemReference { get; set; }
        public NumberData NumberData { get; set; }
        public StringData StringData { get; set; }
        public TimeData TimeData { get; set; }
    }

    public class RangeDescription
    {
        public RangeDescriptionType LowerRangeDescription { get; set; }
        public RangeDescriptionType UpperRangeDescription { get; set; }
    }

    public class RangeDescriptions { public List<RangeDescription> RangeDescription { get; set; } }
    public class PossibleEnumerations { public EnumeratorEntries EnumeratorEntries { get; set; } }
    public class ValueDescription { public PossibleEnumerations PossibleEnumerations { get; set; } }

    public class DtmItemInfo
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Label { get; set; }
        [XmlAttribute] public string Descriptor { get; set; }
        [XmlAttribute] public FdtDataType DataType { get; set; }
        [XmlAttribute] public ItemType ItemType { get; set; }
        [XmlAttribute] public BooleanType ReadAccess { get; set; }
        [XmlAttribute] public BooleanType WriteAccess { get; set; }
        public List<SemanticInformation> SemanticInformations { get; set; }
        public List<ItemKind> ItemKind { get; set; }
        public UnitDescription UnitDescription { get; set; }
        public RangeDescriptions RangeDescriptions { get; set; }
        public ValueDescription ValueDescription { get; set; }
    }

    public class DtmItemInfoList : XmlDataContract { public List<DtmItemInfo> DtmItemInfo { get; set; } }

    public class DtmItemSelection { [XmlAttribute] public string Id { get; set; } }
    public class DtmItemSelectionList : XmlDataContract { public List<DtmItemSelection> DtmItemSelections { get; set; } = new List<DtmItemSelection>(); }

    [Flags]
    public enum QualityBitsEnum { GOOD = 0, Manual = 1, SubstitutedValue = 2, NotGoodValue = 4, BAD = 8, BAD_CONFIGURATION_ERROR = 16 }
    public enum LimitBitsEnum { NONE, Unknown, Low, High, Constant }
    public enum ItemErrorDescriptionEnum { NONE, Okay, ERROR, NotFound }

    public class DtmItem
    {
        [XmlAttribute] public string Id { get; set; }
        public TimeData TimeStamp { get; set; }
        [XmlAttribute] public QualityBitsEnum QualityBits { get; set; }
        [XmlAttribute] public LimitBitsEnum LimitBits { get; set; }
        [XmlAttribute] public string ErrorText { get; set; }
        [XmlAttribute] public ItemErrorDescriptionEnum ErrorDescription { get; set; }
        public Variant Variant { get; set; }

        public static DtmItem GetDtmItem(string id, TimeData timeStamp, QualityBitsEnum qualityBits, LimitBitsEnum limitBits, string errorText, ItemErrorDescriptionEnum errorDescription, Variant variant)
        {
            return new DtmItem { Id = id, TimeStamp = timeStamp, QualityBits = qualityBits, LimitBits = limitBits, ErrorText = errorText, ErrorDescription = errorDescription, Variant = variant };
        }
    }

    public class DtmItemList : XmlDataContract { public List<DtmItem> DtmItem { get; set; } }
}
