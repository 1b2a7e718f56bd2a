using System;

namespace CALBETOR.Utilities.Monitoring {
  /// <summary>
  /// Base class for the event data that monitors raise.
  /// </summary>
  public class MonitorEventArgs : EventArgs {
  }
}
