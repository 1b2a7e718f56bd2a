namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when the TCPListenServer is successfully up and listening
    /// </summary>
    public class TCPListenServerStartedMessage
    {
        #region Constructor
        /// <summary>
        /// Sent from the listen task only after Start succeeds, before any device has been
        /// accepted.
        /// </summary>
        public TCPListenServerStartedMessage(int port)
        {
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        public int Port { get; private set; }
        #endregion //Public Properties
    }
}
