/*
 * Exception type that carries an optional message and inner exception, forwards both unchanged to
 * the base Exception, adds no state of its own and is marked Serializable.
 */
using System;

namespace CALBETOR.Utilities.IO.Console
{
    [Serializable]
    public class ConsoleCommandException : Exception
    {
        #region Contructors

        public ConsoleCommandException()
        {
        }

        public ConsoleCommandException(string message)
            : base(message)
        {
        }

        public ConsoleCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        #endregion
    }
}
