using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// Settings for direct connections
    /// </summary>
    [DataContract]
    public class DirectConnectSettings
    {
        #region Constructor
        /// <summary>
        /// Starts empty. WriteApplicationSettings appends to this list, so it needs a fresh object
        /// to avoid duplicate entries.
        /// </summary>
        public DirectConnectSettings()
        {
            Devices = new List<ConnectedDeviceInfo>();
        }
        #endregion //Constructor

        #region Public Properties
        /// <summary>
        /// List of devices to direct connect to
        /// </summary>
        [DataMember]
        public List<ConnectedDeviceInfo> Devices { get; set; }
        #endregion //Public Properties
    }
}
