/*
 * Holds one accepted TcpClient and the receive buffer size to give it. Connect stores the client
 * and applies the size, so Connected is false until Connect runs and then follows the client's own
 * flag; TCPLinkEventArgs carries a link in events.
 */
using System;
using System.Net.Sockets;

namespace CALBETOR.Utilities.Net
{
    /// <summary>
    /// One TCP connection that a TCPServer accepted.
    /// </summary>
    public class TCPLink
    {
        public int BufferSize { get; private set; }
        public TcpClient Client { get; private set; }

        public bool Connected
        {
            get { return Client != null && Client.Connected; }
        }

        public TCPLink(int bufferSize)
        {
            BufferSize = bufferSize;
        }

        public void Connect(TcpClient client)
        {
            Client = client;
            Client.ReceiveBufferSize = BufferSize;
        }
    }

    public class TCPLinkEventArgs : EventArgs
    {
        public TCPLink Link { get; private set; }

        public TCPLinkEventArgs(TCPLink link)
        {
            Link = link;
        }
    }
}
