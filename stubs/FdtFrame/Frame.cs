// Stand-in for the FDT frame program (the start): creates the business object from its ProgId as COM
// would, plays the frame and the HART communication channel to the device stand-in, and carries out
// commands, one per line, printing each result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Jigfdt.Fdt100;
using Microsoft.Win32;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDTM.Core;
using uDTM.DataTypes;
using OperationMode = uDPI.Common.OperationMode;
using uDTMBase.DeviceDtm;
using HartRequest = uDTM.Common.DataContracts.HartTransactionRequest;

namespace FdtFrame
{
    /// <summary>
    /// Drives the DTM business object from command lines the way a frame would: the constructor
    /// finds the class by its ProgId, creates it and hands it this object as its environment and
    /// its communication channel. Execute looks up the first word in the command table, runs it,
    /// and puts any messages the DTM raised through the event methods ahead of the result. Run
    /// repeats this for each input line until the input ends or a release succeeds. HART requests
    /// that reach TransactionRequest go to the HartDevice, and each opened user interface runs on
    /// its own STA thread and stays in Controls until its window closes.
    /// </summary>
    public class Frame : IFdtContainer, IDtmEvents, IFdtActiveX, IFdtDialog, IDtmAuditTrailEvents, IFdtCommunication
    {
        public const string BusinessObjectProgId = "TalvoTix-DeviceSD1.BO.V10";
        public const string HartProtocolId = "{036D1498-387B-11D4-86E1-00E0987270B9}";
        public const string SystemTag = "SD1";

        private readonly StringBuilder _Messages = new StringBuilder();
        private readonly Dictionary<string, Func<string[], string>> _Commands;

        public Frame(string stateFile)
        {
            Device = new HartDevice(stateFile);
            DtmType = FindClass(BusinessObjectProgId);
            Dtm = (UDeviceDtm2)Activator.CreateInstance(DtmType);
            Dtm.SetEnvironment(SystemTag, this);
            Dtm.InitNew("SD-1");
            Dtm.SetCommunication(this);
            _Commands = new Dictionary<string, Func<string[], string>>
            {
                ["register"] = _ => Register(),
                ["unregister"] = _ => Unregister(),
                ["identify"] = _ => Dtm.GetDeviceIdentificationInformation(HartProtocolId),
                ["functions"] = _ => Dtm.GetFunctions(Dtm.IsOnline ? "online" : "offline"),
                ["connect"] = _ => Dtm.Connect() ? "connected" : "connect failed",
                ["disconnect"] = _ => Dtm.Disconnect() ? "disconnected" : "disconnect refused",
                ["validate"] = _ => Dtm.Validate() ? "device valid" : "device not valid",
                ["status"] = _ => Dtm.GetDeviceStatus(),
                ["read"] = Read,
                ["write"] = Write,
                ["upload"] = _ => Dtm.Upload() ? "uploaded" : "upload failed",
                ["download"] = _ => Dtm.Download() ? "downloaded" : "download failed",
                ["compare"] = _ => Dtm.Compare(),
                ["get-params"] = _ => Dtm.GetParameters("DTMMaster"),
                ["set-params"] = args => args.Length != 1 ? "usage: set-params FILE" : Dtm.SetParameters(File.ReadAllText(args[0])) ? "parameters set" : "parameters not set",
                ["print"] = args => args.Length != 1 || !int.TryParse(args[0], out int function) ? "usage: print FUNCTIONID" : Dtm.Print(function) ?? "nothing to print for " + args[0],
                ["items"] = _ => Dtm.GetItemList(),
                ["item-read"] = ReadItems,
                ["item-write"] = WriteItems,
                ["open"] = Open,
                ["answer"] = Answer,
                ["language"] = args => args.Length == 1 && uint.TryParse(args[0], out uint lcid) ? (Dtm.SetLanguage(lcid) ? "language " + lcid : "language " + lcid + " not taken by the user interface") : "usage: language LCID",
                ["save"] = args => Save(args),
                ["load"] = args => Load(args),
                ["release"] = _ => Release(),
            };
        }

        public HartDevice Device { get; }

        /// <summary>What the frame answers the DTM's dialogs: a result name; until set, each dialog's default button.</summary>
        public string DialogAnswer { get; set; }

        /// <summary>The user interfaces open, by invoke id.</summary>
        public Dictionary<string, IDtmActiveXControl> Controls { get; } = new Dictionary<string, IDtmActiveXControl>();
        public Type DtmType { get; }
        public UDeviceDtm2 Dtm { get; }
        public bool Released { get; private set; }

        /// <summary>The class whose ProgId is given, among the assemblies beside the frame (as COM finds it).</summary>
        public static Type FindClass(string progId)
        {
            lock (Classes)
            {
                if (!Classes.TryGetValue(progId, out var type)) Classes[progId] = type = FindClassInFolder(progId);
                return type;
            }
        }

        private static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>();

        private static Type FindClassInFolder(string progId)
        {
            // The class is found by scanning the DLLs in the program's base folder for a matching
            // ProgIdAttribute, unlike COM, which resolves a ProgId through the registry to a CLSID
            // and does not scan folders.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch (BadImageFormatException) { continue; }
                var type = types.FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).OfType<ProgIdAttribute>().Any(a => a.Value == progId));
                if (type != null) return type;
            }
            throw new InvalidOperationException($"No class is registered as {progId}");
        }

        /// <summary>Carries out one command line and gives what it prints.</summary>
        public string Execute(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return string.Empty;
            string output;
            if (Released) output = "The DTM is released";
            else if (!_Commands.TryGetValue(words[0], out var command)) output = $"Unknown command '{words[0]}'. Commands: {string.Join(", ", _Commands.Keys)}";
            else
            {
                try { output = command(words.Skip(1).ToArray()); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) { output = e.Message; }
            }
            lock (_Messages)
            {
                if (_Messages.Length > 0) output = _Messages.ToString() + output;
                _Messages.Clear();
            }
            return output;
        }

        public void Run(TextReader input, TextWriter output)
        {
            string line;
            while (!Released && (line = input.ReadLine()) != null)
            {
                output.WriteLine("> " + line);
                output.WriteLine(Execute(line));
            }
        }

        private OperationContext Context()
        {
            return new OperationContext { OperationMode = Dtm.IsOnline ? OperationMode.Online : OperationMode.Offline };
        }

        private string Read(string[] names)
        {
            if (names.Length == 0) return "usage: read NAME...";
            var items = new DpiList<ReadSpecifier>(names.Select(n => new ReadSpecifier(n)));
            string results = null;
            ((IUDtmUIConnector)Dtm).Read(Serializer<OperationContext>.Serialize(Context(), null), Serializer<DpiList<ReadSpecifier>>.Serialize(items, null), ref results);
            var readResults = Serializer<DpiList<ReadResult>>.Deserialize(results);
            if (readResults == null) return "read failed";
            return string.Join(Environment.NewLine, readResults.Select(r => r.IsStatusBad()
                ? $"{r.Name}: {r.StatusCode} {r.DiagnosticInfo?.ErrorText?.Text}"
                : $"{r.Name} = {Text(r.GetValue())}"));
        }

        private string Write(string[] assignments)
        {
            if (assignments.Length == 0 || assignments.Any(a => !a.Contains("="))) return "usage: write NAME=VALUE...";
            var items = new DpiList<WriteSpecifier>(assignments.Select(a => a.Split(new[] { '=' }, 2))
                .Select(p => new WriteSpecifier(p[0], new DataValue { Value = p[1] })));
            string results = null;
            ((IUDtmUIConnector)Dtm).Write(Serializer<OperationContext>.Serialize(Context(), null), Serializer<DpiList<WriteSpecifier>>.Serialize(items, null), ref results);
            var writeResults = Serializer<DpiList<WriteResult>>.Deserialize(results);
            if (writeResults == null) return "write failed";
            return string.Join(Environment.NewLine, writeResults.Select(r => r.IsStatusBad()
                ? $"{r.Name}: {r.StatusCode} {r.DiagnosticInfo?.ErrorText?.Text}"
                : $"{r.Name} written"));
        }

        private string ReadItems(string[] ids)
        {
            if (ids.Length == 0) return "usage: item-read ID...";
            var selection = new DtmItemSelectionList();
            selection.DtmItemSelections.AddRange(ids.Select(id => new DtmItemSelection { Id = id }));
            return Dtm.ReadItems(selection.ToString()) ?? "item-read failed";
        }

        private string WriteItems(string[] assignments)
        {
            if (assignments.Length == 0 || assignments.Any(a => !a.Contains("="))) return "usage: item-write ID=VALUE...";
            // The item list tells each item's data type, as a frame learns it.
            var types = Serializer<DtmItemInfoList>.Deserialize(Dtm.GetItemList())?.DtmItemInfo.ToDictionary(i => i.Id, i => i.DataType) ?? new Dictionary<string, FdtDataType>();
            var list = new DtmItemList { DtmItem = new List<DtmItem>() };
            foreach (var pair in assignments.Select(a => a.Split(new[] { '=' }, 2)))
            {
                if (!types.TryGetValue(pair[0], out var dataType)) dataType = FdtDataType.VisibleString;
                list.DtmItem.Add(new DtmItem { Id = pair[0], Variant = Variant.GetVariant(dataType, pair[1]) });
            }
            return Dtm.WriteItems(list.ToString()) ?? "item-write failed";
        }

        private static string Text(object value)
        {
            return value is DateTime date ? date.ToString("yyyy-MM-dd") : value is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : value?.ToString();
        }

        /// <summary>Invokes a function's user interface as a frame does: on a UI thread of its own (STA, with a message
        /// loop), the control the DTM names is created, initialized with the DTM and shown in a window.</summary>
        private string Open(string[] args)
        {
            if (args.Length != 1) return "usage: open FUNCTIONID";
            string progId = Dtm.GetActiveXProgId(args[0]);
            if (progId == null) return "function " + args[0] + " has no user interface";
            string result = null;
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                var window = Show(args[0], progId, out result);
                shown.Set();
                if (window != null) System.Windows.Forms.Application.Run(window);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
            return result;
        }

        /// <summary>On the UI thread: the control, initialized and shown in a window; null when it is not shown.</summary>
        private System.Windows.Forms.Form Show(string functionId, string progId, out string result)
        {
            string invokeId = Guid.NewGuid().ToString();
            string step = "creating " + progId;
            try
            {
                var control = (IDtmActiveXControl)Activator.CreateInstance(FindClass(progId));
                step = "initializing " + progId;
                if (!control.Init(invokeId, $"<FDT><FunctionCall functionId=\"{functionId}\" /></FDT>", Dtm))
                {
                    result = "the user interface refused function " + functionId;
                    return null;
                }
                lock (Controls) Controls[invokeId] = control;
                step = "showing " + progId;
                var window = new System.Windows.Forms.Form { Text = functionId };
                window.Controls.Add((System.Windows.Forms.Control)control);
                // However the window closes, the control is asked first; the window closes only when it accepts.
                window.FormClosing += (sender, e) => e.Cancel = !control.PrepareToRelease();
                window.FormClosed += (sender, e) =>
                {
                    lock (Controls) Controls.Remove(invokeId);
                    Say("closed " + invokeId);
                };
                window.Show();
                result = $"opened function {functionId} as {invokeId}";
                return window;
            }
            catch (Exception e)
            {
                var cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                result = $"open {functionId} stopped while {step}: {cause.GetType().Name}: {cause.Message}";
                return null;
            }
        }

        /// <summary>Sets the answer to the dialogs that follow: a MessageBoxResult name.</summary>
        private string Answer(string[] args)
        {
            string name = args.Length == 1 ? Enum.GetNames(typeof(MessageBoxResult)).FirstOrDefault(n => n.Equals(args[0], StringComparison.OrdinalIgnoreCase)) : null;
            if (name == null) return "usage: answer RESULT (" + string.Join(", ", Enum.GetNames(typeof(MessageBoxResult))) + ")";
            DialogAnswer = name;
            return "dialogs answered " + name;
        }

        private string Save(string[] args)
        {
            if (args.Length != 1) return "usage: save FILE";
            File.WriteAllText(args[0], Dtm.Save());
            return "saved to " + args[0];
        }

        private string Load(string[] args)
        {
            if (args.Length != 1) return "usage: load FILE";
            return Dtm.Load(File.ReadAllText(args[0])) ? "loaded " + args[0] : "not a saved DTM instance: " + args[0];
        }

        private string Release()
        {
            // The DTM closes its user interfaces first: while one is open, it does not release communication.
            if (!Dtm.PrepareToRelease()) return "release refused";
            if (Dtm.IsOnline && !Dtm.Disconnect()) return "release refused: the DTM does not release its communication";
            Released = true;
            return "released";
        }

        #region Registration, as regasm does it

        private string ClassKey => $@"CLSID\{{{DtmType.GUID.ToString().ToUpperInvariant()}}}";

        private string Register()
        {
            // Only the class name, the ProgId subkey and the Implemented Categories key are
            // written under CLSID before the type's own registration method runs, unlike regasm,
            // which also writes the InprocServer32 entry and the top-level ProgId key that points
            // back to the CLSID.
            using (var key = Registry.ClassesRoot.CreateSubKey(ClassKey))
            {
                key.SetValue("", DtmType.FullName);
                key.CreateSubKey("ProgId").SetValue("", BusinessObjectProgId);
                key.CreateSubKey("Implemented Categories").Close();
            }
            InvokeMarked(typeof(ComRegisterFunctionAttribute));
            using (var categories = Registry.ClassesRoot.OpenSubKey(ClassKey + @"\Implemented Categories"))
                return $"registered {BusinessObjectProgId} as {ClassKey}; categories: "
                       + string.Join(", ", categories.GetSubKeyNames().Select(n => $"{n} {categories.OpenSubKey(n).GetValue("")}"));
        }

        private string Unregister()
        {
            if (Registry.ClassesRoot.OpenSubKey(ClassKey) == null) return "not registered";
            InvokeMarked(typeof(ComUnregisterFunctionAttribute));
            return Registry.ClassesRoot.OpenSubKey(ClassKey) == null ? "unregistered " + ClassKey : "still registered";
        }

        private void InvokeMarked(Type attribute)
        {
            var method = DtmType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).First(m => m.IsDefined(attribute, false));
            method.Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\" + ClassKey });
        }

        #endregion

        #region The frame's side: events, user interfaces, the HART channel

        public void OnOnlineStateChanged(string systemTag, bool online) { }

        public void OnProgress(string systemTag, short percent, string message, bool show)
        {
            Say(show ? $"progress {percent}% {message}" : "progress ended");
        }

        public void OnErrorMessage(string systemTag, string message)
        {
            Say("error: " + message);
        }

        /// <summary>Closes the control's window on its UI thread, which asks the control first; true when it closed.</summary>
        public bool CloseActiveXControlRequest(string invokeId)
        {
            IDtmActiveXControl control;
            lock (Controls)
                if (!Controls.TryGetValue(invokeId, out control)) return false;
            var window = ((System.Windows.Forms.Control)control).FindForm();
            window.Invoke((Action)window.Close);
            lock (Controls) return !Controls.ContainsKey(invokeId);
        }

        public string UserDialog(string systemTag, string userMessage)
        {
            string answer = DialogAnswer ?? DefaultButton(userMessage);
            Say("dialog: " + userMessage + Environment.NewLine + "answer: " + answer);
            return answer;
        }

        /// <summary>The default button a user message names, when it is one of its buttons; else Ok.</summary>
        private static string DefaultButton(string userMessage)
        {
            var message = Serializer<FDTUserMessage>.Deserialize(userMessage);
            string name = message?.MessageDefault.ToString();
            return name != null && message.MessageButtons.ToString().IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ? name : MessageBoxResult.Ok.ToString();
        }

        public void OnAuditTrailEvent(string systemTag, string auditTrailEvent)
        {
            Say("audit trail: " + auditTrailEvent);
        }

        private void Say(string message)
        {
            lock (_Messages) _Messages.AppendLine(message);
        }

        /// <summary>Passes one HART transaction to the device.</summary>
        public string TransactionRequest(string request)
        {
            HartRequest hartRequest;
            using (var reader = new StringReader(request))
                hartRequest = new XmlSerializer(typeof(HartRequest)).Deserialize(reader) as HartRequest;
            return hartRequest == null ? null : Device.Answer(hartRequest).ToString();
        }

        #endregion
    }
}
