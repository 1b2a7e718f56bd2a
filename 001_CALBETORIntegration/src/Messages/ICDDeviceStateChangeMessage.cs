/*
 * Reports a sub-device's new state in DeviceState. BaseICDDeviceMessage rejects a null name or
 * type and derives the root name from the text before the first dot.
 */
using CALBETOR.ICD;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a subdevices state has changed
    /// </summary>
    public class ICDDeviceStateChangeMessage : BaseICDDeviceMessage
    {
        #region Constructor
        public ICDDeviceStateChangeMessage(string deviceName, string deviceType, StateType deviceState)
            : base(deviceName, deviceType)
        {
            DeviceState  = deviceState;
        }
        #endregion // Constructor

        #region Public Properties
        public StateType DeviceState { get; private set; }
        #endregion //Public Properties

        #region Overrides
        public override string ToString()
        {
            // For example, name "Root.Sub", type "T" and state S give
            // "ICDDeviceStateChangeMessage: Root.Sub (of type T) state S".
            return string.Format("{0}: {1} (of type {2}) state {3}", GetType().Name, DeviceName, DeviceType, DeviceState);
        }
        #endregion
    }
}
