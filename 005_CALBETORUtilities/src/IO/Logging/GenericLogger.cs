/*
 * Turns BaseLogger's two hooks into LogEntry objects carrying this logger's Group and Module, and
 * passes each one to the ILogDaemon given at construction, which must not be null.
 */
using System;

namespace CALBETOR.Utilities.IO.Logging {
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
      // The exception text is the one argument of a plain "{0}" format, so braces in it are kept.
      string text;

      if (message == null) {
        text = ex.Message;
      } else {
        // No separator is added, so "Read failed: " and "Timeout" give "Read failed: Timeout";
        // ex.ToString() fills the stack-trace slot.
        text = message + ex.Message;
      }

      LogEntry entry = new LogEntry("{0}", category, Group, Module, verbosity, ex.ToString(), new object[] { text });

      m_LogDaemon.Log(entry);
    }
  }
}
