/*
 * Announces a connected platform. Its name and type come from the platform status report's
 * PlatformIdentification, and it keeps both the report and the ICDDeviceController passed in. A
 * null report or identification throws before the base constructor's null check runs.
 */
using CALBETOR.ICD;
using CALBETOR.Integration.Controllers;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a platform is connected
    /// </summary>
    public class ICDPlatformConnectedMessage : BaseICDDeviceMessage
    {
        #region Constructor
        public ICDPlatformConnectedMessage(PlatformStatusReport psr, ICDDeviceController deviceController)
            : base(psr.PlatformIdentification.DeviceName, psr.PlatformIdentification.DeviceType)
        {
            PlatformStatusReport = psr;
            DeviceController = deviceController;
        }
        #endregion //Constructor

        #region Public Properties
        public PlatformStatusReport PlatformStatusReport { get; private set; }
        /// <summary>
        /// Not null-checked, so receivers should not assume a controller is present.
        /// </summary>
        public ICDDeviceController DeviceController { get; private set; }
        #endregion //Public Properties

        #region Overrides
        public override string ToString()
        {
            // For example, platform "P1" of type "T" gives "ICDPlatformConnectedMessage: P1 (of
            // type T) platform connected".
            return string.Format("{0}: {1} (of type {2}) platform connected", GetType().Name, DeviceName, DeviceType);
        }
        #endregion
    }
}
