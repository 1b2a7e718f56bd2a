/*
 * Console command exception recording the name of a command that was not recognized; the
 * parameterless form sets CommandName to an empty string, and the other forms pass the message and
 * inner exception to the base class.
 */
using System;
using System.Security.Permissions;

namespace CALBETOR.Utilities.IO.Console
{
	[Serializable]
	public class UnrecognizedConsoleCommandException: ConsoleCommandException
	{
		public string CommandName { get; private set; }


		public UnrecognizedConsoleCommandException()
		{
			CommandName = string.Empty;
		}

		public UnrecognizedConsoleCommandException(string commandName)
		{
			CommandName = commandName;
		}

		public UnrecognizedConsoleCommandException(string commandName, string message)
			: base(message)
		{
			CommandName = commandName;
		}

		public UnrecognizedConsoleCommandException(string commandName, string message, Exception innerException)
			: base(message, innerException)
		{
			CommandName = commandName;
		}
	}
}
