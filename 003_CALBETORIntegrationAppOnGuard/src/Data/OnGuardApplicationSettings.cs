/*
 * Extends the common application settings with one DataConduIT server block, created in the
 * constructor so a new instance starts with it set.
 */
using System.Runtime.Serialization;
using CALBETOR.Integration.Data;

namespace CALBETOR.Integration.App.OnGuard.Data
{
    #region public class OnGuardApplicationSettings : ApplicationSettings

    [DataContract]
    public class OnGuardApplicationSettings : ApplicationSettings
    {
        [DataMember]
        public DataConduITServerSettings DataConduITServer { get; set; }

        public OnGuardApplicationSettings()
        {
            DataConduITServer = new DataConduITServerSettings();
        }
    }
    #endregion
}
