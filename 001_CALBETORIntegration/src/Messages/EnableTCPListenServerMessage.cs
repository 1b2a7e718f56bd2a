namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to enable a TCP listen server
    /// </summary>
    public class EnableTCPListenServerMessage
    {
        #region Constructor
        /// <summary>
        /// AppController stops and waits for any running listen server before it starts a new one
        /// on this port.
        /// </summary>
        public EnableTCPListenServerMessage(int port)
        {
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        public int Port { get; private set; }
        #endregion //Public Properties
    }
}
