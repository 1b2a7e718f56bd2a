/*
 * Hosts the WPF application for the OnGuard integrator. The constructor publishes titles and
 * limits into Application.Current.Properties and creates the OnGuard controller. OnStartup wires
 * crash reporting, subscribes to configuration requests and shows the main window. An optional
 * service id, passed in by Program after it stopped the Windows service, goes into the main window
 * and decides whether the configuration dialog shows its service group. When a configuration
 * request arrives, the dialog is filled; on OK the new DataConduIT credentials are broadcast, a
 * save is requested and the service port is written to service.json.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CALBETOR.Integration.App.OnGuard.Controllers;
using CALBETOR.Integration.App.OnGuard.Messages;
using CALBETOR.Integration.App.OnGuard.Views;
using CALBETOR.Integration.App.Views;
using CALBETOR.Integration.Data;
using CALBETOR.Integration.Messages;

namespace CALBETOR.Integration.App.OnGuard
{
    #region public partial class App : System.Windows.Application
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(App));

        public const string ProgramDataDirectory = @"Northwind Perimeter/DataConduIT Middleware";
        public const string ApplicationTitle = @"Northwind Perimeter OnGuard Integrator";
        public const string ServiceId = @"CalbetorOnGuardIntegrationWindowsService";

        /// <summary>
        /// Every class here uses the same default messenger, so a message sent from one class
        /// reaches handlers registered by any other.
        /// </summary>
        protected GalaSoft.MvvmLight.Messaging.IMessenger MessageBus
        {
            get
            {
                return GalaSoft.MvvmLight.Messaging.Messenger.Default;
            }
        }

        /// <summary>
        /// Held for the app's lifetime; its constructor registers the DataConduIT message handlers
        /// on the shared messenger, so it exists before any window sends a connect or info request.
        /// </summary>
        private readonly OnGuardAppController m_AppController;
        
        /// <summary>
        /// Null unless Program stopped the service under -s, in which case it holds the service id.
        /// </summary>
        private string m_serviceToStart;

        public App(string serviceToStart = null)
            : base()
        {
            InitializeComponent();
            m_serviceToStart = serviceToStart;
            Globalization.Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;

            // Set up properties to alter the default app behaviour
            Current.Properties[CommonAppProperties.ApplicationTitle] = ApplicationTitle;
            Current.Properties[CommonAppProperties.HeadEndTitle] = @"Lenel OnGuard";
            Current.Properties["ProgramDataDirectory"] = ProgramDataDirectory;
            Current.Properties["UserManualFilename"] = @"AN-ESW-001 Northwind Perimeter OnGuard Integrator.pdf";
            Current.Properties[CommonAppProperties.ReportedDeviceNameMaxLength] = DataConduITController.c_MaxDataConduITMessageFieldLength;
            Current.Properties["FileExportEventListMenuItemVisibility"] = Visibility.Collapsed;

            // Create controllers
            m_AppController = new OnGuardAppController();
        }

        /// <summary>
        /// Passed to the single-instance manager as its callback to raise the existing window; does
        /// nothing if the current main window is not a MainWindow.
        /// </summary>
        public void ShowMainWindow()
        {
            var window = Current.MainWindow as MainWindow;
            if (window != null)
                window.BringToFront();
        }

        #region protected override void OnStartup(StartupEventArgs e)

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Any unhandled exception on the UI dispatcher goes to ReportAndShutdown with this
            // class's logger.
            DispatcherUnhandledException +=
                new DispatcherUnhandledExceptionEventHandler(OnAppDispatcherUnhandledException); // UI thread - main app

            System.Threading.Thread.CurrentThread.Name = "UI Thread";

            // Whichever component sends AppConfigurationMessage, the app itself opens the
            // configuration dialog in response.
            MessageBus.Register<AppConfigurationMessage>(this, OnAppConfigurationMessage);

            // Create and show the main window!
            var mainWindow = new MainWindow(m_serviceToStart);
            mainWindow.Show();
        }

        #endregion

        private void OnAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            UnhandledExceptionReporter.ReportAndShutdown(e, s_log);
        }

        private void OnAppConfigurationMessage(AppConfigurationMessage message)
        {
            var mainWindow = Current.MainWindow as MainWindow;
            // Constructing the dialog sends a server info request, so it comes back already filled
            // with the controller's current host, username and password.
            var configDialog = new ConfigurationDialog() { Owner = mainWindow };

            // Without a service id the service group is hidden, but the port field is still filled
            // and saved below.
            if (string.IsNullOrEmpty(m_serviceToStart))
            {
                configDialog.grpService.Visibility = Visibility.Hidden;
            }

            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var serviceSettingsFile = Path.Combine(folder, ProgramDataDirectory, "service.json");
            // A missing service.json is first written with default WcfCommunicationSettings, so
            // the load below has a file to read.
            if (!File.Exists(serviceSettingsFile))
            {
                // Create the default file
                var defaultSettings = new WcfCommunicationSettings();
                defaultSettings.Save(serviceSettingsFile);
            }
            var serviceSettings = WcfCommunicationSettings.Load(serviceSettingsFile);
            configDialog.txtPort.Text = serviceSettings.Port.ToString();

            // ShowDialog returns a nullable bool; only an explicit false skips applying the
            // changes.
            if (configDialog.ShowDialog() == false)
                return;

            // Credentials go out before the save request, so a save that reads them from the
            // DataConduIT controller stores the new values.
            var connectMessage = new ConnectDataConduITServerMessage(configDialog.Host, configDialog.Username, configDialog.Password);
            MessageBus.Send(connectMessage);

            // Then save configuration
            MessageBus.Send(new SaveConfigurationMessage(mainWindow.AppDataLocation));

            // Save port for service
            int port;
            // An empty port text fails to parse, and a port outside 1 to 65535 is not taken; the
            // stored port is then left unchanged.
            if (int.TryParse(configDialog.txtPort.Text, out port) && port > 0 && port <= 65535)
            {
                serviceSettings.Port = port;
                serviceSettings.Save(serviceSettingsFile);
            }
        }
    }
    #endregion
}
