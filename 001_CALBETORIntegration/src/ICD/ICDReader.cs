using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CALBETOR.ICD;

namespace CALBETOR.Integration.ICD
{
    /// <summary>
    /// Reads ICD messages from a stream of XML elements. Read blocks for the next complete
    /// element and returns its message, or null once the stream has ended.
    /// </summary>
    public class ICDReader
    {
        private static readonly Dictionary<string, XmlSerializer> s_Serializers = new Dictionary<string, XmlSerializer>
        {
            { "PlatformStatusReport", new XmlSerializer(typeof(PlatformStatusReport)) },
            { "DeviceStatusReport", new XmlSerializer(typeof(DeviceStatusReport)) },
            { "DeviceDetectionReport", new XmlSerializer(typeof(DeviceDetectionReport)) },
            { "CommandMessage", new XmlSerializer(typeof(CommandMessage)) },
        };

        private readonly Stream m_Stream;
        private XmlReader m_XmlReader;

        public ICDReader(Stream stream)
        {
            m_Stream = stream;
        }

        /// <summary>
        /// XML that is not well formed throws XmlException, and reading starts afresh with what
        /// the stream gives next; an element that is no ICD message throws
        /// ICDSerializationException.
        /// </summary>
        public object Read()
        {
            if (m_XmlReader == null)
            {
                var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                m_XmlReader = XmlReader.Create(m_Stream, settings);
            }

            try
            {
                if (m_XmlReader.NodeType == XmlNodeType.Element || m_XmlReader.NodeType == XmlNodeType.EndElement)
                    m_XmlReader.Read();
                if (m_XmlReader.MoveToContent() != XmlNodeType.Element)
                    return null;

                string name = m_XmlReader.LocalName;
                XmlSerializer serializer;
                using (XmlReader element = m_XmlReader.ReadSubtree())
                {
                    if (!s_Serializers.TryGetValue(name, out serializer))
                    {
                        while (element.Read()) { }
                        throw new ICDSerializationException("Unknown ICD message: " + name);
                    }

                    try
                    {
                        return serializer.Deserialize(element);
                    }
                    catch (InvalidOperationException ex)
                    {
                        var xmlError = ex.InnerException as XmlException;
                        if (xmlError != null)
                            throw xmlError;
                        throw new ICDSerializationException("Cannot read ICD message: " + name, ex);
                    }
                }
            }
            catch (XmlException)
            {
                m_XmlReader = null;
                throw;
            }
        }
    }
}
