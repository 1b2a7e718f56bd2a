/*
 * Formats each log entry as text and passes it to Trace.WriteLine, so it reaches the application's
 * trace listeners. With no formatter given, it uses a PlainTextLogFormatter that keeps category,
 * module and group but leaves out date, time and stack trace.
 */
using System.Diagnostics;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// This class is a lot-target for the log-deamon, and writes log-entries to the trace-listeners of the application.
    /// </summary>
    public class TraceOutputLogTarget : BaseLogTarget
    {
        protected readonly ILogTextFormatter m_LogTextFormatter;
        private object m_TraceOutLock;

        public TraceOutputLogTarget(ILogTextFormatter logTextFormatter = null)
        {
            if (logTextFormatter == null)
            {
                m_LogTextFormatter = new PlainTextLogFormatter()
                    {
                        UseDate = false,
                        UseTime = false,
                        UseCategory = true,
                        UseGroup = true,
                        UseModule = true,
                        UseStackTrace = false
                    };
            }
            else
            {
                m_LogTextFormatter = logTextFormatter;
            }

            m_TraceOutLock = new object();
        }


        public override void AddLogEntry(LogEntry logEntry)
        {
            string logText = m_LogTextFormatter.FormatLogEntry(logEntry);

            // Formatting happens outside the lock. The lock object belongs to this instance, so it
            // only keeps this target's own writes from interleaving.
            lock (m_TraceOutLock)
            {
                Trace.WriteLine(logText);
            }
        }
    }
}
