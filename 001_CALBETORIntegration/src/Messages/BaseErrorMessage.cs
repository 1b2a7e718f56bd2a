/*
 * Base for error messages on the bus. Each one carries the exception that caused it, and the
 * constructor rejects null, so SourceException and ToString can always dereference it.
 */
using System;

namespace CALBETOR.Integration.Messages
{
    public abstract class BaseErrorMessage
    {
        #region Constructor
        protected BaseErrorMessage(Exception sourceException)
        {
            //Unless it makes no sense, an Exception should be required
            if (sourceException == null)
                throw new ArgumentNullException();

            SourceException = sourceException;
        }
        #endregion //Constructor

        #region Public Properties
        public Exception SourceException { get; private set; }
        #endregion //Public Properties

        #region Overrides
        public override string ToString()
        {
            // For example, an IOException with message "m" gives "IOException - m".
            return string.Format("{0} - {1}", SourceException.GetType().Name, SourceException.Message);
        }
        #endregion
    }
}
