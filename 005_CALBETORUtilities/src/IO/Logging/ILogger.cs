/*
 * Declares the logging calls: Log takes the category as an argument, while Trace, Debug, Info,
 * Warning, Error and Fatal fix it to the matching LogCategory member. Each comes in forms for an
 * object, a format string with arguments, or an exception with an optional message, each with or
 * without an explicit verbosity; Group and Module are properties that the caller sets.
 */
using System;

namespace CALBETOR.Utilities.IO.Logging {
  /// <summary>
  /// The logging surface that code writes to; BaseLogger implements it.
  /// </summary>
  public interface ILogger {
    string Group { get; set; }
    string Module { get; set; }
    int DefaultVerbosity { get; set; }

    void Log(LogCategory category, int verbosity, string format, params object[] args);
    void Log(LogCategory category, int verbosity, Exception ex, string message = null);
    void Log(LogCategory category, object obj);
    void Log(LogCategory category, int verbosity, object obj);
    /// <summary>
    /// A call with just a string, such as Log(category, "text"), binds to this format overload
    /// rather than the object one, since string converts better to string than to object.
    /// </summary>
    void Log(LogCategory category, string format, params object[] args);
    void Log(LogCategory category, Exception ex, string message = null);

    void Trace(object obj);
    void Trace(int verbosity, object obj);
    void Trace(string format, params object[] args);
    void Trace(int verbosity, string format, params object[] args);
    /// <summary>
    /// A lone exception, as in Trace(ex), binds to this overload rather than Trace(object), because
    /// Exception converts better to Exception than to object.
    /// </summary>
    void Trace(Exception ex, string message = null);
    void Trace(int verbosity, Exception ex, string message = null);
    void Debug(object obj);
    void Debug(int verbosity, object obj);
    void Debug(string format, params object[] args);
    void Debug(int verbosity, string format, params object[] args);
    void Debug(Exception ex, string message = null);
    void Debug(int verbosity, Exception ex, string message = null);
    void Info(object obj);
    void Info(int verbosity, object obj);
    void Info(string format, params object[] args);
    void Info(int verbosity, string format, params object[] args);
    void Info(Exception ex, string message = null);
    void Info(int verbosity, Exception ex, string message = null);
    void Warning(object obj);
    void Warning(int verbosity, object obj);
    void Warning(string format, params object[] args);
    void Warning(int verbosity, string format, params object[] args);
    void Warning(Exception ex, string message = null);
    void Warning(int verbosity, Exception ex, string message = null);
    void Error(object obj);
    void Error(int verbosity, object obj);
    void Error(string format, params object[] args);
    void Error(int verbosity, string format, params object[] args);
    void Error(Exception ex, string message = null);
    void Error(int verbosity, Exception ex, string message = null);
    void Fatal(object obj);
    void Fatal(int verbosity, object obj);
    void Fatal(string format, params object[] args);
    void Fatal(int verbosity, string format, params object[] args);
    void Fatal(Exception ex, string message = null);
    void Fatal(int verbosity, Exception ex, string message = null);
  }
}
