namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to send in the event the reported name changes for a given ICD Device.
    /// </summary>
    public class ReportedNameChangedMessage
    {
        #region Public Properties
        public string ICDDeviceName { get; private set; }
        public string ReportedName { get; private set; }
        public string PreviousReportedName { get; private set; }
        public bool IsAPU;
        #endregion //Public Properties

        #region Constructor
        /// <summary>
        /// Holds the new and the previous reported name for one ICD device. IsAPU is a plain public
        /// field, so it can still change after construction.
        /// </summary>
        public ReportedNameChangedMessage(bool isAPU, string  icdDeviceName, string reportedName, string previousReportedName)
        {
            IsAPU = isAPU;
            ICDDeviceName = icdDeviceName;
            ReportedName = reportedName;
            PreviousReportedName = previousReportedName;
        }


        #endregion //Constructor
    }
}
