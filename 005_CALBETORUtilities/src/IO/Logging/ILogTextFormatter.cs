namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Converts a log entry into the text that a log target writes.
    /// </summary>
    public interface ILogTextFormatter
    {
        string FormatLogEntry(LogEntry logEntry);
    }
}
