using System;
using System.Net;

namespace CALBETOR.Utilities.Net
{
    /// <summary>
    /// Data received from the network, with the sender, the local port it arrived on and the time.
    /// </summary>
    public class NetworkDataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }
        public IPAddress RemoteAddress { get; private set; }
        public int RemotePort { get; private set; }
        public int LocalPort { get; private set; }
        public DateTime Time { get; private set; }

        public NetworkDataReceivedEventArgs(byte[] data, IPAddress remoteAddress, int remotePort, int localPort, DateTime time)
        {
            Data = data;
            RemoteAddress = remoteAddress;
            RemotePort = remotePort;
            LocalPort = localPort;
            Time = time;
        }
    }
}
