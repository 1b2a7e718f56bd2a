using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace CALBETOR.Utilities.Net
{
    /// <summary>
    /// CALBETOR UDPServer is a UDP server that is lightweight, thread safe, and provides a 
    /// simple interface to send and receive UDP packets.
    /// Use UDPManager to get a UDPServer object.
    /// </summary>
    public class UDPServer
    {
        /// <summary>
        /// AnyPort is 0, which lets the OS pick a free port at Bind; Port also returns it when no
        /// socket exists.
        /// </summary>
        public const int AnyPort = 0;

        /// <summary>
        /// Socket state encapsulates a UDP socket, a data buffer, an IP end point, 
        /// and a remote end point.   
        /// </summary>
        private class SocketStateObject
        {
            /// <summary>
            /// 1472 bytes is the largest UDP payload that fits a 1500-byte Ethernet frame after 20
            /// bytes of IPv4 header and 8 of UDP header; larger datagrams are cut to the buffer
            /// length by the receive.
            /// </summary>
            public const int DEFAULT_BUFFER_SIZE = 1472;
            /// <summary>
            /// Snapshot of the server run count at start; the receive path checks the server count,
            /// not this value.
            /// </summary>
            public int RunCount { get; set; }   // Number of threads to maintain 'Running' state

            // Properties
            public byte[] Buffer { get { return m_buffer; } }
            public Socket UDPSocket { get { return m_udpSocket; } set { m_udpSocket = value; } }

            // Private members
            private Socket m_udpSocket;                                             // Socket that is receiving on 'm_ipEndPoint'
            private byte[] m_buffer;                                                // Buffer to store the received data.

            /// <summary>
            /// Initialize SocketStateObject.
            /// </summary>
            public SocketStateObject()
            {
                RunCount = 0;
                m_udpSocket = null;
                m_buffer = new byte[DEFAULT_BUFFER_SIZE];
            }
            /// <summary>
            /// The buffer size caps how many bytes one receive can deliver, so it must be at least
            /// the largest expected datagram.
            /// </summary>
            public SocketStateObject(int iMaxBufferSize)
            {
                RunCount = 0;
                m_udpSocket = null;
                m_buffer = new byte[iMaxBufferSize];
            }
        }

        /// <summary>
        /// Event that notifies when UDP data has been received.
        /// </summary>
        public event EventHandler<NetworkDataReceivedEventArgs> ReceivedDataEvent;

        /// <summary>
        /// Can be changed after construction to toggle between a ASync or Sync receive data thread.
        /// The default behavior is true. 
        /// </summary>
        /// <value>Set to true for the default behavior: the receive data thread is ASync.</value>
        public bool ASyncReceivedDataThread { get; set; }
        


        [Obsolete("Going to be made internal. Use UDPManager to get a server object instead.", true)]
        public UDPServer()
        {
            // The delegate is built once and reused for every BeginReceiveFrom, so no new delegate
            // is made per packet.
            m_ReceiveCallback = new AsyncCallback(this.ReceiveCallback);

            m_iUDPPort = AnyPort;
            m_iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE;
            m_bRunning = false;
            m_iRunCount = 0;

            // This constructor defaults to raising events on a pool thread, while the internal
            // constructor raises them on the receive thread.
            ASyncReceivedDataThread = true;
        }

        /// <summary>
        /// Use this method to create a UDPServer object.
        /// </summary>
        /// <param name="port"></param>
        internal UDPServer(int port)
        {
            m_ReceiveCallback = new AsyncCallback(this.ReceiveCallback);

            m_iUDPPort = port;
            m_iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE;
            m_bRunning = false;
            m_iRunCount = 0;

            // Handlers run on the receive callback thread, so a slow handler delays the next
            // BeginReceiveFrom.
            ASyncReceivedDataThread = false;
        }

        [Obsolete("Going to be made internal and removed. Use Start(int) instead.", true)]
        public void Start(int port, int iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE)
        {
            if (m_bRunning)
            {
                throw new InvalidOperationException("Error -  UDPServer.Start() : The  UDP Server is already running.");
            }

            try
            {
                m_iUDPPort = port;
                // Start behaves as a reference count: every Start needs one matching Stop before
                // the socket is closed.
                ++m_iRunCount;
                m_bRunning = true;



                // Create an SocketState object.
                SocketStateObject state = new SocketStateObject(iMaxDataSize);
                state.RunCount = m_iRunCount;

                // Start the server listening for incoming datagram messages.
                m_UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                state.UDPSocket = m_UDPSocket;

                IPEndPoint localUdpEP = new IPEndPoint(IPAddress.Any, m_iUDPPort);
                state.UDPSocket.Bind(localUdpEP);

                IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, AnyPort);
                EndPoint tmpRemoteEP = anyEP;

                // tmpRemoteEP only sets the address family for the receive; the real sender is
                // read in ReceiveCallback.
                state.UDPSocket.BeginReceiveFrom(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, ref tmpRemoteEP, m_ReceiveCallback, state);
            }
            catch (Exception)
            {
                // Clean Up
                try { this.Stop(); }
                catch (Exception) { /*noop*/ }

                throw;
            }
        }

        
        /// <summary>
        /// Start this udp server.  The UDP server must be started before packets can be sent
        /// or received.
        /// </summary>
        /// <exception cref="InvalidOperationException">An InvalidOperationException is throw if the UDPServer has already been started.</exception>
        public void Start()
        {
            // Double-checked start: a cheap read lock first, then an upgradeable lock to recheck,
            // so only one caller creates the socket and the rest just add to the run count.
            m_RWRunningLock.EnterReadLock();
            if (!m_bRunning)
            {
                // The read lock must be released before taking the upgradeable lock, because
                // ReaderWriterLockSlim does not allow upgrading from a plain read lock.
                m_RWRunningLock.ExitReadLock();

                m_RWRunningLock.EnterUpgradeableReadLock();
                if (!m_bRunning)
                {        
                    m_RWRunningLock.EnterWriteLock();
                    try
                    {

                        // The count rises before the socket exists, so the Stop in the catch below
                        // brings it back down and leaves it balanced.
                        lock (m_RunCountLock)
                        {
                            ++m_iRunCount;
                        }
                        m_bRunning = true;



                        // Create an SocketState object.
                        SocketStateObject state = new SocketStateObject(m_iMaxDataSize);

                        // Start the server listening for incoming datagram messages.
                        m_UDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        m_UDPSocket.EnableBroadcast = true;
                        state.UDPSocket = m_UDPSocket;

                        IPEndPoint localUdpEP = new IPEndPoint(IPAddress.Any, m_iUDPPort);
                        state.UDPSocket.Bind(localUdpEP);

                        IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, AnyPort);
                        EndPoint tmpRemoteEP = anyEP;

                        state.UDPSocket.BeginReceiveFrom(state.Buffer, 0, state.Buffer.Length, SocketFlags.None, ref tmpRemoteEP, m_ReceiveCallback, state);
                    }
                    catch (Exception)
                    {
                        // Clean Up
                        try { this.Stop(); }
                        catch (Exception) { /*noop*/ }

                        throw;
                    }
                    finally
                    {
                        m_RWRunningLock.ExitWriteLock();
                        m_RWRunningLock.ExitUpgradeableReadLock();
                    }

                    // Returns so this first caller is not counted twice by the increment at the
                    // end.
                    return;
                }
                else
                    m_RWRunningLock.ExitUpgradeableReadLock();
            }
            else
                m_RWRunningLock.ExitReadLock();

            // Later callers share the socket that is already running and only add one to the
            // count.
            lock (m_RunCountLock)
            {
                ++m_iRunCount;
            }
        }


        /// <summary>
        /// Stop the UDP server.
        /// </summary>
        public void Stop()
        {
            // Only the call that brings the count to zero or below closes the socket; earlier
            // calls return at once.
            lock (m_RunCountLock)
            {
                --m_iRunCount;
                if (m_iRunCount > 0)
                {
                    return;
                }
            }

            m_RWRunningLock.EnterWriteLock();
            // The flag is cleared before the socket is closed, so a pending ReceiveCallback sees
            // the stop and returns without calling EndReceiveFrom.
            m_bRunning = false;
            m_RWRunningLock.ExitWriteLock();

            if (m_UDPSocket != null)
            {
                m_UDPSocket.Close();
                m_UDPSocket = null;
            }

            // The buffer size goes back to the default so the next Start allocates a buffer of the
            // default size.
            m_iMaxDataSize = SocketStateObject.DEFAULT_BUFFER_SIZE;
        }

        /// <summary>
        /// Send a UDP packet to a destination host and port.
        /// Return 0 if UDP packet failed to send otherwise return value contains the total number of bytes sent.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <param name="remoteHost">Destination host that the packet is being sent to.</param>
        /// <param name="port">Desination port that the packet is being sent to.</param>
        /// <returns>Total number of bytes sent.</returns>
        public int Send(byte[] data, string remoteHost, int port)
        {
            // The first IPv4 address DNS returns is used, to match the IPv4 socket.
            return Send(data, Dns.GetHostAddresses(remoteHost).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
        }

        /// <summary>
        /// Send a UDP packet to a destination IP address and port.
        /// Return 0 if UDP packet failed to send otherwise return value contains the total number of bytes sent.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <param name="remoteIP">Destination IP address that the packet is being sent to.</param>
        /// <param name="port">Desination port that the packet is being sent to.</param>
        /// <returns>Total number of bytes sent.</returns>
        public int Send(byte[] data, IPAddress remoteIP, int port)
        {
            int iBytesSent = 0;

            m_RWRunningLock.EnterReadLock();
            if (!m_bRunning)
            {
                m_RWRunningLock.ExitReadLock();
                throw new InvalidOperationException("Error -  UDPServer.Send() : The UDP Server must first be started.");
            }
            // Taken while running is held, so a Stop on another thread cannot leave it null here.
            Socket udpSocket = m_UDPSocket;
            m_RWRunningLock.ExitReadLock();

            IPEndPoint remoteIPEP = new IPEndPoint(remoteIP, port);

            // SendTo is serialized on the socket, which is the same object the receive path locks
            // on.
            lock (udpSocket)
            {
                iBytesSent = udpSocket.SendTo(data, remoteIPEP);
            }            

            return iBytesSent;
        }

        /// <summary>
        /// Brodacast to all active physcial Ethernet Network Interfaces (NICs) on this device.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <param name="port">Destination port for broadcast packet.</param>
        /// <returns>True if sending to at least one NIC is good.</returns>
        public bool BroadcastIPv4(byte[] data, int port)
        {
            bool bSuccess = false;
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface nic in nics)
            {
                // Send failures on one adapter are not caught here, so they propagate and stop the
                // loop over the remaining adapters.
                if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    // The call comes before the OR, so every adapter is tried even after one has
                    // already succeeded.
                    bSuccess = (BroadcastIPv4(data, port, nic) || bSuccess);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Broadcast to a specific NIC.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <param name="port">Destination port for broadcast packet.</param>
        /// <param name="nic">The physical Network Interface Card to send the broadcast packet.</param>
        /// <returns>True if the NIC is up and sending passes.</returns>
        public bool BroadcastIPv4(byte[] data, int port, NetworkInterface nic)
        {
            bool bSuccess = false;

            if (nic == null)
            {
                throw new ArgumentNullException("nic");
            }

            if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            {
                throw new ArgumentException("The provided network interface must be up and it cannot be the Loopback adapter.", "nic");
            }

            IPAddress broadcastIP;

            UnicastIPAddressInformationCollection cUnicastAddresses = nic.GetIPProperties().UnicastAddresses;
            foreach (UnicastIPAddressInformation unicastAddress in cUnicastAddresses)
            {
                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork &&
                    unicastAddress.IPv4Mask != null)
                {
                    // Runs once for each IPv4 address on the adapter, so an adapter with two
                    // subnets gets two broadcasts.
                    byte[] aSubnetPrefix = new byte[4];
                    byte[] aBroadcastAddress = new byte[4];

                    byte[] aIPv4Address = unicastAddress.Address.GetAddressBytes();
                    byte[] aIPv4SubnetMask = unicastAddress.IPv4Mask.GetAddressBytes();

                    // Generate subnet prefix from IP: (IP & Mask)
                    for (int i = 0; i < aBroadcastAddress.Length; i++)
                    {
                        aSubnetPrefix[i] = (byte)(aIPv4Address[i] & aIPv4SubnetMask[i]);
                    }

                    // Genenrate Broadcast IP from prefix: (Prefix ^ ~(Mask))
                    for (int i = 0; i < aBroadcastAddress.Length; i++)
                    {
                        aBroadcastAddress[i] = (byte)(aSubnetPrefix[i] ^ ~aIPv4SubnetMask[i]);
                    }

                    broadcastIP = new IPAddress(aBroadcastAddress);

                    Send(data, broadcastIP, port);
                    // Success means the send was attempted; the byte count from Send is not
                    // checked.
                    bSuccess = true;
                }
            }

            return bSuccess;
        }


        /// <summary>
        /// Private ReceiveCallback for receiving ASync UDP packets
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            SocketStateObject ss = (SocketStateObject)ar.AsyncState;

            IPEndPoint remoteIPEP = new IPEndPoint(IPAddress.Any, AnyPort);
            EndPoint remoteEP = remoteIPEP;

            m_RWRunningLock.EnterReadLock();


            lock (m_RunCountLock)
            {
                // A zero count or a cleared flag means Stop has run and the socket may be closed,
                // so the callback ends before EndReceiveFrom.
                if (!m_bRunning || m_iRunCount == 0)
                {
                    m_RWRunningLock.ExitReadLock();
                    return;
                }
            }
            m_RWRunningLock.ExitReadLock();


            try
            {
                int recv = 0;
                lock (ss.UDPSocket)
                {
                    recv = ss.UDPSocket.EndReceiveFrom(ar, ref remoteEP);
                }

                remoteIPEP = (IPEndPoint)remoteEP;


                // Received bytes are copied out because the shared buffer is refilled by the next
                // receive while handlers may still be reading it.
                byte[] receivedData = new byte[recv];
                Buffer.BlockCopy(ss.Buffer, 0, receivedData, 0, recv);


                NetworkDataReceivedEventArgs eventArgs = new NetworkDataReceivedEventArgs(receivedData, remoteIPEP.Address, remoteIPEP.Port, m_iUDPPort, DateTime.Now);

                // The delegate is copied to a local so a handler removed on another thread cannot
                // make it null between the check and the call.
                EventHandler<NetworkDataReceivedEventArgs> handler = ReceivedDataEvent;
                if (handler != null)
                {
                    if (this.ASyncReceivedDataThread)
                        handler.BeginInvoke(this, eventArgs, null, null);
                    else
                        handler(this, eventArgs);
                }


                // continue receiving
                lock (ss.UDPSocket)
                {
                    // A new receive is posted only after handlers finish, so with synchronous
                    // handlers datagrams are handled one at a time.
                    ss.UDPSocket.BeginReceiveFrom(ss.Buffer, 0, ss.Buffer.Length, SocketFlags.None, ref remoteEP, m_ReceiveCallback, ss);
                }
            }
            catch (Exception)
            {
                // Clean Up
                try { this.Stop(); }
                catch (Exception) { /*noop*/ }

                // Not thrown again: from an async socket callback it would reach a pool thread,
                // where an unhandled exception ends the process.
            }
        }



        /// <summary>
        /// Send one UDP packet to remote host, without instantiating a UDP server. 
        /// </summary>
        /// <param name="data">Byte array with data to send.</param>
        /// <param name="remoteHost">Remote host to send UDP packet.</param>
        /// <param name="port">Port that the remote host is listening on.</param>
        /// <returns>Number of bytes sent.</returns>
        public static int SendData(byte[] data, string remoteHost, int port)
        {
            int iBytesSent = 0;

            if (data == null)
                throw new ArgumentNullException("data");

            UdpClient udpClient = new UdpClient();
            try
            {
                iBytesSent = udpClient.Send(data, data.Length, remoteHost, port);
            }
            finally
            {
                udpClient.Close();
            }

            return iBytesSent;
        }

        /// <summary>
        /// Send one UDP packet to remote IP, without instantiating a UDP server. 
        /// </summary>
        /// <param name="data">Byte array with data to send.</param>
        /// <param name="remoteIP">Remote IP to send UDP packet.</param>
        /// <param name="port">Port that the remote host is listening on.</param>
        /// <returns>Number of bytes sent.</returns>
        public static int SendData(byte[] data, IPAddress remoteIP, int port)
        {
            int iBytesSent = 0;

            if (data == null || remoteIP == null)
                throw new ArgumentNullException();

            UdpClient udpClient = new UdpClient();
            try
            {
                IPEndPoint remoteEP = new IPEndPoint(remoteIP, port);
                iBytesSent = udpClient.Send(data, data.Length, remoteEP);
            }
            finally
            {
                udpClient.Close();
            }

            return iBytesSent;
        }

        /// <summary>
        /// Send one UDP packet to remote host, without instantiating a UDP server,
        /// and blocks until a response is received, or until the timout is reached.
        /// </summary>
        /// <param name="dataToSend">Byte array with data to send.</param>
        /// <param name="remoteHost">Remote host to send UDP packet.</param>
        /// <param name="port">Port that the remote host is listening on.</param>
        /// <param name="timeout_ms">Number of milliseconds to wait for response.</param>
        /// <returns>Class containing response packet and addition informaiton.</returns>
        [Obsolete("Do not use this method in production code.")]
        public static NetworkDataReceivedEventArgs SendReceiveData(byte[] dataToSend, string remoteHost, int port, int timeout_ms = 1000)
        {
            return SendReceiveData(dataToSend, Dns.GetHostAddresses(remoteHost).First(a => a.AddressFamily == AddressFamily.InterNetwork), port, timeout_ms);
        }

        /// <summary>
        /// Send one UDP packet to remote host, without instantiating a UDP server,
        /// and blocks until a response is received, or until the timout is reached.
        /// </summary>
        /// <param name="dataToSend">Byte array with data to send.</param>
        /// <param name="remoteIP">Remote IP to send UDP packet.</param>
        /// <param name="port">Port that the remote host is listening on.</param>
        /// <param name="timeout_ms">Number of milliseconds to wait for response.</param>
        /// <returns>Class containing response packet and addition informaiton.</returns>
        [Obsolete("Do not use this method in production code.")]
        public static NetworkDataReceivedEventArgs SendReceiveData(byte[] dataToSend, IPAddress remoteIP, int port, int timeout_ms = 1000)
        {
            byte[] rData = null;
            int iLocalPort = 0;

            if (dataToSend == null || remoteIP == null)
                throw new ArgumentNullException();

            UdpClient udpClient = new UdpClient();
            IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, AnyPort);

            try
            {
                // Receive throws SocketException when no reply arrives within timeout_ms.
                udpClient.Client.ReceiveTimeout = timeout_ms;
                // All packets will get sent and received from the same port that was specified in the constructor;
                // meaning there is no need to specify the source port in the "receive" method. 
                udpClient.Connect(remoteIP, port);

                udpClient.Send(dataToSend, dataToSend.Length);
                rData = udpClient.Receive(ref anyEP);
                iLocalPort = ((IPEndPoint)udpClient.Client.LocalEndPoint).Port;
            }
            finally
            {
                udpClient.Close();
            }

            return new NetworkDataReceivedEventArgs(rData, remoteIP, port, iLocalPort, DateTime.Now);
        }



        // Public members
        public int Port
        {
            get
            {
                if (m_UDPSocket == null)
                {
                    return AnyPort;
                }

                // Reports the port the OS actually bound, which differs from the requested one
                // when AnyPort was used.
                return ((IPEndPoint)m_UDPSocket.LocalEndPoint).Port;
            }
        }


        public bool IsRunning
        {
            get
            {
                m_RWRunningLock.EnterReadLock();
                bool isrunning = m_bRunning;
                m_RWRunningLock.ExitReadLock();

                return isrunning;
            }
        }

        public int MaxDataSize
        {
            get { return m_iMaxDataSize; }
        }



        // Private members
        private readonly AsyncCallback m_ReceiveCallback;                               // AsyncReceive callback
        private ReaderWriterLockSlim m_RWRunningLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion); // For reading and writing m_bRunning; Start's clean-up Stop re-enters it
        private object m_RunCountLock = new object();                                   // For writing m_iRunCount

        private Socket m_UDPSocket;                                                     // The socket that is being listening for incoming UDP packets.
        private int m_iMaxDataSize;                                                     // Max Data Size for UDP packet.
        private int m_iUDPPort;                                                         // Port to bind to for incoming packets.
        /// <summary>
        /// Volatile only makes reads fresh; checks that also compare the run count still need the
        /// lock.
        /// </summary>
        private volatile bool m_bRunning;                                               // Only read or write using m_RWRunningLock 
        private volatile int m_iRunCount;                                               // Only write using m_RunCountLock
    }
}
