using System.Net.Sockets;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// An error message pertaining to the listening TCP connections
    /// </summary>
    internal class TCPListenServerErrorMessage : BaseErrorMessage
    {
        #region Constructor
        /// <summary>
        /// Only socket failures of the listen task use this type; its other failures are sent as
        /// UnknownErrorMessage.
        /// </summary>
        public TCPListenServerErrorMessage(SocketException socketException, int port) : base(socketException)
        {
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        public int Port { get; private set; }
        #endregion //Public Properties
    }
}
