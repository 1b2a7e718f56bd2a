/*
 * Section of ApplicationSettings that maps ICD device names to reported names; AppController hands
 * it to the canonical device controller for both writing and applying settings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// Settings representing the dictionary for reported names
    /// </summary>
    [DataContract]
    public class ReportedNameDictionarySettings
    {
        #region Constructor
        public ReportedNameDictionarySettings()
        {
            // Starts empty rather than null, so entries can be added at once.
            ICDToReportedNameMap = new Dictionary<string, string>();
        }
        #endregion //Constructor

        #region Public Properties
        [DataMember]
        public Dictionary<string, string> ICDToReportedNameMap { get; set; }
        #endregion //Public Properties
    }
}
