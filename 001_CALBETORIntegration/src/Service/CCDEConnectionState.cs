using System.Runtime.Serialization;
using System.ServiceModel;

namespace CALBETOR.Integration.Service
{
    //A class to hold information about the connection state between the application and the CCDE service

    [DataContract]
    public class CCDEConnectionState
    {
        /// <summary>
        /// Both members are serialized, so renaming either changes the contract that clients see.
        /// </summary>
        [DataMember]
        public bool IsConnected { get; set; }
        [DataMember]
        public string ConnectionStateText { get; set; }
    }
}
