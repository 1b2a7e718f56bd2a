/*
 * Tests how the controller that the XProtect program creates manages ICD device connections, using
 * DevicePeer as the device on 127.0.0.1. Connections are dialled out via
 * AddDeviceConnectionMessage or accepted through the TCP listen server. m_Lists records the
 * controller-list messages and m_Events the canonical events, and the tests wait on these to see
 * controllers appear, connect, drop and redial. Dial requests the link, waits for the peer to
 * accept it, sends the platform report and waits for the Connected state. Dispose disconnects
 * every controller the tests added, stops the listen server and clears the reported-name settings
 * of the shared CanonicalDeviceController singleton.
 */
using System;
using System.Linq;
using CALBETOR.ICD;
using CALBETOR.Integration.App.XProtect.Controllers;
using CALBETOR.Integration.App.XProtect.Messages;
using CALBETOR.Integration.Controllers;
using CALBETOR.Integration.Data;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace CALBETOR.Tests.Integration
{
    /// <summary>
    /// Device jobs through the app controller that the XProtect program creates, on the default
    /// messenger, with a device peer on 127.0.0.1.
    /// </summary>
    public class DeviceJobTests : IDisposable
    {
        private readonly XProtectAppController m_App = new XProtectAppController();
        /// <summary>
        /// Both recorders are created together with the test instance, so they capture messages
        /// from the first one sent.
        /// </summary>
        private readonly Recorder<ListDeviceControllersMessage> m_Lists = new Recorder<ListDeviceControllersMessage>();
        private readonly Recorder<CanonicalDeviceMessage> m_Events = new Recorder<CanonicalDeviceMessage>();

        public DeviceJobTests()
        {
            // Events go on to an XProtect server on this machine that nobody runs.
            using (var closed = new DevicePeer())
                Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", closed.Port));
        }

        public void Dispose()
        {
            // Disconnects every controller that any list message added. The ping test shows that a
            // dropped controller dials again, so one left running could reach a later test's peer.
            foreach (var list in m_Lists.All)
                foreach (var controller in list.AddedControllers)
                    controller.Disconnect();
            Messenger.Default.Send(new DisableTCPListenServerMessage());
            Messenger.Default.Unregister(m_App);
            m_Lists.Dispose();
            m_Events.Dispose();
            // CanonicalDeviceController.Instance outlives the test instance. The renames made in
            // DetectionsCarryTheReportedNames would otherwise carry over into later tests.
            CanonicalDeviceController.Instance.SetCurrentSettings(new ReportedNameDictionarySettings());
        }

        private ICDDeviceController Dial(DevicePeer device, params DeviceStatusReport[] devices)
        {
            Messenger.Default.Send(new AddDeviceConnectionMessage("127.0.0.1", device.Port));
            // Waits for the list message that adds a controller for this peer's port and takes its
            // first added controller.
            var controller = m_Lists.WaitFor(m => m.AddedControllers.Any(c => c.Port == device.Port)).AddedControllers[0];
            Assert.True(Wait.Until(() => device.IsConnected));
            // The platform report can go out only after the peer has accepted the connection. The
            // controller reaches Connected only after receiving it.
            device.Send(DevicePeer.Platform("APU1", devices));
            Assert.True(Wait.Until(() => controller.ConnectionState == ICDDeviceConnectionState.Connected));
            return controller;
        }

        private string[] EventsOf(string icdDeviceName)
        {
            // Returns event names for one ICD device name in arrival order, regardless of any
            // reported-name changes.
            return m_Events.All.Where(e => e.ICDDeviceName == icdDeviceName).Select(e => e.EventName).ToArray();
        }

        [Fact]
        public void DialledDeviceConnectsAndReportsItsStates()
        {
            using (var device = new DevicePeer())
            {
                var controller = Dial(device,
                    DevicePeer.Device("APU1.Z1", StateType.ENABLED),
                    DevicePeer.Device("APU1.Z2", StateType.UNINITIALIZED),
                    DevicePeer.Device("APU1.Z3", StateType.DISABLED),
                    DevicePeer.Device("APU1.Z4", StateType.ERROR),
                    DevicePeer.Device("APU1.HZ", StateType.ERROR, CanonicalDeviceController.c_HyperzoneDeviceType));

                Assert.Equal(ICDDeviceConnectionType.DeviceIsServer, controller.ConnectionType);
                Assert.Equal("APU1", controller.DeviceInfo.DeviceName);
                Assert.Equal("M1", controller.DeviceInfo.Model);
                // Only the APU1.Z4 event is awaited. The checks that follow expect all the other
                // events to have arrived before it.
                m_Events.WaitFor(e => e.ICDDeviceName == "APU1.Z4");
                // The platform gives Communications Restored and then ENABLED. UNINITIALIZED and
                // DISABLED devices give no event, and neither does the hyperzone device, even in
                // ERROR.
                Assert.Equal(new[] { "Communications Restored", "ENABLED" }, EventsOf("APU1"));
                Assert.Equal(new[] { "ENABLED" }, EventsOf("APU1.Z1"));
                Assert.Empty(EventsOf("APU1.Z2"));
                Assert.Empty(EventsOf("APU1.Z3"));
                Assert.Empty(EventsOf("APU1.HZ"));
                var z4 = m_Events.All.Single(e => e.ICDDeviceName == "APU1.Z4");
                Assert.Equal("APU1", z4.RootDeviceName);
                Assert.Equal("ERROR", z4.EventName);

                int lists = m_Lists.All.Count;
                Messenger.Default.Send(new AddDeviceConnectionMessage("127.0.0.1", device.Port));
                Assert.Equal(lists, m_Lists.All.Count);
                // Adding the same host and port a second time must produce no new list message,
                // and the peer must still have accepted only one connection.
                Assert.Equal(1, device.Accepted);
            }
        }

        [Fact]
        public void DeviceDialsInToTheListenServer()
        {
            // A stop sent right after a start, before the listen task has its listener, ends it.
            var toggle = System.Threading.Tasks.Task.Run(() =>
            {
                Messenger.Default.Send(new EnableTCPListenServerMessage(0));
                Messenger.Default.Send(new DisableTCPListenServerMessage());
            });
            // The start and stop run on a pool thread so that a hang is caught by the five-second
            // timeout instead of blocking the test.
            Assert.True(toggle.Wait(5000), "the listen server did not stop");

            using (var started = new Recorder<TCPListenServerStartedMessage>())
            using (var stopped = new Recorder<TCPListenServerStoppedMessage>())
            {
                Messenger.Default.Send(new EnableTCPListenServerMessage(0));
                started.WaitFor(m => true);
                var settings = new ApplicationSettings();
                m_App.WriteApplicationSettings(settings);
                Assert.True(settings.TCPListenServer.IsEnabled);

                using (var device = DevicePeer.Dial(settings.TCPListenServer.Port))
                {
                    var controller = m_Lists.WaitFor(m => m.AddedControllers.Count == 1).AddedControllers[0];
                    // A controller created from an accepted connection reports DeviceIsClient,
                    // whereas a dialled one reports DeviceIsServer.
                    Assert.Equal(ICDDeviceConnectionType.DeviceIsClient, controller.ConnectionType);
                    device.Send(DevicePeer.Platform("APU1"));
                    Assert.True(Wait.Until(() => controller.ConnectionState == ICDDeviceConnectionState.Connected));
                }

                Messenger.Default.Send(new DisableTCPListenServerMessage());
                stopped.WaitFor(m => true);
                m_App.WriteApplicationSettings(settings);
                // After the stop, the settings must show the listen server as disabled.
                Assert.False(settings.TCPListenServer.IsEnabled);
            }
        }

        [Fact]
        public void AnsweredPingKeepsTheLinkAndAnUnansweredOneDropsAndRedials()
        {
            using (var errors = new Recorder<DeviceConnectionErrorMessage>())
            using (var answering = new DevicePeer())
            using (var silent = new DevicePeer { AnswerPings = false })
            {
                var kept = Dial(answering);
                var dropped = Dial(silent);

                // The silent peer never answers pings. Within 15 seconds its controller must
                // report an error whose source is a ping timeout, found by type name.
                var error = errors.WaitFor(e => e.Port == silent.Port, 15000);
                Assert.Equal(ICDDeviceConnectionState.Disconnected, dropped.ConnectionState);
                Assert.Equal("ICDDevicePingTimeoutException", error.SourceException.GetType().Name);
                Assert.True(answering.PingsAnswered >= 1);
                // The peer that answers pings must have answered at least one and must still be
                // connected.
                Assert.Equal(ICDDeviceConnectionState.Connected, kept.ConnectionState);

                // After dropping, the controller must dial the silent peer again, so the peer's
                // second accepted connection is awaited for up to 12 seconds.
                Assert.True(Wait.Until(() => silent.Accepted == 2, 12000), "the silent device was not dialled again");
            }
        }

        [Fact]
        public void DetectionsCarryTheReportedNames()
        {
            using (var device = new DevicePeer())
            {
                Dial(device, DevicePeer.Device("APU1.Z1", StateType.ENABLED));
                device.Send(DevicePeer.Detection("APU1.Z1", DetectionEventType.CommsRestored));
                device.Send(DevicePeer.Detection("APU1.Z1", DetectionEventType.Intrusion));
                var raw = m_Events.WaitFor(e => e.EventName == "Intrusion");
                Assert.Equal("APU1", raw.RootDeviceName);
                // Before any rename, the root and device names are the ICD names as reported.
                Assert.Equal("APU1.Z1", raw.DeviceName);

                // The root APU1 is renamed to "Site A" and zone APU1.Z1 to "North Fence".
                // ICDDeviceName keeps the original name.
                Messenger.Default.Send(new ReportedNameChangedMessage(true, "APU1", "Site A", "APU1"));
                Messenger.Default.Send(new ReportedNameChangedMessage(false, "APU1.Z1", "North Fence", "APU1.Z1"));
                device.Send(DevicePeer.Detection("APU1.Z1", DetectionEventType.Tamper));
                var named = m_Events.WaitFor(e => e.EventName == "Tamper");
                Assert.Equal("Site A", named.RootDeviceName);
                Assert.Equal("North Fence", named.DeviceName);
                Assert.Equal("APU1.Z1", named.ICDDeviceName);

                // The last two arguments are swapped relative to the earlier call, which turns the
                // zone name back into APU1.Z1.
                Messenger.Default.Send(new ReportedNameChangedMessage(false, "APU1.Z1", "APU1.Z1", "North Fence"));
                device.Send(DevicePeer.Detection("APU1.Z1", DetectionEventType.Secure));
                Assert.Equal("APU1.Z1", m_Events.WaitFor(e => e.EventName == "Secure").DeviceName);
                // The CommsRestored detection must not appear under that raw name among the zone's
                // events.
                Assert.DoesNotContain("CommsRestored", EventsOf("APU1.Z1"));
            }
        }

        [Fact]
        public void RemovedDeviceIsDisconnectedAndLeavesTheList()
        {
            using (var device = new DevicePeer())
            {
                var controller = Dial(device);

                Messenger.Default.Send(new RemoveDeviceControllerMessage(controller));

                // Removal leaves the controller in the Disabled state rather than Disconnected. It
                // is checked right after Send without waiting, as is the list message.
                Assert.Equal(ICDDeviceConnectionState.Disabled, controller.ConnectionState);
                var list = m_Lists.All.Last();
                Assert.Contains(controller, list.RemovedControllers);
                Assert.DoesNotContain(controller, list.CurrentControllers);
                // The platform's last event must be Communications Lost.
                Assert.Equal("Communications Lost", EventsOf("APU1").Last());
            }
        }

        [Fact]
        public void PeerThatClosesDropsTheLink()
        {
            using (var unknown = new Recorder<UnknownErrorMessage>())
            using (var device = new DevicePeer())
            {
                var controller = Dial(device);

                device.CloseConnection();

                // When the peer closes its side, the controller must drop to Disconnected within
                // three seconds, send Communications Lost and report no unknown error.
                Assert.True(Wait.Until(() => controller.ConnectionState == ICDDeviceConnectionState.Disconnected, 3000));
                m_Events.WaitFor(e => e.ICDDeviceName == "APU1" && e.EventName == "Communications Lost");
                Assert.Empty(unknown.All);
            }
        }

        [Fact]
        public void UnreadableXmlIsReportedAndTheLinkStaysUp()
        {
            using (var dataErrors = new Recorder<ICDDataErrorMessage>())
            using (var device = new DevicePeer())
            {
                var controller = Dial(device);

                device.SendRaw("<Bogus><Thing/></Bogus>");
                device.SendRaw("<DeviceStatusReport></Broken>");
                device.Send(DevicePeer.Detection("APU1.Z1", DetectionEventType.Fault));

                m_Events.WaitFor(e => e.EventName == "Fault");
                Assert.Equal(2, dataErrors.All.Count);
                // The first text is well-formed XML of an unknown element and gives
                // ICDSerializationException. The second is malformed XML and gives XmlException.
                // The Fault detection sent after them is awaited first, so both errors are in by
                // then, and the link stays Connected.
                Assert.IsType<ICDSerializationException>(dataErrors.All[0].SourceException);
                Assert.IsType<System.Xml.XmlException>(dataErrors.All[1].SourceException);
                Assert.Equal(device.Port, dataErrors.All[0].Port);
                Assert.Equal(ICDDeviceConnectionState.Connected, controller.ConnectionState);
            }
        }
    }
}
