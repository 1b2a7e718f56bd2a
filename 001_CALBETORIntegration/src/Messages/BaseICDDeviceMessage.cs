using System;
using System.Linq;

namespace CALBETOR.Integration.Messages
{
    public abstract class BaseICDDeviceMessage
    {
        #region Constructor
        protected BaseICDDeviceMessage(string deviceName, string deviceType)
        {
            // Both values are required, because RootDeviceName splits DeviceName and would fail on
            // null.
            if (deviceName == null || deviceType == null)
                throw new ArgumentNullException();

            DeviceName = deviceName;
            DeviceType = deviceType;
        }
        #endregion // Constructor

        #region Public Properties
        public string DeviceType { get; private set; }

        /// <summary>
        /// The device name (including full network name) of the device (root or sub-device)
        /// that is the source of this message.
        /// </summary>
        public string DeviceName { get; private set; }

        /// <summary>
        /// The device name of the root device from which this message was sourced.
        /// </summary>
        public string RootDeviceName
        {
            get
            {
                // Returns the text before the first dot. For example, "Pump1.Valve2" gives
                // "Pump1", and a name with no dot is returned unchanged.
                return DeviceName.Split('.').First();
            }
        }

        #endregion //Public Properties
    }
}
