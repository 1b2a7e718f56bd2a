using System.Collections.Generic;
using System.Runtime.Serialization;
using CALBETOR.ICD;

namespace CALBETOR.Integration.Service
{
    // A class representing an ICD Device.  This class is used to return an observable
    // collection of ICDRootDevice(s)

    [DataContract]
    public class ICDDevice
    {
        /// <summary>
        /// SubDevices makes this type recursive, so devices form a tree. No constructor sets the
        /// list, so it stays null until filled.
        /// </summary>
        [DataMember]
        public List<ICDDevice> SubDevices { get; set; }
        [DataMember]
        public string ReportedName { get; set; }
        [DataMember]
        public string FullName { get; set; }
        [DataMember]
        public string ShortName { get; set; }
        [DataMember]
        public string CategoryText { get; set; }
        [DataMember]
        public string DeviceType { get; set; }
    }

}
