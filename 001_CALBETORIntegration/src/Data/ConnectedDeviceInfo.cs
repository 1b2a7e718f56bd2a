using System.Runtime.Serialization;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// Information about a device to which the application can directly connect
    /// </summary>
    [DataContract]
    public class ConnectedDeviceInfo
    {
        #region Constructor
        /// <summary>
        /// There is no parameterless constructor. AppController matches these entries to
        /// controllers by the exact Host string and Port.
        /// </summary>
        public ConnectedDeviceInfo(string host, int port)
        {
            Host = host;
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        [DataMember]
        public string Host { get; set; }
        [DataMember]
        public int Port { get; set; }
        #endregion //Public Properties
    }
}
