namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when the TCPListenServer has been stopped
    /// </summary>
    public class TCPListenServerStoppedMessage
    {
        #region Constructor
        /// <summary>
        /// Sent every time the listen task ends, whether it was stopped or failed.
        /// </summary>
        public TCPListenServerStoppedMessage()
        {
        }
        #endregion //Constructor
    }
}
