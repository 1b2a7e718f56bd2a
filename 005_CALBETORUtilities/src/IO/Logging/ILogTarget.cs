namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// A destination for log entries.
    /// </summary>
    public interface ILogTarget
    {
        void AddLogEntry(LogEntry logEntry);
        bool Enabled { get; set; }
        ILogFilter LogFilter { get; set; }
    }
}
