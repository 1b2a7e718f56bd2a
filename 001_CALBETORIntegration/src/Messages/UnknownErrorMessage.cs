using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// An 'unknown' type of error message to handle types without a specific error message
    /// </summary>
    public class UnknownErrorMessage : BaseErrorMessage
    {
        #region Constructor
        /// <summary>
        /// Used for exceptions that have no specific error message type. A null exception throws.
        /// </summary>
        public UnknownErrorMessage(Exception unexpectedException)
            : base(unexpectedException)
        {
        }
        #endregion //Constructor
    }
}
