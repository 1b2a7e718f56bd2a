namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to request the Device Name Tree.
    /// </summary>
    public class RequestDeviceNameTreeMessage
    {
        #region Constructor
        /// <summary>
        /// Carries no data; the message type alone is the request.
        /// </summary>
        public RequestDeviceNameTreeMessage()
        {
        }
        #endregion //Constructor
    }
}
