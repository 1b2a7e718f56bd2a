/*
 * Abstract console-output base that leaves colors, title, beep, clear and the plain string writes
 * to subclasses, and routes the object and format overloads of Write and WriteLine through the
 * string overloads, so a subclass only has to handle final text.
 */
using System;

namespace CALBETOR.Utilities.IO.Console
{
	public abstract class BaseConsoleOutput : IConsoleOutput
	{
		public abstract ConsoleColor BackgroundColor { get; set; }

		public abstract ConsoleColor ForegroundColor { get; set; }

		public abstract string Title { get; set; }

		public abstract void Beep();

		public abstract void Clear();

		public abstract void ResetColor();

		/// <summary>
		/// value must be non-null, since ToString is called on it.
		/// </summary>
		public virtual void Write(object value)
		{
			Write(value.ToString());
		}

		public virtual void Write(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}

		public abstract void Write(string value);

		public virtual void WriteLine(object value)
		{
			WriteLine(value.ToString());
		}

		public virtual void WriteLine(string format, params object[] args)
		{
			WriteLine(string.Format(format, args));
		}

		public abstract void WriteLine();

		public abstract void WriteLine(string value);

		protected BaseConsoleOutput()
		{

		}
	}
}
