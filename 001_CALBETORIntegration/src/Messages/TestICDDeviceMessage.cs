using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to request a device that is not currently activley connected to be tested
    /// </summary>
    public class TestICDDeviceMessage : BaseICDDeviceMessage
    {
        #region Constructor
        /// <summary>
        /// The failure action has no default here. A null action is still accepted and stored
        /// unchanged.
        /// </summary>
        public TestICDDeviceMessage(string deviceName, string deviceType, Action<string> testFailureAction) :
            base(deviceName, deviceType)
        {
            TestFailureAction = testFailureAction;
        }
        #endregion //Constructor

        #region Public Properties
        public Action<string> TestFailureAction { get; private set; }
        #endregion //Public Properties
    }
}
