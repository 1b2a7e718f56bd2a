namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// Base class for all log targets.
    /// Provides a minimal implementation for any classes that inherit from it.
    /// </summary>
    public abstract class BaseLogTarget : ILogTarget
    {
        /// <summary>
        /// Constructor for base class.
        /// Sets ILogTarget.Enabled to True for all classes that inherit from it.
        /// </summary>
        public BaseLogTarget()
        {
            // New targets accept entries as soon as they are built, so a subclass must set Enabled
            // to false itself to start disabled.
            this.Enabled = true;
        }


        /// <summary>
        /// Adds a log entry to the log target.
        /// </summary>
        /// <param name="logEntry">The log entry to add -- the log entry is not modified.</param>
        public abstract void AddLogEntry(LogEntry logEntry);


        /// <summary>
        /// Gets or sets a value that indicates whether log entries can be added.
        /// Default is true.
        /// </summary>
        public bool Enabled { get; set; }


        /// <summary>
        /// Gets or sets the LogFilter for this Log Target.
        /// Assign null to disable filtering.
        /// </summary>
        public ILogFilter LogFilter { get; set; }
    }

}
