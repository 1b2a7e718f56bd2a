/*
 * Root of the settings graph that AppController.WriteApplicationSettings fills and
 * SetCurrentApplicationSettings applies: listen server, direct connections and reported names. The
 * constructor creates all three sections, so a fresh instance can be filled in without null
 * checks.
 */
using System.Runtime.Serialization;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// Top-level settings for the application.
    /// </summary>
    [DataContract]
    public class ApplicationSettings
    {
        #region Constructor
        public ApplicationSettings()
        {
            TCPListenServer = new TCPListenServerSettings();
            DirectConnect = new DirectConnectSettings();
            ReportedNameDictionary = new ReportedNameDictionarySettings();
        }
        #endregion //Constructor

        #region Public Properties
        [DataMember]
        public TCPListenServerSettings TCPListenServer { get; set; }
        [DataMember]
        public DirectConnectSettings DirectConnect { get; set; }
        [DataMember]
        public ReportedNameDictionarySettings ReportedNameDictionary { get; set; }
        #endregion //Public Properties
    }
}
