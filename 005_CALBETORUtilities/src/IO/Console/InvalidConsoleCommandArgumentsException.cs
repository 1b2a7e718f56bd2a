/*
 * Console command exception carrying the command whose arguments were rejected and the command
 * line that held them; the parameterless form leaves Command null and sets CommandLine to an empty
 * string, while the other forms pass the message and inner exception to the base class.
 */
using System;

namespace CALBETOR.Utilities.IO.Console
{
	[Serializable]
	public class InvalidConsoleCommandArgumentsException:ConsoleCommandException
	{
		public IConsoleCommand Command { get; private set; }
		public string CommandLine { get; private set; }

		public InvalidConsoleCommandArgumentsException()
		{
			CommandLine = string.Empty;
		}

		public InvalidConsoleCommandArgumentsException(IConsoleCommand command, string commandLine)
		{
			Command = command;
			CommandLine = commandLine;
		}

		public InvalidConsoleCommandArgumentsException(IConsoleCommand command, string commandLine, string message)
			: base(message)
		{
			Command = command;
			CommandLine = commandLine;
		}

		public InvalidConsoleCommandArgumentsException(IConsoleCommand command, string commandLine, string message, Exception innerException)
			: base(message, innerException)
		{
			Command = command;
			CommandLine = commandLine;
		}
	}
}
