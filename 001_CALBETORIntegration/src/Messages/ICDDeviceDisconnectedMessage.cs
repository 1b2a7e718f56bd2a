namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a device is disconnected
    /// </summary>
    public class ICDDeviceDisconnectedMessage : BaseICDDeviceMessage
    {
        #region Constructor
        /// <summary>
        /// Carries only a name and a type, and both must be non-null.
        /// </summary>
        public ICDDeviceDisconnectedMessage(string deviceName, string deviceType)
            : base(deviceName, deviceType)
        {
        }
        #endregion //Constructor
    }
}
