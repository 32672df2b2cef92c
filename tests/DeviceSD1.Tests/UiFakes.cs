/*
 * Test doubles for UI code: a widget controller whose device reads and writes are answered at once
 * from queues the test fills, and which records writes, subscriptions, unsubscriptions and
 * formatted-value refreshes. It also provides a bare control and widget, and a logger that keeps
 * error-level messages. Because FakeController lists IWidgetController again, calls made through
 * that interface reach its hiding members rather than the base ones.
 */
using System;
using System.Collections.Generic;
using DeviceSD1.Controls;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;
using uDPI.Subscription;
using uDPI.UI;

namespace DeviceSD1.Tests
{
    /// <summary>The project's widget controller, its device reads, writes and subscriptions answered by the test.</summary>
    internal class FakeController : WidgetController, IWidgetController
    {
        /// <summary>
        /// Keeps the given widget, which defaults to null, in the inherited _Widget field.
        /// </summary>
        public FakeController(ILogger log, IWidget widget = null) : base(null, log) { _Widget = widget; }

        /// <summary>
        /// Each read or write takes the next queued response in order, so a test queues one entry
        /// per expected call.
        /// </summary>
        public Queue<DpiList<ReadResult>> ReadResponses { get; } = new Queue<DpiList<ReadResult>>();
        public Queue<DpiList<WriteResult>> WriteResponses { get; } = new Queue<DpiList<WriteResult>>();
        /// <summary>
        /// Grows by one item set per WriteAsync call, in call order.
        /// </summary>
        public List<DpiList<WriteSpecifier>> Writes { get; } = new List<DpiList<WriteSpecifier>>();
        public List<IDeviceDataSubscription> Subscribed { get; } = new List<IDeviceDataSubscription>();
        public List<IDeviceDataSubscription> Unsubscribed { get; } = new List<IDeviceDataSubscription>();
        public int FormattedValueRefreshes { get; private set; }

        public new IResourceProvider ResourceProvider { get; } = new Strings();

        /// <summary>
        /// Calls the callback synchronously with the next queued result and returns null. An empty
        /// queue throws InvalidOperationException from Dequeue.
        /// </summary>
        public new IAsyncResult ReadAsync(OperationContext context, DpiList<ReadSpecifier> itemsToRead, DeviceReadCallback callback)
        {
            callback(ReadResponses.Dequeue());
            return null;
        }

        public new IAsyncResult WriteAsync(OperationContext context, DpiList<WriteSpecifier> itemsToWrite, DeviceWriteCallback callback)
        {
            // The write is recorded before the dequeue, so it stays in Writes even when no
            // response is queued.
            Writes.Add(itemsToWrite);
            callback(WriteResponses.Dequeue());
            return null;
        }

        /// <summary>
        /// The new subscription takes the definition's name and is not added to Subscribed until
        /// Subscribe is called with it.
        /// </summary>
        public new IDeviceDataSubscription CreateSubscription(SubscriptionDefinition definition)
        {
            return new DeviceDataSubscription(definition.Name, null);
        }

        /// <summary>
        /// These are overrides, so calls from base-class code are recorded too. Repeated calls add
        /// duplicate entries.
        /// </summary>
        public override void Subscribe(IDeviceDataSubscription subscription) { Subscribed.Add(subscription); }
        public override void UnSubscribe(IDeviceDataSubscription subscription) { Unsubscribed.Add(subscription); }
        public new void RefreshFormattedValue() { FormattedValueRefreshes++; }

        /// <summary>
        /// Shortcut for building a queued read result. For example, Read("Temp", 5) gives Name
        /// "Temp", Value 5 and status Good.
        /// </summary>
        public static ReadResult Read(string name, object value, StatusCode status = StatusCode.Good)
        {
            return new ReadResult { Name = name, Value = new DataValue { Value = value }, StatusCode = status };
        }

        private class Strings : IResourceProvider
        {
            public event LanguageChangedDelegate LanguageChanged;
            /// <summary>
            /// Returns the key with a fixed prefix, so "Title" becomes "text of Title". This lets
            /// tests check which key was looked up.
            /// </summary>
            public string GetString(string key) { return "text of " + key; }
            public void LoadLanguageCulture(string culture) { }
        }
    }

    /// <summary>A control as the widget controller keeps it.</summary>
    internal class FakeControl : IControl
    {
        public FakeControl(string name) { Definition = new ControlDefinition { Name = name }; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }
        public ILogger Logger { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public void Initialize() { }
        public void Dispose() { }
    }

    /// <summary>A widget as a widget controller sees it: its child widgets.</summary>
    internal class FakeWidget : FakeControl, IWidget
    {
        public FakeWidget() : base("Widget") { }
        /// <summary>
        /// Reads through Definition, so replacing Definition also changes Name.
        /// </summary>
        public string Name { get { return Definition.Name; } }
        public string WidgetName { get; set; }
        public bool EnableCloseWidget { get; set; }
        public OperationMode Mode { get; set; }
        public bool IsDirty { get { return false; } }
        public UIWidgetCollection Widgets { get; } = new UIWidgetCollection();
        /// <summary>
        /// Handlers are discarded, so this event never fires.
        /// </summary>
        public event WidgetHotStateChangeDelegate WidgetHotStateChanged { add { } remove { } }
        public void SetEnableState(bool enable) { }
        public void ClearHotItems() { }
        public void ActivateWidget() { }
        public void DeactivateWidget() { }
        public void Close() { }
    }

    internal class FakeLog : ILogger
    {
        public List<string> Errors { get; } = new List<string>();
        public void Debug(string message, LogType logType = LogType.Default) { }
        public void Info(string message, LogType logType = LogType.Default) { }
        public void Warning(string message, LogType logType = LogType.Default) { }
        /// <summary>
        /// Only Error, Fatal and Exception are kept. Exception stores its message but not the
        /// exception object.
        /// </summary>
        public void Error(string message, LogType logType = LogType.Default) { Errors.Add(message); }
        public void Fatal(string message, LogType logType = LogType.Default) { Errors.Add(message); }
        public void Exception(string message, Exception exception, LogType logType = LogType.Default) { Errors.Add(message); }
    }
}
