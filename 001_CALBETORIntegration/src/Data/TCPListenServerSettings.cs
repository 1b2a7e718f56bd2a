/*
 * Listen server section of the settings: AppController starts a listener on Port when IsEnabled is
 * true and stops any running one when it is false.
 */
using System.Runtime.Serialization;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// Settings for the TCPListen Server
    /// </summary>
    [DataContract]
    public class TCPListenServerSettings
    {
        #region Constructor
        public TCPListenServerSettings()
        {
            IsEnabled = false;
            // Stays in effect until a loaded configuration or WriteApplicationSettings replaces
            // it.
            Port = 10000;
        }
        #endregion //Constructor

        #region Public Properties
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public int Port { get; set; }
        #endregion //Public Properties
    }
}
