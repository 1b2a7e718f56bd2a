namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message:  To communicate the current status of the connection to the server application
    /// </summary>
    public class ServerConnectionStatusMessage
    {
        #region Constructor
        /// <summary>
        /// The property is named status, the same as the parameter, so the assignment needs this to
        /// reach the property.
        /// </summary>
        public ServerConnectionStatusMessage(ServerConnectionStatus status)
        {
            this.status = status;
        }
        #endregion //Constructor
        #region Public Properties

        //the status of the provider connection
        public ServerConnectionStatus status { get; private set; }
        #endregion //Public Properties
    }
}
