namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message:  To communicate the current status of the connection to the server application
    /// </summary>
    public class ServerConnectionStatusMessage
    {
        #region Constructor
        public ServerConnectionStatusMessage(ServerConnectionStatus status)
        {
            Status = status;
        }
        #endregion //Constructor
        #region Public Properties

        //the status of the provider connection
        public ServerConnectionStatus Status { get; private set; }
        #endregion //Public Properties
    }
}
