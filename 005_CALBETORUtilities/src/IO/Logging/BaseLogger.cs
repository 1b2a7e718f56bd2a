/*
 * Logger base that funnels every Trace, Debug, Info, Warning, Error and Fatal overload, and every
 * Log overload, into two abstract hooks, LogText and LogException, which subclasses implement.
 * Calls without a verbosity use DefaultVerbosity, which starts at 20. The two Log overloads that
 * take an explicit verbosity clamp it into 0 to 99 before calling a hook, so an out-of-range
 * verbosity never reaches a subclass through these methods. Group and Module are plain settable
 * properties that subclasses can read when writing entries.
 */
using System;

namespace CALBETOR.Utilities.IO.Logging {
  /// <summary>
  /// Base class for a logger. Loggers are the back end for code that would care to do logging itself.
  /// </summary>
  public abstract class BaseLogger : ILogger {
    /// <summary>
    /// Inclusive bounds used by ClampVerbosity, plus the starting default.
    /// </summary>
    public const int MinVerbosity = 0;
    public const int MaxVerbosity = 99;
    public const int NormalVerbosity = 20;

    /// <summary>
    /// This field is only written through the DefaultVerbosity setter, so it stays within
    /// MinVerbosity to MaxVerbosity.
    /// </summary>
    private int m_DefaultVerbosity;

    public BaseLogger() {
      DefaultVerbosity = NormalVerbosity;
    }

    /// <summary>
    /// If these hooks are called directly, they skip the clamp that the Log overloads apply.
    /// </summary>
    public abstract void LogText(LogCategory category, int verbosity, string format, params object[] args);
    public abstract void LogException(LogCategory category, int verbosity, Exception ex, string message = null);

    /// <summary>
    /// The upper bound is applied first, then the lower: 150 becomes 99, -5 becomes 0 and 42 is
    /// unchanged.
    /// </summary>
    protected int ClampVerbosity(int value) {
      value = System.Math.Min(value, MaxVerbosity);
      value = System.Math.Max(value, MinVerbosity);
      return value;
    }

    /// <summary>
    /// The group that this logger belongs to.
    /// </summary>
    /// <remarks>
    /// Log groups allow the user to filter which logs are displayed at any given time.
    /// </remarks>
    public string Group { get; set; }


    /// <summary>
    /// The module within the application this logger is associated with.
    /// </summary>
    /// <seealso cref="Group"/>
    public string Module { get; set; }

    /// <summary>
    /// Setting 120 stores 99; the constructor sets 20.
    /// </summary>
    public int DefaultVerbosity {
      get { return m_DefaultVerbosity; }
      set { m_DefaultVerbosity = ClampVerbosity(value); }
    }

    #region Implementation methods

    /// <summary>
    /// The two overloads with an explicit verbosity are the only paths to the hooks; every other
    /// overload below ends here.
    /// </summary>
    public void Log(LogCategory category, int verbosity, string format, params object[] args) {
      verbosity = ClampVerbosity(verbosity);
      LogText(category, verbosity, format, args);
    }

    public void Log(LogCategory category, int verbosity, Exception ex, string message = null) {
      verbosity = ClampVerbosity(verbosity);
      LogException(category, verbosity, ex, message);
    }

    /// <summary>
    /// Passing obj as the one argument of "{0}" means braces in its text are not read as format
    /// items, unlike the string-format overloads, where a lone "{x}" makes string.Format throw a
    /// FormatException when the text is formatted.
    /// </summary>
    public void Log(LogCategory category, object obj) {
      Log(category, "{0}", obj);
    }

    public void Log(LogCategory category, int verbosity, object obj) {
      Log(category, verbosity, "{0}", obj);
    }

    /// <summary>
    /// Overloads without a verbosity read DefaultVerbosity at call time, so changing it affects
    /// later calls only.
    /// </summary>
    public void Log(LogCategory category, string format, params object[] args) {
      Log(category, DefaultVerbosity, format, args);
    }

    public void Log(LogCategory category, Exception ex, string message = null) {
      Log(category, DefaultVerbosity, ex, message);
    }

    #endregion //Implementation methods

    #region Convinience methods

    /// <summary>
    /// Each level below has the same six shapes, differing only in the LogCategory passed: object,
    /// verbosity and object, format, verbosity and format, exception, and verbosity and exception.
    /// </summary>
    public void Trace(object obj) {
      Log(LogCategory.Trace, DefaultVerbosity, obj);
    }

    public void Trace(int verbosity, object obj) {
      Log(LogCategory.Trace, verbosity, obj);
    }

    /// <summary>
    /// A plain string argument binds here rather than to the object overload, so text containing
    /// braces should be cast to object first.
    /// </summary>
    public void Trace(string format, params object[] args) {
      Log(LogCategory.Trace, DefaultVerbosity, format, args);
    }

    public void Trace(int verbosity, string format, params object[] args) {
      Log(LogCategory.Trace, verbosity, format, args);
    }

    /// <summary>
    /// The message is optional; how it combines with the exception is left to LogException.
    /// </summary>
    public void Trace(Exception ex, string message = null) {
      Log(LogCategory.Trace, DefaultVerbosity, ex, message);
    }

    public void Trace(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Trace, verbosity, ex, message);
    }





    public void Debug(object obj) {
      Log(LogCategory.Debug, DefaultVerbosity, obj);
    }

    public void Debug(int verbosity, object obj) {
      Log(LogCategory.Debug, verbosity, obj);
    }

    public void Debug(string format, params object[] args) {
      Log(LogCategory.Debug, DefaultVerbosity, format, args);
    }

    public void Debug(int verbosity, string format, params object[] args) {
      Log(LogCategory.Debug, verbosity, format, args);
    }

    public void Debug(Exception ex, string message = null) {
      Log(LogCategory.Debug, DefaultVerbosity, ex, message);
    }

    public void Debug(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Debug, verbosity, ex, message);
    }





    public void Info(object obj) {
      Log(LogCategory.Info, DefaultVerbosity, obj);
    }

    public void Info(int verbosity, object obj) {
      Log(LogCategory.Info, verbosity, obj);
    }

    public void Info(string format, params object[] args) {
      Log(LogCategory.Info, DefaultVerbosity, format, args);
    }

    public void Info(int verbosity, string format, params object[] args) {
      Log(LogCategory.Info, verbosity, format, args);
    }

    public void Info(Exception ex, string message = null) {
      Log(LogCategory.Info, DefaultVerbosity, ex, message);
    }

    public void Info(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Info, verbosity, ex, message);
    }





    public void Warning(object obj) {
      Log(LogCategory.Warning, DefaultVerbosity, obj);
    }

    public void Warning(int verbosity, object obj) {
      Log(LogCategory.Warning, verbosity, obj);
    }

    public void Warning(string format, params object[] args) {
      Log(LogCategory.Warning, DefaultVerbosity, format, args);
    }

    public void Warning(int verbosity, string format, params object[] args) {
      Log(LogCategory.Warning, verbosity, format, args);
    }

    public void Warning(Exception ex, string message = null) {
      Log(LogCategory.Warning, DefaultVerbosity, ex, message);
    }

    public void Warning(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Warning, verbosity, ex, message);
    }





    /// <summary>
    /// The base class does no filtering by category or verbosity; Error and Fatal differ from Trace
    /// only in the category they pass on.
    /// </summary>
    public void Error(object obj) {
      Log(LogCategory.Error, DefaultVerbosity, obj);
    }

    public void Error(int verbosity, object obj) {
      Log(LogCategory.Error, verbosity, obj);
    }

    public void Error(string format, params object[] args) {
      Log(LogCategory.Error, DefaultVerbosity, format, args);
    }

    public void Error(int verbosity, string format, params object[] args) {
      Log(LogCategory.Error, verbosity, format, args);
    }

    public void Error(Exception ex, string message = null) {
      Log(LogCategory.Error, DefaultVerbosity, ex, message);
    }

    public void Error(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Error, verbosity, ex, message);
    }


    public void Fatal(object obj) {
      Log(LogCategory.Fatal, DefaultVerbosity, obj);
    }

    public void Fatal(int verbosity, object obj) {
      Log(LogCategory.Fatal, verbosity, obj);
    }

    public void Fatal(string format, params object[] args) {
      Log(LogCategory.Fatal, DefaultVerbosity, format, args);
    }

    public void Fatal(int verbosity, string format, params object[] args) {
      Log(LogCategory.Fatal, verbosity, format, args);
    }

    public void Fatal(Exception ex, string message = null) {
      Log(LogCategory.Fatal, DefaultVerbosity, ex, message);
    }

    /// <summary>
    /// The verbosity passed here is clamped like any other; Fatal does not raise an exception or
    /// stop anything itself.
    /// </summary>
    public void Fatal(int verbosity, Exception ex, string message = null) {
      Log(LogCategory.Fatal, verbosity, ex, message);
    }
    #endregion //Convinience methods

  }
}
