// Stand-in for the uDTM framework's common types (uDTM.Common): logger, asynchronous operations,
// callbacks and enum helpers. Written from how the project calls them.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using uDPI.Log;

namespace uDTM.Common
{
    public delegate void ErrorCallback(string message);
    public delegate void ProgressCallback(DataContracts.ProgressInfo progressInfo);
    public delegate void AbortCallback(DataContracts.AbortMessage abortMessage);

    public enum BusProtocols
    {
        [Description("{036D1498-387B-11D4-86E1-00E0987270B9}")]
        HART
    }

    public static class ProtocolUtility
    {
        public static BusProtocols GetProtocol(BusProtocols protocol)
        {
            return protocol;
        }
    }

    public static class EnumUtility
    {
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return description?.Description ?? value.ToString();
        }

        public static object GetEnumFromDescription(string description, Type enumType)
        {
            foreach (Enum value in Enum.GetValues(enumType))
            {
                if (string.Equals(GetEnumDescription(value), description, StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            throw new ArgumentException($"No {enumType.Name} has the description '{description}'");
        }
    }

    /// <summary>Writes log lines to a file in the folder it is given.</summary>
    public class Logger : FileLogger
    {
        public Logger(string appName, string logFolder, string logConfigFile) : this(appName, logFolder) { }

        public Logger(string name, string path) : base(string.IsNullOrEmpty(path) ? Path.GetTempPath() : path, name) { }
    }

    /// <summary>An asynchronous operation identified by the job it runs.</summary>
    public class AsyncOperation : IAsyncResult
    {
        private readonly ManualResetEvent _Done = new ManualResetEvent(false);
        private readonly AsyncCallback _Callback;
        private int _Completed;

        public AsyncOperation(Guid id, AsyncCallback callback, object asyncState)
        {
            Id = id;
            _Callback = callback;
            AsyncState = asyncState;
        }

        public Guid Id { get; }
        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => _Done;
        public bool CompletedSynchronously => false;
        public bool IsCompleted => _Done.WaitOne(0);
        public bool IsCancelled { get; private set; }

        /// <summary>Marks the operation done; only the first call counts.</summary>
        protected bool TryComplete(Action setResult)
        {
            if (Interlocked.Exchange(ref _Completed, 1) == 1) return false;
            setResult();
            _Done.Set();
            _Callback?.Invoke(this);
            return true;
        }

        public void Cancel()
        {
            TryComplete(() => IsCancelled = true);
        }
    }

    public class AsyncOperation<T> : AsyncOperation
    {
        public AsyncOperation(Guid id, AsyncCallback callback, object asyncState) : base(id, callback, asyncState) { }

        public T Result { get; private set; }

        public void Complete(T result)
        {
            TryComplete(() => Result = result);
        }
    }
}

namespace uDTM.Common.Utils { internal static class NamespaceMarker { } }
namespace uDTM.Executor { internal static class NamespaceMarker { } }
namespace uDTM.Hart.Common.DataContracts { internal static class NamespaceMarker { } }
namespace uDTMBase.DataContracts { internal static class NamespaceMarker { } }
namespace uDTMBase.Utility { internal static class NamespaceMarker { } }
