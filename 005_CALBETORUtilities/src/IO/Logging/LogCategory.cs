namespace CALBETOR.Utilities.IO.Logging
{
    /// <summary>
    /// The category of a log entry, from the most detailed to the most severe.
    /// </summary>
    public enum LogCategory
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
