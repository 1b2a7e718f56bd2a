using CALBETOR.Utilities.IO.Logging;

namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// A log target that writes log entries to the Debug window in Visual Studio.
    /// </summary>
    public class DebugOutputLogTarget : BaseLogTarget
    {
        /// <summary>
        /// Constructs a new DebugOutputLogTarget object.
        /// </summary>
        /// <param name="logTextFormatter">Defaults to a PlainTextLogFormatter with UseDate, UseTime, UseStackTrace = false</param>
        public DebugOutputLogTarget(ILogTextFormatter logTextFormatter = null)
        {
            // When no formatter is given, dates, times and stack traces are left out, since the
            // debug window output is meant for reading during a run.
            if (logTextFormatter == null)
            {
                this.m_LogTextFormatter = new PlainTextLogFormatter()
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
                this.m_LogTextFormatter = logTextFormatter;
            }

            // The lock makes each formatted entry come out as one whole line when several threads
            // log at once.
            m_DebugOutLock = new object();
        }


        /// <summary>
        /// Writes the log entry to the debug window.
        /// </summary>
        /// <param name="logEntry">The log entry to add -- the log entry is not modified.</param>
        public override void AddLogEntry(LogEntry logEntry)
        {
            // Formatting happens outside the lock so only the write itself is serialized.
            string strFormattedLogEntry = m_LogTextFormatter.FormatLogEntry(logEntry);

            lock (m_DebugOutLock) { System.Diagnostics.Debug.WriteLine(strFormattedLogEntry); }
        }


        #region Private/Protected Members
        // Protected Members
        protected readonly ILogTextFormatter m_LogTextFormatter;
        
        // Private Members
        private object m_DebugOutLock;
        #endregion

    }
}
