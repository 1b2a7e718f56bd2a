namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Base class for log text formatters.
    /// </summary>
    public abstract class BaseLogTextFormatter : ILogTextFormatter
    {
        public abstract string FormatLogEntry(LogEntry logEntry);
    }
}
