// Stand-in for the uDPI framework's client device (uDPI.Device, uDPI.Interfaces, uDPI.Delegates): the device
// a package describes as the user interface uses it, its package files, type loader and validator manager,
// and the frame's user-interface contract. Written from how the controls library calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.Delegates;
using uDPI.Interfaces;
using uDPI.Log;
using uDPI.UI;
using uDPI.UI.Validators;

namespace uDPI.Device
{
    public delegate void OnlineStateChangeEventDelegate(bool online);

    /// <summary>The files of the device package.</summary>
    public interface IDPIPackage
    {
        /// <summary>The stream of the named file; null when the package has no such file.</summary>
        Stream GetFileStream(string fileName);
    }

    public interface IClientDevice : IDeviceBase
    {
        ILogger Logger { get; }
        IDPIPackage Package { get; }
        IFrameUi FrameUi { get; }
        UIConfiguration UIConfiguration { get; }
        IControlFactory ControlFactory { get; }
        TypeLoader TypeLoader { get; }
        FeatureManager FeatureManager { get; }
        FormatterManager FormatterManager { get; }
        ValidatorManager ValidatorManager { get; }
        IEnumerable<IWidgetController> WidgetCollection { get; }
        bool IsObserver { get; }
        event OnlineStateChangeEventDelegate OnlineStateChangedEvent;
        bool IsFeatureEnabled(string feature);
        IDataItem GetOrCreateDataItem(string name, OperationMode mode);
        IDataItem CreateBindableDataItem(string name, OperationMode mode);
        IValidator GetValidator(string type);
        string GetFormattedText(string formatter, object value, string format);
        IAsyncResult Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback readCallback, AsyncCallback callback = null, object asyncState = null);
        IAsyncResult Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback writeCallback, AsyncCallback callback = null, object asyncState = null);
        void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> notifications, string additionalDescription, bool isOnlineNotification);
        MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type);
        MessageBoxResult ShowMessageBox(string text, string caption, MessageButtons buttons, MessageType type, MessageBoxResult defaultResult);
        void OnOnlineStateChange(bool online);
        MessageBoxResult ShowMessageBox(string text);
        void AddWidget(IWidgetController widget);
        void RemoveWidget(IWidgetController widget);
        void RefreshWidgets();
    }

    /// <summary>Loads the types the package's configuration names ("Namespace.Type, Assembly"), looking for
    /// an assembly that is not loaded yet in the package folder.</summary>
    public class TypeLoader
    {
        private readonly string _PackagePath;

        public TypeLoader(string packagePath) { _PackagePath = packagePath; }

        public Type LoadType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            var type = Type.GetType(typeName, false);
            int comma = typeName.IndexOf(',');
            if (type != null || comma < 0 || _PackagePath == null) return type;
            var file = Path.Combine(_PackagePath, typeName.Substring(comma + 1).Trim() + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file).GetType(typeName.Substring(0, comma).Trim(), false) : null;
        }
    }

    /// <summary>Keeps the validator types that widgets subscribe to, by subscription id.</summary>
    public class ValidatorManager
    {
        private readonly Subscriptions _Subscriptions = new Subscriptions();

        public string Subscribe(List<string> validators, OperationMode mode) { return _Subscriptions.Add(validators); }
        public void Unsubscribe(string subscriptionId) { _Subscriptions.Remove(subscriptionId); }
    }

    /// <summary>Names that a widget subscribed to, by subscription id.</summary>
    internal class Subscriptions
    {
        private readonly Dictionary<string, List<string>> _Names = new Dictionary<string, List<string>>();

        public string Add(List<string> names)
        {
            var id = Guid.NewGuid().ToString();
            lock (_Names) _Names[id] = new List<string>(names ?? new List<string>());
            return id;
        }

        public void Remove(string id)
        {
            if (id != null) lock (_Names) _Names.Remove(id);
        }
    }
}

namespace uDPI.Interfaces
{
    /// <summary>The frame's part of the user interface: it asks for popups and methods to be shown.</summary>
    public interface IFrameUi
    {
        event ShowPopupDelegate ShowPopup;
        event ShowMethodDelegate ShowMethod;
        void Read(OperationContext context, DpiList<ReadSpecifier> itemsToRead, out DpiList<ReadResult> readResults);
        void Write(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, out DpiList<WriteResult> resultCollection);
        void NotifyAuditTrailEvents(DpiList<AuditTrailNotification> auditTrailNotifications, string additionalDescription, bool isOnlineNotification);
        MessageBoxResult ShowMessageBox(string messageBoxText);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType);
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageButtons button, MessageType messageType, MessageBoxResult defaultResult);
        Guid ShowProgress(string message, CancelEventHandler cancelCallback);
        void UpdateProgress(ProgressInfo progressInfo);
        void EndShowProgress(ProgressInfo progressInfo);
        void LaunchPopup(string popupName);
        void LaunchMethod(string methodName);
        bool IsObserver();
    }
}

namespace uDPI.Delegates
{
    public delegate void ShowPopupDelegate(string popupName);
    public delegate void ShowMethodDelegate(string methodName);
    public delegate void CancelEventHandler(Guid progressId);
}
