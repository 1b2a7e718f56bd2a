using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;

using log4net;
using GalaSoft.MvvmLight.Messaging;

using CALBETOR.ICD;
using CALBETOR.Integration.ICD;
using CALBETOR.Integration.Messages;
using CALBETOR.Utilities.Extensions;
using CALBETOR.Utilities.Events;

namespace CALBETOR.Integration.Controllers
{
    /// <summary>
    /// Thrown by SendPingCommand when no matching reply arrives within MaxPingResponseTime. It is
    /// caught there and kept in ConnectionException.
    /// </summary>
    internal class ICDDevicePingTimeoutException : Exception
    {
        public string DeviceName { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }

        public ICDDevicePingTimeoutException(string deviceName, string host, int port)
        {
            DeviceName = deviceName;
            Host = host;
            Port = port;
        }
    }

    public enum ICDDeviceConnectionType { DeviceIsServer, DeviceIsClient }
    /// <summary>
    /// Lifecycle: Disabled -&gt; Disconnected -&gt; WaitingForHandshake -&gt; Connected. Any
    /// failure returns to Disconnected, and only Disconnect() returns to Disabled.
    /// </summary>
    public enum ICDDeviceConnectionState { Disabled, Disconnected, WaitingForHandshake, Connected }

    public class ICDDeviceController
    {
        /// <summary>
        /// The ping timer is one-shot and re-armed after each tick, so the period is this delay
        /// plus the handler's run time. A blocking ping adds up to 3 s, giving about 13 s per
        /// cycle.
        /// </summary>
        private static readonly TimeSpan PingTime = TimeSpan.FromSeconds(10); // Time between Ping command and timeout waiting for response.
        /// <summary>
        /// SendPingCommand blocks the timer thread for at most this long.
        /// </summary>
        private static readonly TimeSpan MaxPingResponseTime = TimeSpan.FromSeconds(3); // Time between Ping command response. (Should always be lessor than PingTime)
        /// <summary>
        /// When this expires while still waiting, the link drops to Disconnected. A server-type
        /// device is then redialled on the next ping tick, up to 10 s later.
        /// </summary>
        private static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(140); // Timeout for receiving PlatformStatusReport handshake message

        private static readonly ILog s_log = LogManager.GetLogger(typeof(ICDDeviceController));

        // Private member data
        private TcpClient m_TcpClient;
        private ICDWriter m_IcdWriter;
        private Timer m_HandshakeTimer;

        private Timer m_PingTimer;
        /// <summary>
        /// Formatted with "D6": 0 -&gt; "000000", 42 -&gt; "000042". Values above 999999 simply get
        /// more digits.
        /// </summary>
        private int m_NextRequestId;

        private ICDDeviceConnectionState m_ConnectionState;
        private PlatformStatusReport m_PlatformStatus;

        /// <summary>
        /// Raised when the value of the ConnectionState property changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<ICDDeviceConnectionState>> ConnectionStateChangedEvent;

        /// <summary>
        /// Raised when the value of the PlatformTopology property changes.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<PlatformStatusReport>> PlatformTopologyChangedEvent;

        /// <summary>
        /// Raised when a SimpleCommand is received from the ICD device.
        /// </summary>
        private event EventHandler<SimpleCommandReceivedEventArgs> SimpleCommandReceivedEvent;

        /// <summary>
        /// The current state of the controller's connection to the ICD device.
        /// </summary>
        public ICDDeviceConnectionState ConnectionState
        {
            get { return m_ConnectionState; }
            // The event is raised on every assignment, even when the value does not change (e.g.
            // Disconnected -> Disconnected after each failed reconnect). Listeners must tolerate
            // equal old and new values.
            private set
            {
                ICDDeviceConnectionState oldValue = m_ConnectionState;
                m_ConnectionState = value;

                ConnectionStateChangedEvent.SafeInvoke(this, new PropertyChangedEventArgs<ICDDeviceConnectionState>(oldValue, value));
            }
        }

        /// <summary>
        /// The type of network connection established to ICD device.
        /// </summary>
        public ICDDeviceConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// If ConnectionState is not Disabled or Connected, this will give details about the exception(s) that prevented the connection.
        /// </summary>
        public Exception ConnectionException { get; private set; }

        /// <summary>
        /// The host name or IP address of the ICD device.
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// The TCP port the ICD device is listening.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// The device information the ICD device reported about itself when the TCP connection was established.
        /// </summary>
        public DeviceIdentificationType DeviceInfo { get; private set; }

        /// <summary>
        /// The most recent PlatformStatusReport recevied from the device while connected.
        /// </summary>
        public PlatformStatusReport PlatformStatus
        {
            get { return m_PlatformStatus; }
            // Raised for every PlatformStatusReport received, whether or not its content changed.
            private set
            {
                PlatformStatusReport oldValue = m_PlatformStatus;
                m_PlatformStatus = value;

                PlatformTopologyChangedEvent.SafeInvoke(this, new PropertyChangedEventArgs<PlatformStatusReport>(oldValue, value));
            }
        }

        /// <summary>
        /// The event message bus
        /// </summary>
        protected IMessenger MessageBus
        {
            get { return Messenger.Default; }
        }

        /// <summary>
        /// The controller starts Disabled. The ping timer is configured here but only started by
        /// Connect or AcceptConnection.
        /// </summary>
        public ICDDeviceController()
        {
            ConnectionState = ICDDeviceConnectionState.Disabled;

            m_PingTimer = new Timer();
            m_PingTimer.AutoReset = false; // We will re-enable the timer if the connection is to be maintained.
            m_PingTimer.Interval = PingTime.TotalMilliseconds;
            m_PingTimer.Elapsed += OnPingTimerElapsed;
        }

        /// <summary>
        /// Configures the ICD device controller to enable connections to the specified ICD device, which is defined by its
        /// host name or IP address and TCP port.  The ICD device is expected to be the server (listening) end of the
        /// connection; if it is not, use the AcceptConnection method instead.
        /// 
        /// Also attempts an immediate connection, to allow the first status message to be available ASAP after the call
        /// to this method returns.  The immediate connection attempt is run in the background so that the caller does not
        /// have to wait for it to complete.
        /// </summary>
        public void Connect(string host, int port)
        {
            if (host == null)
                throw new ArgumentNullException("host", "The host string cannot be null.");
            // The range check accepts port 0.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException("port");

            ConnectionType = ICDDeviceConnectionType.DeviceIsServer;

            Host = host;
            Port = port;

            // Closes any current link first, sending a disconnected message if it was Connected.
            // The immediate attempt below runs on a pool task; its finally block enables the ping
            // timer, which Connect stops here and never starts directly.
            m_PingTimer.Stop();
            GoToDisconnectedConnectionState();

            // Attempt to get the initial handshake data ASAP after the caller configures for the connection,
            // so that the client is ready to supply data as soon as the ICD device requests it when the
            // connection it established.
            Task.Factory.StartNew(() => { OnPingTimerElapsed(this, null); });
        }

        /// <summary>
        /// Configures the ICD device controller to use the specified, already-established TCP connetion to an ICD device.
        /// The ICD device is expected to be the client (connecting) end of the connection.
        /// </summary>
        public void AcceptConnection(TcpClient tcpClient)
        {
            if (tcpClient == null)
                throw new ArgumentNullException();

            ConnectionType = ICDDeviceConnectionType.DeviceIsClient;

            // For an accepted socket these are the device's client-side address and port, not a
            // listening endpoint.
            System.Net.IPEndPoint endpoint = (System.Net.IPEndPoint)tcpClient.Client.RemoteEndPoint;
            Host = endpoint.Address.ToString();
            Port = endpoint.Port;

            GoToWaitingForHandshakeConnectionState(tcpClient);
            // Started directly because, unlike Connect, nothing runs an initial tick.
            m_PingTimer.Start();
        }

        /// <summary>
        /// Tears down any TCP connection and disables all controller functions.  The controller is left in the Disabled connection state.
        /// </summary>
        public void Disconnect()
        {
            m_PingTimer.Stop();
            // A tick that is still running re-reads the state in its finally block and leaves the
            // timer off once the state is Disabled.
            GoToDisabledConnectionState();
        }

        private void GoToDisabledConnectionState()
        {
            // Passing through Disconnected closes the socket and sends the disconnected message if
            // needed. Listeners see two state changes.
            GoToDisconnectedConnectionState();
            ConnectionState = ICDDeviceConnectionState.Disabled;
        }

        private void GoToDisconnectedConnectionState()
        {
            // Captured before the overwrite because the disconnected message is only sent when
            // leaving Connected.
            ICDDeviceConnectionState oldValue = ConnectionState;

            ConnectionState = ICDDeviceConnectionState.Disconnected;

            if (m_TcpClient != null)
            {
                m_TcpClient.Close();
                m_TcpClient = null;
            }

            if (m_HandshakeTimer != null)
            {
                m_HandshakeTimer.Stop();
                m_HandshakeTimer = null;
            }

            if (oldValue == ICDDeviceConnectionState.Connected) // Only report disconnection if we we're fully connected
            {
                // DeviceInfo is only set on entering Connected, so it is populated whenever
                // oldValue was Connected.
                MessageBus.Send<ICDDeviceDisconnectedMessage>(new ICDDeviceDisconnectedMessage(DeviceInfo.DeviceName, DeviceInfo.DeviceType));
            }
        }

        /// <summary>
        /// Each call starts its own read loop bound to the given TcpClient. That loop runs until
        /// its own client reports it is no longer connected.
        /// </summary>
        private void GoToWaitingForHandshakeConnectionState(TcpClient tcpClient)
        {
            m_TcpClient = tcpClient;
            // A new writer is created for each connection's stream.
            m_IcdWriter = new ICDWriter(m_TcpClient.GetStream());

            ConnectionException = null;
            ConnectionState = ICDDeviceConnectionState.WaitingForHandshake;

            // Replaces any handshake timer left from an earlier attempt.
            if (m_HandshakeTimer != null)
            {
                m_HandshakeTimer.Stop();
                m_HandshakeTimer = null;
            }

            m_HandshakeTimer = new Timer();
            m_HandshakeTimer.AutoReset = false; // We will re-enable the timer if the connection is to be maintained.
            m_HandshakeTimer.Interval = HandshakeTimeout.TotalMilliseconds;
            m_HandshakeTimer.Elapsed += OnHandshakeTimerElapsed;
            m_HandshakeTimer.Start();

            // Start receiving data with a new background task: all subsequent attempts to retrieve
            // data from the ICD device will be accomplished in this background task.
            Task.Factory.StartNew(() => { ReadMessageLoop(tcpClient); });
        }

        private void GoToConnectedConnectionState(DeviceIdentificationType deviceInfo)
        {
            // Set before the state change so ConnectionStateChangedEvent listeners already see the
            // new device info.
            DeviceInfo = deviceInfo;

            ConnectionException = null;
            ConnectionState = ICDDeviceConnectionState.Connected;

            if (m_HandshakeTimer != null)
            {
                m_HandshakeTimer.Stop();
                m_HandshakeTimer = null;
            }

            // MessageBus.Send<ICDPlatformConnectedMessage>(...) will be sent upon receipt of PlatformStatusReport,
            // after we've updated the connection state.
        }

        /// <summary>
        /// Runs on a timer thread, and once from the task started by Connect.
        /// </summary>
        private void OnPingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Called by the ping timer to reconnect when the connection is lost, or to verify an established connection.
            // NOTE: THIS METHOD IS ALSO CALLED TO RETRIVE INITIAL HANDSHAKE DATA FROM PLATFORM RIGHT BEFORE PING TIMEOUT ON OPEN!
            try
            {
                switch(ConnectionState)
                {
                    case ICDDeviceConnectionState.Disabled:
                        break;

                    case ICDDeviceConnectionState.Disconnected:
                        // Client-type devices are never redialled. They stay Disconnected until a
                        // new socket is passed to AcceptConnection.
                        if (ConnectionType == ICDDeviceConnectionType.DeviceIsServer)
                            AttemptReconnectionToServerDevice();
                        break;

                    case ICDDeviceConnectionState.WaitingForHandshake:
                        // No need to send Ping command: we've only established the connection and are waiting for the
                        // platform status message.
                        break;

                    case ICDDeviceConnectionState.Connected:
                        // SendPingCommand method is blocking; exception/return signal that we are back into Disconnected mode.
                        SendPingCommand();
                        break;
                }
            }
            finally
            {
                // Re-arms the one-shot timer unless the controller is Disabled. This keeps the
                // cycle going after failures, including ping timeouts.
                m_PingTimer.Enabled = (ConnectionState != ICDDeviceConnectionState.Disabled);
            }
        }

        private void OnHandshakeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Handshake timeout.
            if (ConnectionState == ICDDeviceConnectionState.WaitingForHandshake)
            {
                // Only acts if the handshake is still pending; a link that reached Connected in
                // the meantime is left alone.
                GoToDisconnectedConnectionState();
            }
        }

        private void AttemptReconnectionToServerDevice()
        {
            if (ConnectionType != ICDDeviceConnectionType.DeviceIsServer)
                return;

            try
            {
                // This constructor connects synchronously and throws on failure, blocking the
                // timer thread until it completes.
                TcpClient tcpClient = new TcpClient(Host, Port);
                GoToWaitingForHandshakeConnectionState(tcpClient);
            }
            catch (Exception ex)
            {
                // The controller stays Disconnected and the next tick tries again.
                ConnectionException = ex;
                GoToDisconnectedConnectionState();
                MessageBus.Send(new DeviceConnectionErrorMessage(ex, Host, Port));
                s_log.Error("Exception in AttemptReconnectionToServerDevice.", ex);
            }
        }

        private class SimpleCommandReceivedEventArgs : EventArgs
        {
            public SimpleCommandType Command { get; private set; }
            public CommandMessage SourceMessage { get; private set; }

            public SimpleCommandReceivedEventArgs(SimpleCommandType command, CommandMessage sourceMessage)
            {
                Command = command;
                SourceMessage = sourceMessage;
            }
        }

        // This method will block until a response to a Ping is received or a timeout occurs.
        private void SendPingCommand()
        {
            // Create the ping request message.
            CommandMessage pingRequest = new CommandMessage
            {
                Command = new CommandType { Item = SimpleCommandType.PING },
                MessageType = MessageType.Request,
                RequestId = m_NextRequestId.ToString("D6"),
                DeviceIdentification = DeviceInfo,
                RequestorIdentification = new DeviceIdentificationType
                {
                    DeviceName = Environment.MachineName,
                    DeviceCategoryNullable = DeviceCategoryType.ICD_CLIENT,
                    OEM = "Contoso Security Ltd",
                    DeviceType = "IntegrationApp"
                }
            };
            // Incremented after use, so the first ping carries "000000".
            ++m_NextRequestId;

            // Create something the reply handler can signal when it receives a response to the Ping.
            System.Threading.ManualResetEvent pingWaitEvent = new System.Threading.ManualResetEvent(false);

            // Temporary event handler to respond to the simple command response.
            EventHandler<SimpleCommandReceivedEventArgs> pingResponseHandler = (s, a) =>
            {
                // The reply must be an OK ping response from the connected device. A reply with an
                // empty RequestId is accepted as answering this ping.
                if (a.Command == SimpleCommandType.PING
                    && a.SourceMessage.MessageType == MessageType.Response
                    && a.SourceMessage.Status == ConfigurationStatusType.OK
                    && a.SourceMessage.DeviceIdentification.DeviceName == DeviceInfo.DeviceName
                    && (string.IsNullOrEmpty(a.SourceMessage.RequestId) || a.SourceMessage.RequestId == pingRequest.RequestId))
                {
                    // Runs on the read-loop thread and wakes the timer thread blocked in WaitOne.
                    pingWaitEvent.Set();
                }
            };
            // Subscribed before the write so that a fast reply is not missed.
            SimpleCommandReceivedEvent += pingResponseHandler;

            try
            {
                // Send the request using our ICDWriter
                m_IcdWriter.Write(pingRequest);

                // If we get a response, we're done.
                if (pingWaitEvent.WaitOne(MaxPingResponseTime))
                    return;

                // if we get here, we've hit a timeout: the command has not been responded
                throw new ICDDevicePingTimeoutException(DeviceInfo.DeviceName, Host, Port);
            }
            catch (Exception ex)
            {
                // A write failure or a timeout both drop the link to Disconnected. Reconnection
                // happens on a later tick.
                ConnectionException = ex;
                GoToDisconnectedConnectionState();
                MessageBus.Send(new DeviceConnectionErrorMessage(ex, Host, Port));
                s_log.Error("Exception in SendPingCommand", ex);
                return;
            }
            finally
            {
                // Removed in all cases so that later replies cannot signal this ping's event.
                SimpleCommandReceivedEvent -= pingResponseHandler;
            }
        }

        // Infinite loop method(!): continuously checks socket for message available.  Calls ProcessIcdMessage with messages received.
        private void ReadMessageLoop(TcpClient tcpClient)
        {
            // One reader per connection, used only on this loop's task.
            ICDReader reader = new ICDReader(tcpClient.GetStream());

            // Read errors are reported and reading continues. The end of the stream, or a socket
            // that reports not connected, ends the loop.
            while (tcpClient.Connected)
            {
                try
                {
                    object message = reader.Read();
                    if (message == null)
                        break; // the peer closed the connection
                    // Message types other than the four handled in ProcessIcdMessage are ignored.
                    ProcessIcdMessage(message);
                }
                // We get an XmlException if the socket is closed by another thread while we're calling reader.Read or waiting for input.
                catch (XmlException ex)
                {
                    MessageBus.Send(new ICDDataErrorMessage(ex, Host, Port));
                    s_log.Error("Exception in ReadMessageLoop", ex);
                }
                catch (ICDSerializationException ex)
                {
                    MessageBus.Send(new ICDDataErrorMessage(ex, Host, Port));
                    s_log.Error("Exception in ReadMessageLoop", ex);
                }
                catch (Exception ex)
                {
                    MessageBus.Send(new UnknownErrorMessage(ex));
                    s_log.Error("Exception in ReadMessageLoop", ex);
                }
            }

            tcpClient.Close();
            // Leaving the loop drops the controller to Disconnected, which sends a disconnected
            // message if it was Connected. A loop whose client is no longer the current link
            // (after Disconnect, or a newer connection) leaves the state alone.
            if (tcpClient == m_TcpClient)
                GoToDisconnectedConnectionState();
        }

        // This is the entry point for processing ICD messages that are XML deserialized by the ReadMessageLoop method.
        private void ProcessIcdMessage(object message)
        {
            // Note: DeviceDetection and DeviceStatus are no longer sent directly by ICD devices. They will only be generated
            //       internally by the GUI (using the PlatformStatus messages) and used for testing purposes.
            if (message is DeviceDetectionReport)
                OnDeviceDetectionReport(message as DeviceDetectionReport);
            else if (message is DeviceStatusReport)
                OnDeviceStatusReport(message as DeviceStatusReport);
            else if (message is PlatformStatusReport)
                OnPlatformStatusReport(message as PlatformStatusReport);
            else if (message is CommandMessage)
                OnCommandMessage(message as CommandMessage);
        }

        private void OnCommandMessage(CommandMessage commandMessage)
        {
            // Commands without a body are ignored. Only simple commands are forwarded, and the
            // only subscriber is a waiting ping.
            if (commandMessage.Command == null)
                return;

            if (commandMessage.Command.Item is SimpleCommandType)
            {
                SimpleCommandType simpleCommand = (SimpleCommandType)commandMessage.Command.Item;
                SimpleCommandReceivedEvent.SafeInvoke(this, new SimpleCommandReceivedEventArgs(simpleCommand, commandMessage));
            }
        }

        private void OnDeviceDetectionReport(DeviceDetectionReport detectionReport)
        {
            foreach (var detectionRecord in detectionReport.DeviceDetectionRecord)
            {
                string deviceName = detectionRecord.DeviceIdentification.DeviceName;
                string deviceType = detectionRecord.DeviceIdentification.DeviceType;

                // Only DetectionType items produce messages; other item kinds are skipped.
                foreach (var detection in detectionRecord.Items.OfType<DetectionType>())
                    MessageBus.Send(new ICDDeviceDetectionMessage(deviceName, deviceType, detection.DetectionEvent));
            }
        }

        private void OnDeviceStatusReport(DeviceStatusReport dsr)
        {
            string deviceName = dsr.DeviceIdentification.DeviceName;
            string deviceType = dsr.DeviceIdentification.DeviceType;

            // Device status arriving before the handshake is dropped. The first
            // PlatformStatusReport switches to Connected before its own device reports are
            // processed.
            if (ConnectionState == ICDDeviceConnectionState.WaitingForHandshake)
                return;

            StateType deviceState = GetDeviceState(dsr.Status);
            MessageBus.Send(new ICDDeviceStateChangeMessage(deviceName, deviceType, deviceState));
        }

        private void OnPlatformStatusReport(PlatformStatusReport psr)
        {
            // If this is the first platform status message we've received, change the connection state.
            if (ConnectionState == ICDDeviceConnectionState.WaitingForHandshake)
            {
                // Order matters: state to Connected, then the connected message, then
                // PlatformStatus, then per-device states. This way "Communications Restored"
                // precedes the device state events.
                GoToConnectedConnectionState(psr.PlatformIdentification);
                MessageBus.Send(new ICDPlatformConnectedMessage(psr, this));
            }
            else  // otherwise, just get update the detector and pipe data
            {
                MessageBus.Send(new ICDPlatformModifiedMessage(psr, this));
            }

            // Update detector and pipe information first, to send device messages in the correct sequence.
            PlatformStatus = psr;

            // Handle device detection and state change messages.
            ProcessPlatformStatusReport(psr);
        }

        private void ProcessPlatformStatusReport(PlatformStatusReport psr)
        {
            // Process event reports for this platform

            string deviceName = psr.PlatformIdentification.DeviceName;
            string deviceType = psr.PlatformIdentification.DeviceType;
            StateType deviceState = GetDeviceState(psr.Status);
            // Reported depth-first: this platform, then each sub-platform recursively, then this
            // platform's devices.
            MessageBus.Send(new ICDDeviceStateChangeMessage(deviceName, deviceType, deviceState));

            // Check for sub-platform status reports
            if (psr.PlatformStatusReport1 != null)
            {
                foreach (var subPsr in psr.PlatformStatusReport1)
                    ProcessPlatformStatusReport(subPsr);
            }

            // Process device status reports
            if (psr.DeviceStatusReport != null)
            {
                foreach (var subDsr in psr.DeviceStatusReport)
                    OnDeviceStatusReport(subDsr);
            }
        }

        private static StateType GetDeviceState(StatusType status)
        {
            // A missing status yields UNINITIALIZED, which CanonicalDeviceController does not
            // forward.
            StateType deviceState = StateType.UNINITIALIZED;
            if (status != null)
                deviceState = status.DeviceState;
            // DISABLED and DESELECTED are reported as one state, DESELECTED.
            if (deviceState == StateType.DISABLED) // Combine "Disabled" and "Deselected"
                deviceState = StateType.DESELECTED;
            return deviceState;
        }
    }
}
