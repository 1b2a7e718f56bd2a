namespace CALBETOR.Utilities.IO.Console {
  /// <summary>
  /// Represents some kind of output. The Standard output that we all know and love, but also text boxes,
  /// and debugger output.
  /// </summary>
  public class SystemConsoleOutput : BaseConsoleOutput {
    /// <summary>
    /// Each member forwards directly to System.Console, so it affects the whole process's console.
    /// </summary>
    public override void Beep() {
      System.Console.Beep();
    }

    public override void Clear() {
      System.Console.Clear();
    }

    public override void ResetColor() {
      System.Console.ResetColor();
    }

    public override void Write(string value) {
      System.Console.Write(value);
    }

    public override void WriteLine() {
      System.Console.WriteLine();
    }

    public override void WriteLine(string value) {
      System.Console.WriteLine(value);
    }

    public override System.ConsoleColor BackgroundColor {
      get { return System.Console.BackgroundColor; }
      set { System.Console.BackgroundColor = value; }
    }

    public override System.ConsoleColor ForegroundColor {
      get { return System.Console.ForegroundColor; }
      set { System.Console.ForegroundColor = value; }
    }

    public override string Title {
      get { return System.Console.Title; }
      set { System.Console.Title = value; }
    }
  }
}
