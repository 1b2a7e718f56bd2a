using System;
using CALBETOR.Utilities.Events;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Utilities.IO.Logging {
  /// <summary>
  /// A log target that hands each entry to subscribers of LogEntryAddedEvent. The formatted text is
  /// null when no formatter was supplied.
  /// </summary>
  public class GenericLogTarget : BaseLogTarget {
    public event EventHandler<LogEntryAddedEventArgs> LogEntryAddedEvent;

    protected readonly ILogTextFormatter m_LogTextFormatter;

    public GenericLogTarget(ILogTextFormatter logTextFormatter = null) {
      m_LogTextFormatter = logTextFormatter;
    }

    public override void AddLogEntry(LogEntry logEntry) {
      string formattedText = null;
      if (m_LogTextFormatter != null) {
        formattedText = m_LogTextFormatter.FormatLogEntry(logEntry);
      }

      // The event is raised even when no formatter was supplied, so handlers must allow
      // FormattedText to be null.
      LogEntryAddedEvent.SafeInvoke(this, new LogEntryAddedEventArgs(formattedText, logEntry));
    }
  }

  /// <summary>
  /// Contains additional information for the <see cref="GenericLogTarget.LogEntryAddedEvent"/> event.
  /// </summary>
  public class LogEntryAddedEventArgs : EventArgs {
    /// <summary>
    /// The string representation of the provided <see cref="LogEntry"/> as formatted by <see cref="GenericLogTarget.m_LogTextFormatter"/>
    /// </summary>
    public string FormattedText { get; private set; }

    /// <summary>
    /// The <see cref="LogEntry"/> object that this event was called for.
    /// </summary>
    public LogEntry LogEntry { get; private set; }

    public LogEntryAddedEventArgs(string formattedText, LogEntry entry) {
      FormattedText = formattedText;
      LogEntry = entry;
    }
  }
}
