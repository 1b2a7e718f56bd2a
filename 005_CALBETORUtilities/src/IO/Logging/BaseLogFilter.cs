namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Base class for log-filters, which decide whether a log-entry should be logged.
    /// </summary>
    public abstract class BaseLogFilter : ILogFilter
    {
        /// <summary>
        /// Returns true if the entry should be logged, false if it is blocked.
        /// </summary>
        public abstract bool ShouldLogEntry(LogEntry logEntry);
    }
}
