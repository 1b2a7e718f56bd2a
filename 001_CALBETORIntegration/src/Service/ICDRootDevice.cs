/*
 * Data contract for a root device. It adds identification, network address and connection-state
 * text to ICDDevice's name, type and sub-device fields.
 */
using System.Runtime.Serialization;
using CALBETOR.ICD;

namespace CALBETOR.Integration.Service
{
    //A class representing an ICD Root Device. This class is used to return an observable
    //collection of ICDRootDevice(s)

    [DataContract]
    public class ICDRootDevice : ICDDevice
    {
        [DataMember]
        public string Model { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public string OEM { get; set; }
        [DataMember]
        public string SoftwareVersionString { get; set; }
        [DataMember]
        public string Host { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public string ConnectionStateText { get; set; }
        [DataMember]
        public string ConnectionErrorText { get; set; }
        /// <summary>
        /// Computed from Host and Port and excluded from the contract, so it is never sent. Host
        /// "dev1" with Port 5000 gives "dev1:5000", and a null Host gives ":5000".
        /// </summary>
        [IgnoreDataMember]
        public string NetworkAddress
        {
            get
            {
                return string.Format("{0}:{1}", Host, Port);
            }
        }
    }
}
