/*
 * Checks what an XProtectAppController sends to an XProtect server, played here by TextServer on
 * 127.0.0.1. Each event is expected to arrive as its own connection carrying text of the form
 * "panel:zone:CODE". TextServer accepts connections one at a time on a background task and stores
 * each connection's text once the sender closes it. Stopping the listener ends that task. Every
 * test gets a fresh controller connected to a fresh TextServer. ClosedPort supplies a port whose
 * listener has already been stopped, which the tests use as an unreachable server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CALBETOR.Integration.App.XProtect.Controllers;
using CALBETOR.Integration.App.XProtect.Messages;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace CALBETOR.Tests.HeadEnd
{
    /// <summary>
    /// A TcpListener on 127.0.0.1 standing for the XProtect server: it keeps the text of each
    /// connection it accepts.
    /// </summary>
    internal sealed class TextServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. The constructor reads the chosen port back once
        /// the listener has started.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> m_Received = new List<string>();

        public int Port { get; private set; }

        public TextServer()
        {
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Connections are served one at a time. ReadToEnd returns only when the sender
                    // closes its side, so a client that holds its connection open delays every
                    // later one.
                    while (true)
                        using (var client = m_Listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream()))
                        {
                            string text = reader.ReadToEnd();
                            // The test thread reads the list while this task adds to it, so both
                            // sides take the same lock.
                            lock (m_Received) m_Received.Add(text);
                        }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The texts received for one panel; events of other tests still queued may come too.
        /// </summary>
        public List<string> ReceivedFor(string panel)
        {
            // The colon in the prefix keeps "Site A" from matching a panel such as "Site AB".
            // ToList copies the matches under the lock, so callers get a snapshot they can
            // enumerate safely.
            lock (m_Received) return m_Received.Where(t => t.StartsWith(panel + ":")).ToList();
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending AcceptTcpClient throw, which ends the
            // background loop through its catch.
            m_Listener.Stop();
        }
    }

    public class XProtectTests : IDisposable
    {
        private readonly XProtectAppController m_App = new XProtectAppController();
        private readonly TextServer m_Server = new TextServer();

        public XProtectTests()
        {
            Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", m_Server.Port));
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(m_App);
            m_Server.Dispose();
        }

        /// <summary>
        /// Starts a TextServer and disposes it at once. The returned port had a listener that is
        /// now stopped, so connecting to it is expected to fail.
        /// </summary>
        private static int ClosedPort()
        {
            using (var closed = new TextServer())
                return closed.Port;
        }

        [Fact]
        public void CanonicalEventsReachTheServerAsText()
        {
            using (var errors = new Recorder<XProtectErrorMessage>())
            using (var status = new Recorder<ServerConnectionStatusMessage>())
            {
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "North Fence", "APU1.Z1", "Intrusion"));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "North Fence", "APU1.Z1", "Secure"));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Site A", "APU1", "Secure"));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Site A", "APU1", "Communications Lost"));
                Assert.True(Wait.Until(() => m_Server.ReceivedFor("Site A").Count == 4));
                // Expected mappings: Intrusion on a zone gives ALARM, Secure on a zone gives
                // FAULTOFF, Secure on the platform (zone equal to site) gives an empty zone with
                // TAMPEROFF, and Communications Lost gives COMMFAILON. The texts arrive in send
                // order.
                Assert.Equal(new[] { "Site A:North Fence:ALARM", "Site A:North Fence:FAULTOFF", "Site A::TAMPEROFF", "Site A::COMMFAILON" }, m_Server.ReceivedFor("Site A"));
                Assert.True(Wait.Until(() => status.All.Last().Status == ServerConnectionStatus.Connected));

                Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", ClosedPort()));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Z2", "APU1.Z2", "Fault"));
                // The predicate accepts anything, so this takes the first error message.
                var error = errors.WaitFor(e => true);
                Assert.Equal("APU1.Z2", error.DeviceName);
                // The error carries the device name and the exact text that could not be
                // delivered: Fault on zone Z2 gives FAULTON.
                Assert.Equal("Site A:Z2:FAULTON", error.EventText);
                Assert.True(Wait.Until(() => status.All.Last().Status == ServerConnectionStatus.Disconnected));

                Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", m_Server.Port));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Z2", "APU1.Z2", "Tamper"));
                // The count of five is the four earlier texts plus Tamper. The failed Fault text
                // is not expected among them, so index 4 is the Tamper text.
                Assert.True(Wait.Until(() => m_Server.ReceivedFor("Site A").Count == 5));
                Assert.Equal("Site A:Z2:TAMPERON", m_Server.ReceivedFor("Site A")[4]);
                Assert.True(Wait.Until(() => status.All.Last().Status == ServerConnectionStatus.Connected));
            }
        }

        [Fact]
        public void TestDeviceSendsTheTestEventsAtOnce()
        {
            Messenger.Default.Send(new TestICDDeviceMessage("XP1", "Platform", failure => Assert.Fail(failure)));

            Assert.True(Wait.Until(() => m_Server.ReceivedFor("XP1").Count == 4));
            // The platform test device yields four texts. The last two carry an empty zone and an
            // empty code.
            Assert.Equal(new[] { "XP1::COMMFAILON", "XP1::COMMFAILOFF", "XP1::", "XP1::" }, m_Server.ReceivedFor("XP1"));
        }

        [Fact]
        public void TestDeviceReportsAnUnreachableServer()
        {
            Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", ClosedPort()));
            string failure = null;

            Messenger.Default.Send(new TestICDDeviceMessage("APU1.Z1", "Detector", text => failure = text));

            Assert.StartsWith("Test failure:", failure);
            // With the server unreachable, the failure text must start with "Test failure:" and
            // name the first test event and the device it was sent to.
            Assert.Contains("'DamperPositionChanged' to 'APU1.Z1'", failure);
        }

        [Fact]
        public void ExportEventListWritesItsSectionsFromTheDeviceTree()
        {
            string file = Path.GetTempFileName();
            // The plain object only serves as a registration token. Its handler answers the
            // controller's tree request with APU1 holding zones Z1 and Z2.
            var devicesView = new object();
            Messenger.Default.Register<RequestDeviceNameTreeMessage>(devicesView, m =>
            {
                var tree = new DeviceNameTreeMessage();
                tree.Tree["APU1"] = new[] { "APU1.Z1", "APU1.Z2" };
                Messenger.Default.Send(tree);
            });
            try
            {
                Messenger.Default.Send(new ExportEventListMessage(file));

                // Three sections, each headed by a title and separated by a blank line, with every
                // entry quoted. Zone entries list both zones, and platform entries (COMMFAIL,
                // TAMPER) have an empty zone.
                Assert.Equal(new[]
                {
                    "Intrusions", "\"APU1:APU1.Z1:ALARM\"", "\"APU1:APU1.Z2:ALARM\"", "",
                    "Trouble Details (On)", "\"APU1:APU1.Z1:FAULTON\"", "\"APU1:APU1.Z2:FAULTON\"", "\"APU1::COMMFAILON\"", "\"APU1::TAMPERON\"", "",
                    "Trouble Details (Off)", "\"APU1:APU1.Z1:FAULTOFF\"", "\"APU1:APU1.Z2:FAULTOFF\"", "\"APU1::COMMFAILOFF\"", "\"APU1::TAMPEROFF\""
                }, File.ReadAllLines(file));
            }
            finally
            {
                // Unregistering in finally stops this handler from answering tree requests in
                // other tests, even when an assertion fails.
                Messenger.Default.Unregister(devicesView);
                File.Delete(file);
            }
        }
    }
}
