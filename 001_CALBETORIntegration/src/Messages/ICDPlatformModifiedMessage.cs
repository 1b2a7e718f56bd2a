/*
 * Announces that a platform changed. It has the same shape as ICDPlatformConnectedMessage: name
 * and type from PlatformIdentification, plus the report and controller. With no ToString override,
 * it prints as the type's full name.
 */
using CALBETOR.ICD;
using CALBETOR.Integration.Controllers;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a platform is modified
    /// </summary>
    public class ICDPlatformModifiedMessage : BaseICDDeviceMessage
    {
        #region Constructor
        public ICDPlatformModifiedMessage(PlatformStatusReport psr, ICDDeviceController deviceController)
            : base(psr.PlatformIdentification.DeviceName, psr.PlatformIdentification.DeviceType)
        {
            PlatformStatusReport = psr;
            DeviceController = deviceController;
        }
        #endregion //Constructor

        #region Public Properties
        public PlatformStatusReport PlatformStatusReport { get; private set; }
        public ICDDeviceController DeviceController { get; private set; }
        #endregion //Public Properties
    }
}
