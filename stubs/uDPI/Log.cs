// Stand-in for the uDPI framework's logging contract (uDPI.Log), written from how the project calls it, and the
// client device's logger: lines appended to a file named after the DTM.
using System;
using System.IO;

namespace uDPI.Log
{
    public enum LogType { Default, Logtype, GUI, FileAndEvtLog, VerboseLog, FileOnly, FILE, FileAndConsole, FileAndEvent, FileAndServer, API, ERROR_LOG, EXCEPTION }

    public interface ILogger
    {
        void Debug(string message, LogType logType = LogType.Default);
        void Info(string message, LogType logType = LogType.Default);
        void Warning(string message, LogType logType = LogType.Default);
        void Error(string message, LogType logType = LogType.Default);
        void Fatal(string message, LogType logType = LogType.Default);
        void Exception(string message, Exception exception, LogType logType = LogType.Default);
    }

    /// <summary>Writes each line to "NAME.log" (the name without the characters a file name cannot hold) in the
    /// folder it is given.</summary>
    public class FileLogger : ILogger
    {
        private static readonly object _FileLock = new object();

        public FileLogger(string folder, string name)
        {
            name = string.Concat((name ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
            FilePath = Path.Combine(folder, (name.Length == 0 ? "uDPI" : name) + ".log");
        }

        public string FilePath { get; }

        public void Debug(string message, LogType logType = LogType.Default) { Write("DEBUG", message); }
        public void Info(string message, LogType logType = LogType.Default) { Write("INFO", message); }
        public void Warning(string message, LogType logType = LogType.Default) { Write("WARN", message); }
        public void Error(string message, LogType logType = LogType.Default) { Write("ERROR", message); }
        public void Fatal(string message, LogType logType = LogType.Default) { Write("FATAL", message); }
        public void Exception(string message, Exception exception, LogType logType = LogType.Default) { Write("ERROR", message + " " + exception); }

        private void Write(string level, string message)
        {
            try
            {
                lock (_FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
