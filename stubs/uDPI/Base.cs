// Stand-in for the uDPI framework's base classes and helpers that the user interface uses: the observable
// base (uDPI.Core), the item event arguments, audit-trail notifications and byte values (uDPI.DataTypes),
// and the argument guard, value comparer and feature-expression parser (uDPI.Util). Written from how the
// controls library and the device logic call them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Log;

namespace uDPI.Core
{
    /// <summary>Observable, disposable base of data items and view models.</summary>
    public class DPIBase : INotifyPropertyChanged, IDisposable
    {
        protected ILogger _Log;

        public DPIBase(ILogger logger) { _Log = logger; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public interface IDPIContainer { }
}

namespace uDPI.DataTypes
{
    public class ReadItemsEventArgs : EventArgs
    {
        public ReadItemsEventArgs(DpiList<ReadSpecifier> request) { Request = request; }
        public DpiList<ReadSpecifier> Request { get; }
    }

    public class ReadResultItemsEventArgs : EventArgs
    {
        public ReadResultItemsEventArgs(DpiList<ReadResult> response) { Response = response; }
        public DpiList<ReadResult> Response { get; }
    }

    public class WriteItemsEventArgs : EventArgs
    {
        public WriteItemsEventArgs(DpiList<WriteSpecifier> request) { Request = request; }
        public DpiList<WriteSpecifier> Request { get; }
    }

    public class WriteResultItemsEventArgs : EventArgs
    {
        public WriteResultItemsEventArgs(DpiList<WriteResult> response) { Response = response; }
        public DpiList<WriteResult> Response { get; }
    }

    public class AuditTrailNotification { }

    public class ParameterChangeNotification : AuditTrailNotification
    {
        public ParameterDescription BeforeChange { get; set; }
        public ParameterDescription AfterChange { get; set; }
    }

    public class FunctionNotication : AuditTrailNotification
    {
        public string Name { get; set; }
        public string Descriptor { get; set; }
    }

    public class FunctionStartNotification : FunctionNotication { }

    public class FunctionEndNotification : FunctionNotication
    {
        public string ExecutionResult { get; set; }
        public string FailureInfo { get; set; }
    }

    public class ParameterDescription
    {
        public ParameterDescription(string name, string value, string description)
        {
            Name = name; Value = value; Description = description;
        }
        public string Name { get; }
        public string Value { get; }
        public string Description { get; }
    }
}

namespace uDPI.DataTypes.DataValues
{
    public class ByteValue : DataValue
    {
        public ByteValue() { }
        public ByteValue(byte value) { Value = value; }
    }
}

namespace uDPI.Util
{
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string argumentName)
        {
            if (value == null) throw new ArgumentNullException(argumentName);
        }
    }

    /// <summary>Compares two values of a data type (by the type's CLR value where both convert to it).</summary>
    public class ValueComparer
    {
        private readonly DpiDataType _DataType;
        private readonly ILogger _Log;

        public ValueComparer(string dataType, ILogger log)
        {
            _DataType = DPIUtility.GetDataType(dataType);
            _Log = log;
        }

        /// <summary>0 when the values are equal, less or more than 0 as the first is less or more.</summary>
        public int Comapre(object first, object second)
        {
            if (first == null || second == null) return first == null ? (second == null ? 0 : -1) : 1;
            try
            {
                var a = DataValue.GetDataValue(_DataType, first).Value as IComparable;
                var b = DataValue.GetDataValue(_DataType, second).Value;
                if (a != null) return a.CompareTo(b);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                _Log?.Debug(string.Format("ValueComparer :: Comapre : {0} and {1} are not both {2}", first, second, _DataType));
            }
            return string.CompareOrdinal(first.ToString(), second.ToString());
        }
    }

    /// <summary>The feature names (identifiers) an includeIf/enableIf expression is made of.</summary>
    public class ExpressionParser
    {
        public ExpressionParser(string expression)
        {
            FeatureList = expression == null ? new List<string>()
                : Regex.Matches(expression, @"[A-Za-z_][A-Za-z0-9_.]*").Cast<Match>().Select(match => match.Value).ToList();
        }

        public List<string> FeatureList { get; }
    }
}

namespace uDPI.Controller { internal static class NamespaceMarker { } }
namespace uDPI.Controls { internal static class NamespaceMarker { } }
namespace uDPI.Exceptions { internal static class NamespaceMarker { } }
namespace uDPI.Extensibility { internal static class NamespaceMarker { } }
namespace uDPI.HART { internal static class NamespaceMarker { } }
namespace uDPI.Observable { internal static class NamespaceMarker { } }
namespace uDPI.SystemServices { internal static class NamespaceMarker { } }
namespace uDPI.Types { internal static class NamespaceMarker { } }
namespace uDPI.View { internal static class NamespaceMarker { } }
namespace uDPI.Widgets { internal static class NamespaceMarker { } }
namespace uDPI.Common.Localization { internal static class NamespaceMarker { } }
namespace uDPI.Common.Method { internal static class NamespaceMarker { } }
