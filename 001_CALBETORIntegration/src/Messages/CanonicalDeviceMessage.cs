using System.Linq;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Holds the parts of a canonical name separately. Unlike BaseICDDeviceMessage, RootDeviceName
    /// is set directly rather than taken from DeviceName, and nulls are accepted, so the parts need
    /// not agree.
    /// </summary>
    public class CanonicalDeviceMessage
    {
        #region Constructor
        public CanonicalDeviceMessage(string rootDeviceName, string deviceName, string icdDeviceName, string eventName)
        {
            DeviceName = deviceName;
            RootDeviceName = rootDeviceName;
            ICDDeviceName = icdDeviceName;
            EventName = eventName;
        }
        #endregion //Constructor
        #region Public Properties
        /// <summary>
        /// The device name (including full network name) of the device (root or sub-device)
        /// that is the source of this message.
        /// </summary>
        public string DeviceName { get; private set; }
        /// <summary>
        /// The device name of the root device from which this message was sourced.
        /// </summary>
        public string RootDeviceName { get; private set; }
        /// <summary>
        /// The device name w/o network name of the ICD device that is represented by the
        /// canoninical name.
        /// </summary>
        public string ICDDeviceName { get; private set; }
        /// <summary>
        /// The event name of the ICD event that is represented by the canonical name.
        /// </summary>
        public string EventName { get; private set; }
        #endregion //Public Properties
    }
}
