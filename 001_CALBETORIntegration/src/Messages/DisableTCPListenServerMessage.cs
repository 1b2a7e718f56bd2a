namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// A message to disable the TCP listen server
    /// </summary>
    public class DisableTCPListenServerMessage
    {
        #region Constructor
        /// <summary>
        /// Carries no data; when nothing is listening, handling it does nothing.
        /// </summary>
        public DisableTCPListenServerMessage()
        {
        }
        #endregion //Constructor
    }
}
