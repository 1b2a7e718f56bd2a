/*
 * Entry point: configures log4net from a file under the common application data folder, handles
 * the optional -s argument, then starts the WPF app under a single-instance manager. With -s the
 * process must be elevated. An unelevated run relaunches itself elevated with -s and exits, and an
 * elevated run stops the integration Windows service. Only when the service is stopped, or was
 * already stopped, is its id passed to App, which then shows the service settings in the
 * configuration dialog. If stopping fails, the program shows an error box and exits.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using CALBETOR.Integration.App.OnGuard.Globalization;
using log4net;

namespace CALBETOR.Integration.App.OnGuard
{
    #region namespace internal class Program

    internal class Program
    {
        private static ILog ConfigureLogging()
        {
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var configFile = Path.Combine(appDataDir, App.ProgramDataDirectory, "calbetor-onguard-applog.config");
            var defaultLogFilePath = Path.Combine(appDataDir, App.ProgramDataDirectory, "calbetor-onguard-app.log");
            // The config file and the default log file both sit in the program data directory that
            // App also uses.
            LoggingConfigurator.ConfigureFromXmlOrDefaults(configFile, defaultLogFilePath);
            return LogManager.GetLogger(typeof(Program));
        }

        /// <summary>
        /// Returns the service id once the service is stopped, including when it already was, and
        /// null on timeout or controller failure; Main treats null or empty as failure.
        /// </summary>
        private static string StopService(ILog log)
        {
            try
            {
                log.InfoFormat("Stopping service \"{0}\".", App.ServiceId);
                using (var controller = new ServiceController(App.ServiceId))
                {
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        return App.ServiceId;
                    }
                    controller.Stop();
                    // Waits up to five seconds; if the service has not stopped by then,
                    // WaitForStatus throws the TimeoutException caught below.
                    var timeout = new TimeSpan(hours: 0, minutes: 0, seconds: 5);
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    return App.ServiceId;
                }
            }
            catch (System.ServiceProcess.TimeoutException timeoutEx)
            {
                log.Error("Timed out waiting for service shutdown.", timeoutEx);
            }
            catch (InvalidOperationException opEx)
            {
                log.Error("Failed to acquire or use service controller.", opEx);
            }
            return null; // null is handled in handler
        }

        /// <summary>
        /// The runas verb has the shell start this same executable behind an elevation prompt;
        /// Process.Start throws Win32Exception if elevation is refused.
        /// </summary>
        private static void RunAsAdministrator(string arguments = "")
        {
            var startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location)
                {
                    Arguments = arguments, 
                    Verb = "runas"
                };
            Process.Start(startInfo);
        }

        private static bool IsRunningAsAdministrator()
        {
            var principalIdentity = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principalIdentity.IsInRole(WindowsBuiltInRole.Administrator);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            var log = ConfigureLogging();

            log.InfoFormat("--- {0} version {1} started ---", App.ApplicationTitle, CommonConstants.AppVersion);

            // Hook for service to stop
            string serviceId = null;

            if (args.Length != 0)
            {
                // Only the first argument is inspected here; the full args array still goes to the
                // single-instance manager below.
                if (args[0] == "-s")
                {
                    if (!IsRunningAsAdministrator())
                    {
                        // Restart and run as admin
                        try
                        {
                            RunAsAdministrator("-s");
                        }
                        catch (Win32Exception ex)
                        {
                            log.WarnFormat("Failed to run as administrator. Closing anyway. Details: \n{0}", ex);
                            var message = string.Format(Resources.NotAdministratorErrorMessage_appname, App.ApplicationTitle);
                            System.Windows.MessageBox.Show(message, Resources.NotAdministratorErrorTitle, 
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        }
                        // This process exits either way; if the elevated copy started, it carries
                        // on with -s.
                        return;
                    }
                    serviceId = StopService(log);
                    if (string.IsNullOrEmpty(serviceId))
                    {
                        log.Fatal("Failed to stop the service.");
                        System.Windows.MessageBox.Show(Resources.ServiceStopFailedErrorMessage);
                        return;
                    }
                }
            }

            var application = new App(serviceId);
            // The callback given to the manager raises the existing main window through
            // ShowMainWindow.
            var mgr = new CALBETOR.Utilities.Windows.SingleInstanceManager<App>(application, null, x => application.ShowMainWindow());
            mgr.Run(args);

            log.Info("--- stopped ---");
        }
    }

    #endregion
}
