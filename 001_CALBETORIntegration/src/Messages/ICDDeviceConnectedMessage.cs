/*
 * Announces a connected device, taking its name and type from the status report's
 * DeviceIdentification and keeping the whole report. A null report or identification fails while
 * the base arguments are evaluated, before the base null check runs.
 */
using CALBETOR.ICD;
using CALBETOR.Integration.Controllers;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when a device is connected
    /// </summary>
    public class ICDDeviceConnectedMessage : BaseICDDeviceMessage
    {
        #region Constructor
        public ICDDeviceConnectedMessage(DeviceStatusReport dsr)
            : base(dsr.DeviceIdentification.DeviceName, dsr.DeviceIdentification.DeviceType)
        {
            DeviceStatusReport = dsr;
        }
        #endregion //Constructor

        #region Public Properties
        public DeviceStatusReport DeviceStatusReport { get; private set; }
        #endregion //Public Properties
    }
}
