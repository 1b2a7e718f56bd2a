/*
 * Serializes each message into a memory buffer as UTF-8 without byte order mark, XML declaration
 * or xmlns attributes. It then copies the whole buffer to the stream and flushes under a lock on
 * that stream object, so two Write calls sharing it do not interleave their elements.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CALBETOR.Integration.ICD
{
    /// <summary>
    /// Writes ICD messages to a stream, each as one XML element with no declaration.
    /// </summary>
    public class ICDWriter
    {
        private static readonly XmlSerializerNamespaces s_NoNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
        private readonly Stream m_Stream;

        public ICDWriter(Stream stream)
        {
            m_Stream = stream;
        }

        public void Write(object message)
        {
            var buffer = new MemoryStream();
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new System.Text.UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(buffer, settings))
            {
                new XmlSerializer(message.GetType()).Serialize(writer, message, s_NoNamespaces);
            }

            lock (m_Stream)
            {
                buffer.WriteTo(m_Stream);
                m_Stream.Flush();
            }
        }
    }
}
