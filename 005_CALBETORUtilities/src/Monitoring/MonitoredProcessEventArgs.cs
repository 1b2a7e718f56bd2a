using System;
using CALBETOR.Utilities.Events;
using System.Diagnostics;

namespace CALBETOR.Utilities.Monitoring {
  /// <summary>
  /// Contains additional information for events that involve a monitored process.
  /// Extends <see cref="MonitorEventArgs"/>
  /// </summary>
  public class MonitoredProcessEventArgs : MonitorEventArgs {
    /// <summary>
    /// This is the process the event concerns.
    /// </summary>
    public Process Process { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MonitoredProcessEventArgs"/> class.
    /// </summary>
    /// <param name="process">The monitored process associated with the event.</param>
    public MonitoredProcessEventArgs(Process process) {
      Process = process;
    }
  }

  /// <summary>
  /// Contains additional information for when a process exited event is raised by an instance of ProcessMonitor.
  /// Extends <see cref="MonitoredProcessEventArgs"/>
  /// </summary>
  public class ProcessExitedEventArgs : MonitoredProcessEventArgs {
    /// <summary>
    /// The exit time and exit code are captured by whoever raises the event, so they are available
    /// without querying the Process object again.
    /// </summary>
    public DateTime ExitTime { get; set; }
    public int ExitCode { get; set; }

    public ProcessExitedEventArgs(Process process, DateTime exitTime, int exitCode) : base(process) {
      ExitTime = exitTime;
      ExitCode = exitCode;
    }
  }
}
