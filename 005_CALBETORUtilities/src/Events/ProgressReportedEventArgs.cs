using System;
using System.Linq;

namespace CALBETOR.Utilities.Events {
  /// <summary>
  /// Event args that are used to report the progress of a long running task.
  /// </summary>
  public class ProgressReportedEventArgs : EventArgs {
    private readonly double m_TotalProgress;
    private readonly bool m_IsComplete;

    /// <summary>
    /// A value from 0 - 1 indicating progress complete on a task.
    /// </summary>
    public virtual double TotalProgress { get { return m_TotalProgress; } }
    
    /// <summary>
    /// Indicates that the process causing these events is complete.
    /// </summary>
    public virtual bool IsComplete { get { return m_IsComplete; } }

    /// <summary>
    /// Any value of 1 or more counts as complete. Values are stored as given, without being clamped
    /// to the 0 to 1 range.
    /// </summary>
    public ProgressReportedEventArgs(double totalProgress) {
      m_TotalProgress = totalProgress;
      m_IsComplete = totalProgress >= 1;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="ProgressReportedEventArgs"/> class using the specified completion status.
    /// </summary>
    /// <param name="totalProgress">
    /// A value from 0-1 indicating the progress that has been completed in terms of a task.
    /// </param>
    public ProgressReportedEventArgs(double totalProgress, bool isComplete) {
      m_TotalProgress = totalProgress;
      m_IsComplete = isComplete;
    }

    /// <summary>
    /// Lets subclasses that override both properties skip the stored fields.
    /// </summary>
    protected ProgressReportedEventArgs() { }
  }
}
