/*
 * Maps the ICD XML elements to classes for XmlSerializer: status reports for platforms, which may
 * nest further platforms and devices, detection reports with their detection records, and command
 * messages. Element names follow the property names unless an XmlElement attribute renames them.
 * Enum values travel as their member names, so renaming a property or an enum member changes the
 * wire text. ICDSerializationException stands for XML that parses but is no known message.
 */
using System;
using System.Xml.Serialization;

namespace CALBETOR.ICD
{
    /// <summary>
    /// The ICD messages that travel as XML elements on a device's TCP stream, one after another,
    /// both ways. Each class maps one element; ICDReader and ICDWriter carry them.
    /// </summary>
    [XmlRoot("PlatformStatusReport")]
    public class PlatformStatusReport
    {
        public DeviceIdentificationType PlatformIdentification { get; set; }
        public StatusType Status { get; set; }

        /// <summary>
        /// The platforms nested in this one.
        /// </summary>
        [XmlElement("PlatformStatusReport")]
        public PlatformStatusReport[] PlatformStatusReport1 { get; set; }

        /// <summary>
        /// XmlElement on an array writes each item as its own DeviceStatusReport child with no
        /// wrapping element, and a null array writes none.
        /// </summary>
        [XmlElement("DeviceStatusReport")]
        public DeviceStatusReport[] DeviceStatusReport { get; set; }
    }

    [XmlRoot("DeviceStatusReport")]
    public class DeviceStatusReport
    {
        public DeviceIdentificationType DeviceIdentification { get; set; }
        public StatusType Status { get; set; }
    }

    [XmlRoot("DeviceDetectionReport")]
    public class DeviceDetectionReport
    {
        [XmlElement("DeviceDetectionRecord")]
        public DeviceDetectionRecord[] DeviceDetectionRecord { get; set; }
    }

    public class DeviceDetectionRecord
    {
        public DeviceIdentificationType DeviceIdentification { get; set; }

        /// <summary>
        /// Only DetectionType objects, written as Detection elements, may go in Items; an object of
        /// another type makes serialization throw.
        /// </summary>
        [XmlElement("Detection", typeof(DetectionType))]
        public object[] Items { get; set; }
    }

    public class DetectionType
    {
        public DetectionEventType DetectionEvent { get; set; }
    }

    [XmlRoot("CommandMessage")]
    public class CommandMessage
    {
        public CommandType Command { get; set; }
        public MessageType MessageType { get; set; }
        public string RequestId { get; set; }
        public DeviceIdentificationType DeviceIdentification { get; set; }
        public DeviceIdentificationType RequestorIdentification { get; set; }
        public ConfigurationStatusType Status { get; set; }
    }

    public class CommandType
    {
        /// <summary>
        /// Item may hold only a SimpleCommandType, written as a SimpleCommand element whose text is
        /// the enum member's name, such as PING.
        /// </summary>
        [XmlElement("SimpleCommand", typeof(SimpleCommandType))]
        public object Item { get; set; }
    }

    public class DeviceIdentificationType
    {
        public string DeviceName { get; set; }
        public string DeviceType { get; set; }

        [XmlElement("DeviceCategory")]
        public DeviceCategoryType? DeviceCategoryNullable { get; set; }

        public string OEM { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SoftwareVersion { get; set; }
    }

    public class StatusType
    {
        /// <summary>
        /// When the DeviceState element is missing on read, the property keeps its default value,
        /// UNINITIALIZED, the first member of StateType.
        /// </summary>
        public StateType DeviceState { get; set; }
    }

    public enum StateType { UNINITIALIZED, DISABLED, DESELECTED, ENABLING, ENABLED, ERROR, Offline }

    public enum DetectionEventType { CommsRestored, DamperPositionChanged, Intrusion, Fault, Tamper, Secure }

    public enum SimpleCommandType { PING }

    public enum MessageType { Request, Response }

    public enum ConfigurationStatusType { OK }

    public enum DeviceCategoryType { ICD_CLIENT }

    /// <summary>
    /// XML that is well formed but does not map to an ICD message.
    /// </summary>
    [Serializable]
    public class ICDSerializationException : Exception
    {
        public ICDSerializationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
