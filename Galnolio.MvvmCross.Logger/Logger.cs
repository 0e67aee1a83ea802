/*
 * SessionStart sets the static Instance. Info, Warning and Error then pass a level name to Log,
 * which builds a LogEntry stamped with UTC time and the session's RequiredLogParameters. Log
 * formats the entry on the caller's thread and, under a lock, chains the handler call onto the
 * tail task.
 */
using System;
using System.Threading.Tasks;

namespace Galnolio.MvvmCross.Logger
{
    /// <summary>
    /// The session's logger. Each call formats one entry and hands it to the handler on a
    /// background queue, in order; a log call never throws and never waits for the handler.
    /// </summary>
    public class Logger
    {
        private readonly RequiredLogParameters parameters;
        private readonly XmlFormatter formatter;
        private readonly CombinedHandler handler;
        private readonly object gate = new object();
        /// <summary>
        /// Tail of the chain of handler calls. It starts completed, so the first entry's handling
        /// is scheduled on the thread pool at once.
        /// </summary>
        private Task queue = Task.CompletedTask;

        private Logger(RequiredLogParameters parameters, XmlFormatter formatter, CombinedHandler handler)
        {
            this.parameters = parameters;
            this.formatter = formatter;
            this.handler = handler;
        }

        /// <summary>
        /// Null until SessionStart has run.
        /// </summary>
        public static Logger Instance { get; private set; }

        public static string NewSessionId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Replaces any earlier instance; entries still queued on the old one still go to the old
        /// handler, which that instance keeps.
        /// </summary>
        public static void SessionStart(RequiredLogParameters parameters, XmlFormatter formatter, CombinedHandler handler)
        {
            Instance = new Logger(parameters, formatter, handler);
        }

        public void Info(string message)
        {
            Log("Info", message);
        }

        public void Warning(string message)
        {
            Log("Warning", message);
        }

        public void Error(string message)
        {
            Log("Error", message);
        }

        private void Log(string level, string message)
        {
            try
            {
                var content = formatter.Format(new LogEntry(DateTime.UtcNow, level, message, parameters));
                // Reading and replacing the tail happen as one step, so two concurrent callers
                // cannot chain onto the same tail and run their handlings side by side.
                lock (gate)
                {
                    // ContinueWith runs after the previous handling whether it succeeded or
                    // failed, so one failing call does not stop later entries. Unwrap makes the
                    // new tail wait for the task that Handle returns, not just for its start.
                    queue = queue.ContinueWith(_ => handler.Handle(content), TaskScheduler.Default).Unwrap();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public enum LogLevel
    {
        Debug,
        Release
    }

    /// <summary>
    /// What every entry of the session carries.
    /// </summary>
    public class RequiredLogParameters
    {
        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public LogLevel LogLevel { get; set; }
        public string SessionId { get; set; }
        public string System { get; set; }
        public string SystemVersion { get; set; }
    }

    public class LogEntry
    {
        public LogEntry(DateTime time, string level, string message, RequiredLogParameters parameters)
        {
            Time = time;
            Level = level;
            Message = message;
            Parameters = parameters;
        }

        public DateTime Time { get; private set; }
        public string Level { get; private set; }
        public string Message { get; private set; }
        public RequiredLogParameters Parameters { get; private set; }
    }
}
