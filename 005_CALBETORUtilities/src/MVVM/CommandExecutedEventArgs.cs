using System;

namespace CALBETOR.Utilities.MVVM {
  /// <summary>
  /// A simple event arguments class to hold information about an event that has occured,
  /// usually called by a DelegateCommand when it has finished executing
  /// </summary>
  public class CommandExecutedEventArgs : EventArgs {
    /// <summary>
    /// The parameter associated with the command that raised this event args.
    /// </summary>
    public object Parameter { get; private set; }

    /// <summary>
    /// The parameter is stored exactly as it was given and may be null.
    /// </summary>
    public CommandExecutedEventArgs(object parameter) {
      Parameter = parameter;
    }
  }
}
