/*
 * Cuts a byte stream into complete XML elements and deserializes each one. Read fills a buffer
 * from the stream until FindElement, scanning raw bytes for tags, depth, comments, CDATA and
 * processing instructions, reports a whole top-level element. Only that slice goes to an
 * XmlReader, and the root's local name picks the serializer. Parsed or not, the element and all
 * bytes before it are then shifted out, so the buffer always begins with unread data. Buffer and
 * length are unlocked instance state, so calls on one instance must not overlap.
 */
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

        private static readonly XmlReaderSettings s_Settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

        private readonly Stream m_Stream;
        /// <summary>
        /// Holds m_Length unread bytes from index 0; it doubles only when full and never shrinks.
        /// </summary>
        private byte[] m_Buffer = new byte[4096];
        private int m_Length;

        public ICDReader(Stream stream)
        {
            m_Stream = stream;
        }

        /// <summary>
        /// An element that is not well formed throws XmlException, and one that is no ICD message
        /// throws ICDSerializationException; either way the next Read goes on with the element
        /// after it.
        /// </summary>
        public object Read()
        {
            int start, end;
            while (!FindElement(out start, out end))
            {
                // Grow only when full with no complete element: a 6000-byte element first fills
                // 4096 bytes, then the buffer doubles to 8192 and the rest can arrive.
                if (m_Length == m_Buffer.Length)
                    Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
                int count = m_Stream.Read(m_Buffer, m_Length, m_Buffer.Length - m_Length);
                if (count == 0)
                    return null;
                m_Length += count;
            }

            try
            {
                // The MemoryStream covers only start to end, so text between elements and later
                // elements never reach the XmlReader.
                using (var reader = XmlReader.Create(new MemoryStream(m_Buffer, start, end - start), s_Settings))
                {
                    reader.MoveToContent();
                    XmlSerializer serializer;
                    if (!s_Serializers.TryGetValue(reader.LocalName, out serializer))
                        throw new ICDSerializationException("Unknown ICD message: " + reader.LocalName);

                    try
                    {
                        return serializer.Deserialize(reader);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // XmlSerializer wraps parse errors in InvalidOperationException; an inner
                        // XmlException is rethrown itself, and any other failure becomes
                        // ICDSerializationException.
                        var xmlError = ex.InnerException as XmlException;
                        if (xmlError != null)
                            throw xmlError;
                        throw new ICDSerializationException("Cannot read ICD message: " + reader.LocalName, ex);
                    }
                }
            }
            finally
            {
                // What follows the element stays for the next Read.
                Buffer.BlockCopy(m_Buffer, end, m_Buffer, 0, m_Length - end);
                // Running in finally consumes a failed element too, so the next Read does not meet
                // it again; e.g. with m_Length 100 and end 60, 40 bytes move to the front and
                // m_Length becomes 40.
                m_Length -= end;
            }
        }

        /// <summary>
        /// Finds the first complete top-level element in the buffer, passing over what stands
        /// between elements, by following its tags; false while the element is incomplete.
        /// </summary>
        private bool FindElement(out int start, out int end)
        {
            start = -1;
            end = 0;
            int depth = 0;
            for (int i = 0; i < m_Length; i++)
            {
                // Bytes are compared directly, which works for UTF-8 because no byte of a
                // multi-byte character is below 0x80.
                if (m_Buffer[i] != '<')
                    continue;

                if (i + 1 >= m_Length)
                    return false;

                int close;
                if (m_Buffer[i + 1] == '?')
                    close = IndexOf(i, "?>");
                else if (m_Buffer[i + 1] == '!')
                {
                    if (m_Length - i < 9)
                        return false; // too short yet to tell a comment from CDATA
                    // Searching from i + 4 keeps the opening dashes from matching, so "<!-->" is
                    // not taken as a closed comment; other <! forms, such as a DOCTYPE, end at the
                    // first unquoted '>'.
                    close = StartsWith(i, "<!--") ? IndexOf(i + 4, "-->")
                          : StartsWith(i, "<![CDATA[") ? IndexOf(i, "]]>")
                          : IndexOfTagEnd(i);
                }
                else
                {
                    close = IndexOfTagEnd(i);
                    if (close < 0)
                        return false;
                    if (depth == 0)
                        start = i;
                    // A closing tag lowers depth, a tag ending in "/>" leaves it, any other start
                    // tag raises it; for "<a><b/></a>" depth goes 1, 1, 0 and the element ends
                    // after "</a>".
                    if (m_Buffer[i + 1] == '/')
                        depth--;
                    else if (m_Buffer[close - 1] != '/')
                        depth++;
                    if (depth <= 0)
                    {
                        end = close + 1;
                        return true;
                    }
                }
                if (close < 0)
                    return false;
                // The loop's increment then moves past the construct, so a '<' inside a comment or
                // CDATA section is not read as a tag.
                i = close;
            }
            return false;
        }

        private bool StartsWith(int index, string text)
        {
            if (index + text.Length > m_Length)
                return false;
            for (int k = 0; k < text.Length; k++)
                if (m_Buffer[index + k] != text[k])
                    return false;
            return true;
        }

        private int IndexOf(int index, string text)
        {
            // Returns the index of the match's last byte; e.g. "?>" found at 10 gives 11.
            for (int i = index; i + text.Length <= m_Length; i++)
                if (StartsWith(i, text))
                    return i + text.Length - 1;
            return -1;
        }

        private int IndexOfTagEnd(int index)
        {
            // quote holds the open quote byte, 0 outside quotes, so a '>' inside an attribute
            // value does not end the tag.
            byte quote = 0;
            for (int i = index + 1; i < m_Length; i++)
            {
                byte b = m_Buffer[i];
                if (quote != 0)
                {
                    if (b == quote)
                        quote = 0;
                }
                else if (b == '"' || b == '\'')
                    quote = b;
                else if (b == '>')
                    return i;
            }
            return -1;
        }
    }
}
