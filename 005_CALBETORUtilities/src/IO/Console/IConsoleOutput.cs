using System;

namespace CALBETOR.Utilities.IO.Console
{
	/// <summary>
	/// A console-like output: the system console, or anything that stands in for one.
	/// </summary>
	public interface IConsoleOutput
	{
		ConsoleColor BackgroundColor { get; set; }
		ConsoleColor ForegroundColor { get; set; }
		string Title { get; set; }

		void Beep();
		void Clear();
		void ResetColor();

		void Write(object value);
		void Write(string format, params object[] args);
		void Write(string value);
		void WriteLine(object value);
		void WriteLine(string format, params object[] args);
		void WriteLine();
		void WriteLine(string value);
	}
}
