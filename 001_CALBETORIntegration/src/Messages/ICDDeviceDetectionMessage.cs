/*
 * Reports that a sub-device was detected or removed, with the kind of event in DetectionEvent.
 * Name and type null checks and RootDeviceName come from BaseICDDeviceMessage.
 */
using CALBETOR.ICD;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a subdevice is detected or removed
    /// </summary>
    public class ICDDeviceDetectionMessage : BaseICDDeviceMessage
    {
        #region Constructor
        public ICDDeviceDetectionMessage(string deviceName, string deviceType, DetectionEventType detectionEvent)
            : base(deviceName, deviceType)
        {
            // RootDeviceName splits DeviceName at the first dot, so "Root.Sub" gives "Root".
            DetectionEvent = detectionEvent;
        }
        #endregion // Constructor

        #region Public Properties
        public DetectionEventType DetectionEvent { get; private set; }
        #endregion //Public Properties

        #region Overrides
        public override string ToString()
        {
            // GetType().Name names the concrete message type.
            return string.Format("{0}: {1} (of type {2} event {3}", GetType().Name, DeviceName, DeviceType, DetectionEvent);
        }
        #endregion
    }
}
