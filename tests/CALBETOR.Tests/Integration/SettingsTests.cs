/*
 * Drives the XProtect app controller through the shared default messenger to save settings to a
 * JSON file, reset them to defaults and load them back. It also covers a failed load and the JSON
 * save and load of WcfCommunicationSettings. Each test creates its own controller and temp folder,
 * and Dispose undoes that setup. Current reads the controller's live settings by having it fill a
 * fresh settings object.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using CALBETOR.Integration.App.XProtect.Controllers;
using CALBETOR.Integration.App.XProtect.Data;
using CALBETOR.Integration.App.XProtect.Messages;
using CALBETOR.Integration.Controllers;
using CALBETOR.Integration.Data;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Xunit;

namespace CALBETOR.Tests.Integration
{
    /// <summary>
    /// Settings saved, reset and loaded through each program's app controller and its JSON file.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, and xUnit builds one instance per test, so each test writes
        /// into its own folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "calbetor-settings-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Records every ListDeviceControllersMessage from construction on, so Dispose can
        /// disconnect the controllers they added and one test can count the announcements.
        /// </summary>
        private readonly Recorder<ListDeviceControllersMessage> m_Lists = new Recorder<ListDeviceControllersMessage>();
        private AppController m_App;

        public SettingsTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // Resets the singleton controllers to defaults, then disconnects the recorded
            // controllers and unregisters the app. This keeps devices, listeners and reported
            // names from one test out of the shared messenger state the next test sees.
            Messenger.Default.Send(new DefaultConfigurationMessage());
            foreach (var controller in m_Lists.All.SelectMany(l => l.AddedControllers))
                controller.Disconnect();
            Messenger.Default.Unregister(m_App);
            m_Lists.Dispose();
            Directory.Delete(m_Folder, true);
        }

        private string FileNamed(string name)
        {
            return Path.Combine(m_Folder, name);
        }

        private ApplicationSettings Current(ApplicationSettings settings)
        {
            m_App.WriteApplicationSettings(settings);
            return settings;
        }

        [Fact]
        public void XProtectSettingsAreSavedResetAndLoaded()
        {
            m_App = new XProtectAppController();
            string file = FileNamed("appsettings.json");
            using (var device = new DevicePeer())
            using (var info = new Recorder<XProtectServerInfoMessage>())
            {
                Messenger.Default.Send(new AddDeviceConnectionMessage("127.0.0.1", device.Port));
                // Port 0 is sent, and the port actually in use is read back from the settings
                // afterwards. The enabled flag is polled because it shows up only after a delay.
                Messenger.Default.Send(new EnableTCPListenServerMessage(0));
                Assert.True(Wait.Until(() => Current(new ApplicationSettings()).TCPListenServer.IsEnabled));
                int listenPort = Current(new ApplicationSettings()).TCPListenServer.Port;
                // Maps the ICD name APU1.Z1 to the reported name Gate, which the saved
                // ReportedNameDictionary must then hold.
                Messenger.Default.Send(new ReportedNameChangedMessage(false, "APU1.Z1", "Gate", "APU1.Z1"));
                Messenger.Default.Send(new ConnectXProtectServerMessage("127.0.0.1", 4321));

                Messenger.Default.Send(new SaveConfigurationMessage(file));

                var saved = JsonConvert.DeserializeObject<XProtectApplicationSettings>(File.ReadAllText(file));
                Assert.Equal(device.Port, saved.DirectConnect.Devices.Single().Port);
                Assert.True(saved.TCPListenServer.IsEnabled);
                Assert.Equal(listenPort, saved.TCPListenServer.Port);
                Assert.Equal("Gate", saved.ReportedNameDictionary.ICDToReportedNameMap["APU1.Z1"]);
                Assert.Equal("127.0.0.1", saved.XProtectServer.HostName);
                Assert.Equal(4321, saved.XProtectServer.Port);

                Messenger.Default.Send(new DefaultConfigurationMessage());
                var reset = (XProtectApplicationSettings)Current(new XProtectApplicationSettings());
                Assert.Empty(reset.DirectConnect.Devices);
                Assert.False(reset.TCPListenServer.IsEnabled);
                // After the reset the mapping is gone, so GetReportedName gives back the ICD name
                // unchanged.
                Assert.Equal("APU1.Z1", CanonicalDeviceController.Instance.GetReportedName("APU1.Z1"));
                Assert.Equal("localhost", reset.XProtectServer.HostName);

                // Loading restores the device connection at once, but the listener comes back only
                // after polling. The server host and port are checked by requesting them and
                // reading the recorded reply.
                Messenger.Default.Send(new LoadConfigurationMessage(file));
                var loaded = Current(new ApplicationSettings());
                Assert.Equal(device.Port, loaded.DirectConnect.Devices.Single().Port);
                Assert.True(Wait.Until(() => Current(new ApplicationSettings()).TCPListenServer.IsEnabled));
                Assert.Equal("Gate", CanonicalDeviceController.Instance.GetReportedName("APU1.Z1"));
                Messenger.Default.Send(new GetXProtectServerInfoMessage());
                Assert.Equal(4321, info.All.Last().Port);
                Assert.Equal("127.0.0.1", info.All.Last().Host);
            }
        }

        [Fact]
        public void AFileThatFailsToLoadIsReported()
        {
            m_App = new XProtectAppController();
            string file = FileNamed("broken.json");
            File.WriteAllText(file, "{ not json");
            string failure = null;
            using (var errors = new Recorder<LoadConfigurationErrorMessage>())
            {
                // The text is not valid JSON, so the load must report through both the callback
                // and a LoadConfigurationErrorMessage naming the file.
                Messenger.Default.Send(new LoadConfigurationMessage(file, text => failure = text));

                Assert.NotNull(failure);
                Assert.Equal(file, errors.All.Single().ConfigurationFileName);
            }
        }

        [Fact]
        public void ASaveDuringALoadIsDropped()
        {
            m_App = new XProtectAppController();
            string file = FileNamed("appsettings.json");
            string duringLoad = FileNamed("during-load.json");
            using (var device = new DevicePeer())
            {
                var settings = new XProtectApplicationSettings();
                settings.DirectConnect.Devices.Add(new ConnectedDeviceInfo("127.0.0.1", device.Port));
                File.WriteAllText(file, JsonConvert.SerializeObject(settings));
                var token = new object();
                // Loading the file adds a device controller and announces it with a
                // ListDeviceControllersMessage; this handler answers by requesting a save, which
                // must be dropped while the load is running. Unregistering in finally stops the
                // handler from firing in later tests.
                Messenger.Default.Register<ListDeviceControllersMessage>(token, m => Messenger.Default.Send(new SaveConfigurationMessage(duringLoad)));
                try
                {
                    Messenger.Default.Send(new LoadConfigurationMessage(file));
                }
                finally
                {
                    Messenger.Default.Unregister(token);
                }

                // A single announcement and no file show the nested save was ignored, and the save
                // after the load shows saving still works.
                Assert.Single(m_Lists.All);
                Assert.False(File.Exists(duringLoad));
                Messenger.Default.Send(new SaveConfigurationMessage(duringLoad));
                Assert.True(File.Exists(duringLoad));
            }
        }

        [Fact]
        public void WcfCommunicationSettingsAreSavedAndLoaded()
        {
            string file = FileNamed("service.json");
            Assert.True(new WcfCommunicationSettings { Host = "127.0.0.1", Port = 9300 }.Save(file));

            var loaded = WcfCommunicationSettings.Load(file);
            Assert.Equal("127.0.0.1", loaded.Host);
            Assert.Equal(9300, loaded.Port);
            // Saving to a path that is a directory returns false instead of throwing, while
            // loading a missing file throws FileNotFoundException.
            Assert.False(new WcfCommunicationSettings().Save(m_Folder));
            Assert.Throws<FileNotFoundException>(() => WcfCommunicationSettings.Load(FileNamed("missing.json")));
        }
    }
}
