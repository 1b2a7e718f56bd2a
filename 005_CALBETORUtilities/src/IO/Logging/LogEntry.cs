using System;

namespace CALBETOR.Utilities.IO.Logging {
  /// <summary>
  /// Light weight class that doesn't actually format the text until required.
  /// This is needed since often text output is redirected and handled differently.
  /// </summary>
  public class LogEntry {
    /// <summary>
    /// The cached text that this log entry represents.
    /// </summary>
    private string m_Text;

    /// <summary>
    /// The time when this log entry was created.
    /// </summary>
    public DateTime Time { get; private set; }

    /// <summary>
    /// The formatted text that this log entry represents. This will be built from the raw format string
    /// and the arguments when this property is first accessed.
    /// </summary>
    public string Text {
      get {
        if (m_Text == null) {
          // The text is formatted once, on first access, and cached. A format string with
          // placeholders that do not match the arguments throws here, not when the entry is
          // created.
          m_Text = string.Format(RawFormatText, FormatTextArgs);
        }

        return m_Text;
      }
    }


    public LogCategory Category { get; private set; }
    public string Group { get; private set; }
    public string Module { get; private set; }
    public int Verbosity { get; private set; }
    public string StackTrace { get; private set; }

    protected string RawFormatText { get; private set; }
    protected object[] FormatTextArgs { get; private set; }

    public LogEntry(string rawFormatText, LogCategory category, string group,
                    string module, int verbosity, string stackTrace,
                    object[] formatTextArgs) {
      // The time is the local clock at creation, not when the entry is formatted or written.
      Time = DateTime.Now;
      Category = category;
      Group = group;
      Module = module;
      Verbosity = verbosity;
      StackTrace = stackTrace;

      RawFormatText = rawFormatText;
      FormatTextArgs = formatTextArgs;
    }
  }
}
