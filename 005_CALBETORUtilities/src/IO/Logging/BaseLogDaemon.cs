namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// The log-daemon receives and distributes log entries to the attached log targets.
    /// 
    /// Custom logfilters are created by creating a logfilter class from the BaseLogFilter and overriding
    /// its ShouldLogEntry()-function and returning either true or false, dependant on the log-entry.
    /// </summary>
    public abstract class BaseLogDaemon : ILogDaemon
    {
        /// <summary>
        /// Filter that the concrete daemon may apply to every entry before it reaches a target.
        /// </summary>
        public ILogFilter GlobalLogFilter { get; set; }


        public abstract void Log(LogEntry logEntry);
        public abstract void AddLogTarget(ILogTarget logTarget);
        public abstract void RemoveLogTarget(ILogTarget logTarget);
    }
}
