// Stand-in for the uDPI framework's logging contract (uDPI.Log), written from how the project calls it.
using System;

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
}
