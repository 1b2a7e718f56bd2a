namespace CALBETOR.Utilities.IO.Console
{
	/// <summary>
	/// A command that a console can run.
	/// </summary>
	public interface IConsoleCommand
	{
	}
}
