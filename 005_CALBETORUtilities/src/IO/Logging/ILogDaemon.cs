namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Receives log entries and distributes them to the attached log targets.
    /// </summary>
    public interface ILogDaemon
    {
        void Log(LogEntry logEntry);
        void AddLogTarget(ILogTarget logTarget);
        void RemoveLogTarget(ILogTarget logTarget);
    }
}
