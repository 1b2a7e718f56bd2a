namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Decides whether a log entry should be logged.
    /// </summary>
    public interface ILogFilter
    {
        bool ShouldLogEntry(LogEntry logEntry);
    }
}
