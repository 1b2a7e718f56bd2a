using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using CALBETOR.Integration.App.OnGuard.Controllers;
using CALBETOR.Integration.App.OnGuard.Data;
using CALBETOR.Integration.App.OnGuard.Messages;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Xunit;

namespace CALBETOR.Tests
{
    /// <summary>
    /// Events to the DataConduIT stand-in through the app controller that the OnGuard program
    /// creates; the stand-in records each event it is sent in the file DATACONDUIT_EVENT_FILE.
    /// </summary>
    public class OnGuardTests : IDisposable
    {
        /// <summary>
        /// A new controller is made for each test instance. Dispose unregisters it from the default
        /// messenger so it stops receiving messages meant for later tests.
        /// </summary>
        private readonly OnGuardAppController m_App = new OnGuardAppController();
        /// <summary>
        /// GetTempFileName creates the file empty. Recorded can therefore open it with
        /// FileMode.Open before any event arrives, and it then yields an empty array, which
        /// TestDeviceReportsAServerThatCannotBeReached relies on.
        /// </summary>
        private readonly string m_EventFile = Path.GetTempFileName();

        public OnGuardTests()
        {
            // The variable is process-wide. It is set before the first message reaches the
            // controller, and Dispose clears it again.
            Environment.SetEnvironmentVariable("DATACONDUIT_EVENT_FILE", m_EventFile);
            // The connection has a null host and username. Under it, events are expected to be
            // recorded with User set to Environment.UserName (see
            // CanonicalEventsReachTheServerWithTheirFieldsCut).
            Connect(null, null);
        }

        public void Dispose()
        {
            // Resets the connection to the null host and user, as the constructor does, while the
            // controller is still registered to receive the message.
            Connect(null, null);
            Messenger.Default.Unregister(m_App);
            Environment.SetEnvironmentVariable("DATACONDUIT_EVENT_FILE", null);
            File.Delete(m_EventFile);
        }

        /// <summary>
        /// The connect message takes a SecureString, so the password is copied into one character
        /// by character, for example two AppendChar calls for "pw". A null password stays null
        /// rather than becoming an empty SecureString.
        /// </summary>
        private static void Connect(string host, string username, string password = null)
        {
            SecureString secure = null;
            if (password != null)
            {
                secure = new SecureString();
                foreach (char c in password)
                    secure.AppendChar(c);
            }
            Messenger.Default.Send(new ConnectDataConduITServerMessage(host, username, secure));
        }

        /// <summary>
        /// Read while the stand-in may be appending, so sharing its writes.
        /// </summary>
        private string[] Recorded
        {
            get
            {
                // FileShare.ReadWrite lets this open succeed while another handle has the file
                // open for writing. The default share of Read would fail against such a handle.
                using (var stream = new FileStream(m_EventFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private static string Line(string user, params string[] parameters)
        {
            // Builds one expected record with tab-separated fields and a fixed Source.
            // Line("operator", "Device=Site A") gives "SendIncomingEvent", "User=operator",
            // "Source=ExampleSensorVendor", "Device=Site A" joined by tabs.
            return "SendIncomingEvent\tUser=" + user + "\tSource=ExampleSensorVendor\t" + string.Join("\t", parameters);
        }

        [Fact]
        public void CanonicalEventsReachTheServerWithTheirFieldsCut()
        {
            using (var status = new Recorder<ServerConnectionStatusMessage>())
            {
                // The lengths 95 and 2100 are above the cuts the expected lines apply: the
                // sub-device name is cut to its first 80 characters and the description to its
                // first 2000.
                string longZone = new string('z', 95), longText = new string('t', 2100);
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "North Fence", "APU1.Z1", "Intrusion"));
                // The zone name equals the site name here. The expected line for this event has no
                // SubDevice field at all.
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Site A", "APU1", "Communications Lost"));
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", longZone, "APU1.Z2", longText));

                // Events reach the file asynchronously, so the test polls until three lines are
                // there before comparing them in send order.
                Assert.True(Wait.Until(() => Recorded.Length == 3));
                string user = Environment.UserName;
                Assert.Equal(new[]
                {
                    Line(user, "Device=Site A", "SubDevice=North Fence", "Description=Intrusion"),
                    Line(user, "Device=Site A", "Description=Communications Lost"),
                    Line(user, "Device=Site A", "SubDevice=" + longZone.Substring(0, 80), "Description=" + longText.Substring(0, 2000))
                }, Recorded);
                // One connection status message is expected per event, three in all, and every one
                // must report Connected.
                Assert.True(Wait.Until(() => status.All.Count == 3));
                Assert.All(status.All, m => Assert.Equal(ServerConnectionStatus.Connected, m.Status));
            }
        }

        [Fact]
        public void TestDeviceSendsTheTestEventsAtOnce()
        {
            // The callback fails the test if any failure text is passed. Recorded is read right
            // after Send with no waiting, so all three test events must already be in the file
            // when Send returns.
            Messenger.Default.Send(new TestICDDeviceMessage("APU1.Z1", "Detector", failure => Assert.Fail(failure)));

            // Takes the last tab-separated field of each line and strips "Description=", so the
            // expected order of the events is DamperPositionChanged, ENABLED, ERROR.
            Assert.Equal(new[] { "DamperPositionChanged", "ENABLED", "ERROR" },
                         Recorded.Select(l => l.Split('\t').Last().Replace("Description=", "")));
            // The detector APU1.Z1 is expected under Device=APU1 with SubDevice=APU1.Z1 on every
            // line.
            Assert.All(Recorded, l => Assert.Contains("\tDevice=APU1\tSubDevice=APU1.Z1\t", l));
        }

        [Fact]
        public void TestDeviceReportsAnEventTheServerCannotRecord()
        {
            // Points the event file at the temp folder itself rather than at a file. This is the
            // case in which the test expects the event not to be recorded. The m_EventFile field
            // is unchanged, so Dispose still deletes the temp file.
            Environment.SetEnvironmentVariable("DATACONDUIT_EVENT_FILE", Path.GetTempPath());
            string failure = null;
            using (var errors = new Recorder<DataConduITErrorMessage>())
            using (var status = new Recorder<ServerConnectionStatusMessage>())
            {
                Messenger.Default.Send(new TestICDDeviceMessage("APU1", "Platform", text => failure = text));

                // Exactly one error message is expected. Its text must be the description handed
                // to the failure callback after "Generic failure" and a CRLF.
                var error = errors.All.Single();
                Assert.StartsWith("The event could not be recorded", error.Description);
                Assert.Equal("Communications Lost", error.EventText);
                Assert.Equal("Generic failure\r\n" + error.Description, failure);
                // The failed record also yields exactly one status message, and it reports
                // Disconnected.
                Assert.Equal(ServerConnectionStatus.Disconnected, status.All.Single().Status);
            }
        }

        [Fact]
        public void TestDeviceReportsAServerThatCannotBeReached()
        {
            // Names under the .invalid top-level domain are reserved and never resolve, so this
            // host cannot be reached.
            Connect("onguard.invalid", "operator", "pw");
            string failure = null;

            Messenger.Default.Send(new TestICDDeviceMessage("APU1", "Platform", text => failure = text));

            // The failure text must be the program's connection error resource. Nothing may reach
            // the event file.
            Assert.Equal(CALBETOR.Integration.App.OnGuard.Globalization.Resources.OnGuardConnectionErrorMessage, failure);
            Assert.Empty(Recorded);
        }

        [Fact]
        public void RemoteServerUsesTheCredentialsAndAnUnreachableOneDoesNotStopTheQueue()
        {
            using (var info = new Recorder<DataConduITServerInfoMessage>())
            using (var status = new Recorder<ServerConnectionStatusMessage>())
            {
                Connect("onguard.invalid", "operator", "pw");
                Messenger.Default.Send(new GetDataConduITServerInfoMessage());
                // info.All is read right after Send without waiting, so the info reply must be
                // sent during the GetDataConduITServerInfoMessage call.
                Assert.Equal("onguard.invalid", info.All.Single().Host);
                Assert.Equal("operator", info.All.Single().Username);
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Gate", "APU1.Z1", "Tamper"));
                // The Tamper event sent to the unreachable host must first produce a Disconnected
                // status.
                status.WaitFor(m => m.Status == ServerConnectionStatus.Disconnected);

                Connect(Environment.MachineName, "operator", "pw");
                Messenger.Default.Send(new CanonicalDeviceMessage("Site A", "Gate", "APU1.Z1", "Secure"));

                Assert.True(Wait.Until(() => Recorded.Length == 1));
                // Only the Secure event sent after reconnecting is recorded; the earlier Tamper is
                // not retried. The user field now shows the connect message's username, operator,
                // not the machine user.
                Assert.Equal(Line("operator", "Device=Site A", "SubDevice=Gate", "Description=Secure"), Recorded[0]);
                status.WaitFor(m => m.Status == ServerConnectionStatus.Connected);
            }
        }

        [Fact]
        public void OnGuardSettingsKeepTheServerAndAnEncryptedPassword()
        {
            string file = Path.GetTempFileName();
            using (var info = new Recorder<DataConduITServerInfoMessage>())
            {
                Connect("onguard-host", "operator", "s3cret!");
                Messenger.Default.Send(new SaveConfigurationMessage(file));

                string json = File.ReadAllText(file);
                // The plain password must not appear anywhere in the saved JSON, though an
                // encrypted form must be present.
                Assert.DoesNotContain("s3cret!", json);
                var saved = JsonConvert.DeserializeObject<OnGuardApplicationSettings>(json);
                Assert.Equal("onguard-host", saved.DataConduITServer.HostName);
                Assert.Equal("operator", saved.DataConduITServer.Username);
                Assert.NotEmpty(saved.DataConduITServer.EncryptedPassword);

                // After defaults are restored, the host reads back as an empty string and the
                // password as null.
                Messenger.Default.Send(new DefaultConfigurationMessage());
                Messenger.Default.Send(new GetDataConduITServerInfoMessage());
                Assert.Equal("", info.All.Last().Host);
                Assert.Null(info.All.Last().Password);

                Messenger.Default.Send(new LoadConfigurationMessage(file));
                Messenger.Default.Send(new GetDataConduITServerInfoMessage());
                var loaded = info.All.Last();
                Assert.Equal("onguard-host", loaded.Host);
                Assert.Equal("operator", loaded.Username);
                Assert.Equal("s3cret!", new NetworkCredential("", loaded.Password).Password);
            }
            File.Delete(file);
        }

        [Fact]
        public void TheProgramReadsItsStringsFromItsManifest()
        {
            // The label must come from the program's resources with the text "Password:".
            Assert.Equal("Password:", CALBETOR.Integration.App.OnGuard.Globalization.Resources.DataConduITPasswordLabel);
        }
    }
}
