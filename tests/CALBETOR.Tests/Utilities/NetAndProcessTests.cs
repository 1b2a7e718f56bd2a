/*
 * Integration tests on real loopback sockets and a child shell process. They cover a UDP server
 * shared per port through a manager, a TCP server that raises an event for each accepted link, and
 * a monitor that reports when a process exits. Every wait is bounded to five seconds through
 * ManualResetEventSlim or socket timeouts. The UDP test also fixes the rule that starts are
 * counted: the server keeps running until it has been stopped as many times as it was started.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALBETOR.Utilities.Monitoring;
using CALBETOR.Utilities.Net;
using Xunit;

namespace CALBETOR.Tests.Utilities
{
    public class NetAndProcessTests
    {
        [Fact]
        public void UDPServerReceivesSendsAndStopsOnTheLastRun()
        {
            // Asking for the same port again returns the same instance.
            UDPServer server = UDPManager.GetServer(UDPServer.AnyPort);
            Assert.Same(server, UDPManager.GetServer(UDPServer.AnyPort));
            NetworkDataReceivedEventArgs received = null;
            var arrived = new ManualResetEventSlim();
            EventHandler<NetworkDataReceivedEventArgs> handler = (s, e) => { received = e; arrived.Set(); };
            server.ReceivedDataEvent += handler;
            server.Start();
            // Starting twice means it takes two Stop calls to stop the server, as the assertions
            // near the end check.
            server.Start();
            try
            {
                // Port 0 lets the system choose a free port for the peer.
                using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    int peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                    peer.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, server.Port));

                    Assert.True(arrived.Wait(5000));
                    Assert.Equal(new byte[] { 1, 2, 3 }, received.Data);
                    Assert.Equal(IPAddress.Loopback, received.RemoteAddress);
                    Assert.Equal(peerPort, received.RemotePort);

                    // Send returns the number of bytes sent and uses the server's own socket, so
                    // the datagram arrives from server.Port.
                    Assert.Equal(2, server.Send(new byte[] { 9, 8 }, IPAddress.Loopback, peerPort));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    peer.Client.ReceiveTimeout = 5000;
                    Assert.Equal(new byte[] { 9, 8 }, peer.Receive(ref from));
                    Assert.Equal(server.Port, from.Port);

                    // The static SendData works without a running server instance.
                    Assert.Equal(1, UDPServer.SendData(new byte[] { 7 }, IPAddress.Loopback, peerPort));
                    Assert.Equal(new byte[] { 7 }, peer.Receive(ref from));

                    // The helper thread waits for the request and replies to whatever endpoint
                    // sent it, which gives SendReceiveData an answer within its 5000 ms timeout.
                    var answer = new Thread(() => { peer.Receive(ref from); peer.Send(new byte[] { 6 }, 1, from); });
                    answer.Start();
                    NetworkDataReceivedEventArgs reply = UDPServer.SendReceiveData(new byte[] { 5 }, IPAddress.Loopback, peerPort, 5000);
                    answer.Join();
                    Assert.Equal(new byte[] { 6 }, reply.Data);
                    // from holds the port that sent the request, and the reply is expected on that
                    // same local port.
                    Assert.Equal(from.Port, reply.LocalPort);
                }

                server.Stop();
                // This Stop only balances the second Start, so the server is still running.
                Assert.True(server.IsRunning);
            }
            finally
            {
                server.Stop();
                server.ReceivedDataEvent -= handler;
            }
            Assert.False(server.IsRunning);
            // Sending through a stopped server throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => server.Send(new byte[1], IPAddress.Loopback, 9));
            Assert.Throws<ArgumentNullException>(() => UDPServer.SendData(null, IPAddress.Loopback, 9));

            // A start that fails before the socket is bound leaves the server stopped.
            UDPServer unbindable = UDPManager.GetServer(70000);
            // 70000 is above the largest port number, 65535, so Start throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => unbindable.Start());
            Assert.False(unbindable.IsRunning);
        }

        [Fact]
        public void TCPServerRaisesAConnectedLinkAndRefusesASecondStart()
        {
            // Listening on port 0 finds a free port, and the probe then releases it so the TCP
            // server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var server = new TCPServer();
            TCPLinkEventArgs connected = null;
            var arrived = new ManualResetEventSlim();
            server.TCPLinkConnectedEvent += (s, e) => { connected = e; arrived.Set(); };
            server.Start(port);
            try
            {
                // A second Start while running throws, whether or not the port is the same.
                Assert.Throws<InvalidOperationException>(() => server.Start(port));
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    Assert.True(arrived.Wait(5000));
                    Assert.True(connected.Link.Connected);
                }
            }
            finally
            {
                server.Stop();
            }
            Assert.False(server.IsRunning);
        }

        [Fact]
        public void ProcessExitMonitorReportsTheExitCode()
        {
            // Runs sh, which exits with code 3 after 0.2 s, so a shell must be on the path.
            var process = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 0.2; exit 3\"") { UseShellExecute = false });
            var monitor = new ProcessExitMonitor { MonitoredProcess = process };
            ProcessExitedEventArgs exited = null;
            MonitorEventArgs baseEvent = null;
            var done = new ManualResetEventSlim();
            monitor.ProcessExitedEvent += (s, e) => exited = e;
            // The test relies on ProcessExitedEvent having fired by the time MonitorEvent signals,
            // and on both events carrying the same args object.
            monitor.MonitorEvent += (s, e) => { baseEvent = e; done.Set(); };

            monitor.StartMonitor();

            Assert.True(done.Wait(5000));
            Assert.Equal(3, exited.ExitCode);
            Assert.Same(process, exited.Process);
            Assert.Same(exited, baseEvent);
        }

        [Fact]
        public void ProcessExitMonitorNeedsAStartedProcess()
        {
            // The process is configured but never started, so there is nothing to monitor and
            // StartMonitor throws.
            var monitor = new ProcessExitMonitor { MonitoredProcess = new Process { StartInfo = new ProcessStartInfo("true") } };
            Assert.Throws<InvalidOperationException>(() => monitor.StartMonitor());
        }
    }
}
