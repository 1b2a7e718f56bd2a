using System;

namespace CALBETOR.Utilities.IO.Logging {
  /// <summary>
  /// Wraps each log call in a LogEntry, stamped with this logger's Group and Module, and passes it
  /// to the daemon.
  /// </summary>
  public class GenericLogger : BaseLogger {
    private readonly ILogDaemon m_LogDaemon;

    public GenericLogger(ILogDaemon logDaemon) {
      if (logDaemon == null) {
        throw new ArgumentNullException("logDaemon");
      }

      m_LogDaemon = logDaemon;
    }

    public override void LogText(LogCategory category, int verbosity, string format, params object[] args) {
      LogEntry entry = new LogEntry(format, category, Group, Module, verbosity, null, args);

      m_LogDaemon.Log(entry);
    }

    public override void LogException(LogCategory category, int verbosity, Exception ex, string message = null) {
      // An empty argument array is used because the exception text is logged as the format string.
      string text;
      object[] args = new object[0];

      if (message == null) {
        text = ex.Message;
      } else {
        // The message is joined straight to the exception message, with no separator added.
        text = message + ex.Message;
      }

      // The exception text becomes the format string, so braces in it will make Text throw when it
      // is formatted later.
      LogEntry entry = new LogEntry(text, category, Group, Module, verbosity, ex.ToString(), args);

      m_LogDaemon.Log(entry);
    }
  }
}
