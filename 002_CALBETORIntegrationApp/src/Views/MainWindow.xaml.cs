/*
 * Main application window: it owns a system-tray icon and shows the device count and server
 * connection status that arrive on the default MvvmLight messenger. It uses the same messenger to
 * request that the configuration be loaded, defaulted, saved or exported. The constructor makes
 * sure the program-data directory exists and fixes the path of appsettings.json inside it.
 * OnLoaded loads that file or creates and saves defaults, and OnClosed saves it again. Closing
 * takes one of two paths, chosen by whether a service name was given to the constructor: without
 * one, the close button only minimizes to the tray; with one, the user confirms and the named
 * Windows service is started first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Resources;

using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using log4net;
using GalaSoft.MvvmLight.Messaging;
using ServiceProcess = System.ServiceProcess;

using CALBETOR.Integration.Messages;
using CALBETOR.Integration.App.Globalization;
using CALBETOR.Utilities.Extensions;

namespace CALBETOR.Integration.App.Views
{
    public partial class MainWindow
        : Window, Forms.IWin32Window
    {
        private const string c_ConfigFileFilter = "configuration|*.json";
        /// <summary>
        /// Combined with ProgramDataPath in the constructor to give the one file that every load
        /// and save message in this window points at.
        /// </summary>
        private const string c_AppDataConfigFileName = "appsettings.json";

        #region Fields
        private Forms.NotifyIcon m_NotifyIcon;
        /// <summary>
        /// Set only by OnFileExitClick. OnClosingStandalone reads it to tell an explicit Exit apart
        /// from the window's close button, which only minimizes.
        /// </summary>
        private bool m_UserIndicatedClose;
        private readonly string m_AppDataLocation;
        #endregion // Fields
        
        #region Properties
        /// <summary>
        /// Get the Messenger instance for this application.
        /// </summary>
        private IMessenger MessageBus
        {
            get
            {
                return Messenger.Default;
            }
        }

        /// <summary>
        /// Built from the machine-wide application data folder and the "ProgramDataDirectory"
        /// application property, and recomputed on each read. That property must hold a string
        /// before the window is constructed, because Path.Combine throws on a null part.
        /// </summary>
        public string ProgramDataPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    (string)Application.Current.Properties[ "ProgramDataDirectory" ] );
            }
        }

        public string AppDataLocation
        {
            get { return m_AppDataLocation; }
        }

        private string UserManualFilename
        {
            get
            {
                return Application.Current.Properties["UserManualFilename"] as string;
            }
        }

        /// <summary>
        /// Implements Forms.IWin32Window so this WPF window can own WinForms dialogs, as
        /// SaveFileDialog.ShowDialog(this) does in OnFileExportEventListClick.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                WindowInteropHelper interopHelper = new WindowInteropHelper(this);
                return interopHelper.Handle;
            }
        }
        #endregion 

        /// <summary>
        /// A null or empty serviceToStart selects standalone closing. Any other value is the name
        /// of the Windows service that StartService starts when the editor closes.
        /// </summary>
        public MainWindow(string serviceToStart = null)
        {
            InitializeComponent();

            m_serviceToStart = serviceToStart;

            // CreateDirectory does nothing if the folder already exists. It has to run before any
            // save writes appsettings.json there.
            Directory.CreateDirectory(ProgramDataPath);
            m_AppDataLocation = Path.Combine(ProgramDataPath, c_AppDataConfigFileName);

            Title = (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle];
            // The status bar shows zero devices until the first ListDeviceControllersMessage
            // arrives.
            m_TotalDevicesStatusTextBlock.Text = 
                string.Format(CALBETOR.Integration.App.Globalization.Resources.TotalDevicesStatusBarText_numDevices, 0);

            // The "as Visibility?" cast yields null when the property is missing or holds another
            // type, and the menu item then keeps its XAML visibility.
            Visibility? visibility = 
                Application.Current.Properties[ "FileExportEventListMenuItemVisibility" ] as Visibility?;
            if( visibility != null )
                m_FileExportEventListMenuItem.Visibility = (Visibility)visibility;

            // The tray icon becomes visible here and is hidden again only in OnClosed.
            m_NotifyIcon = BuildNotificationIcon();
            
            // Both handlers pass their control updates to UIBeginInvoke, so messages can be sent
            // without regard to which thread updates the window.
            MessageBus.Register<ListDeviceControllersMessage>(this, OnListDeviceControllersMessage);
            MessageBus.Register<ServerConnectionStatusMessage>(this, OnSetServerConnectionStatus);

            m_ServerConnectionStatus.Text = "";
        }

        #region Helper methods

        /// <summary>
        /// Builds the tray icon. Clicking it, or choosing its default Open item, restores the
        /// window. The Exit item goes through OnFileExitClick, so that close is treated as
        /// requested by the user.
        /// </summary>
        private Forms.NotifyIcon BuildNotificationIcon()
        {
            Forms.NotifyIcon result = new Forms.NotifyIcon();
            result.Click += new EventHandler(OnNotifyIconClick);
            result.Text = Title;

            StreamResourceInfo resource = Application.GetResourceStream(new Uri("pack://application:,,,/IntegrationIcon.ico"));
            result.Icon = new Drawing.Icon(resource.Stream);

            Forms.MenuItem openAppMenuItem = 
                new Forms.MenuItem()
                {
                    Text = CALBETOR.Integration.App.Globalization.Resources.OpenAppNotificationIconMenuItem,
                    DefaultItem = true
                };
            openAppMenuItem.Click += delegate(Object s, EventArgs a)
                { 
                    BringToFront();                                                                            
                };

            Forms.MenuItem exitAppMenuItem = 
                new Forms.MenuItem(
                    CALBETOR.Integration.App.Globalization.Resources.ExitAppNotificationIconMenuItem, 
                    delegate(Object s, EventArgs a)
                    {
                        // null stands in for the RoutedEventArgs, which OnFileExitClick does not
                        // read.
                        OnFileExitClick(s, null);
                    });

            Forms.ContextMenu contextMenu = new Forms.ContextMenu();
            contextMenu.MenuItems.Add(openAppMenuItem);
            contextMenu.MenuItems.Add(exitAppMenuItem);

            result.ContextMenu = contextMenu;
            result.Visible = true;
            return result;
        }

        /// <summary>
        /// Restores a minimized window before activating it. This matters because OnStateChanged
        /// removes the taskbar button while minimized, leaving the tray as the way back.
        /// </summary>
        public void BringToFront()
        {
            if( WindowState == WindowState.Minimized )
                WindowState = WindowState.Normal;
            this.Activate();
        }

        #endregion // Helper methods

        #region Service support

        /// <summary>
        /// Returns true when there is no service name, since there is nothing to start, or when the
        /// service reaches Running within five seconds. It returns false, after logging, when the
        /// wait times out or the controller raises InvalidOperationException. Other exceptions are
        /// not caught here.
        /// </summary>
        private bool StartService()
        {
            if( string.IsNullOrEmpty(m_serviceToStart) ) 
                return true;

            s_log.InfoFormat("Starting service\"{0}\"", m_serviceToStart);

            try
            {
                using (ServiceProcess.ServiceController sc = new ServiceProcess.ServiceController(m_serviceToStart))
                {
                    sc.Start();
                    TimeSpan timeout = new TimeSpan(hours:0, minutes:0, seconds:5);
                    // WaitForStatus raises the ServiceProcess TimeoutException caught below once
                    // the five seconds pass without the service reaching Running.
                    sc.WaitForStatus(ServiceProcess.ServiceControllerStatus.Running, timeout);
                }
            }
            catch(ServiceProcess.TimeoutException timeoutException)
            {
                s_log.Error("Timed out attempting start the Windows service.", timeoutException);
                return false;
            }
            catch(InvalidOperationException invalidOperationException)
            {
                s_log.Error("Could not start the Windows service.", invalidOperationException);
                return false;
            }

            return true;
        }

        #endregion // Service support

        #region Event handlers

        #region MessageBus event handlers

        /// <summary>
        /// Reads the count before queuing the UI update. The configuration is saved only when the
        /// list changed: for example, 3 current controllers with 1 added shows "3" and saves, while
        /// 3 current with none added or removed only updates the text.
        /// </summary>
        private void OnListDeviceControllersMessage(ListDeviceControllersMessage message)
        {
            int controllerCount = message.CurrentControllers.Count;
            this.UIBeginInvoke(delegate
            {
                m_TotalDevicesStatusTextBlock.Text = 
                    string.Format(CALBETOR.Integration.App.Globalization.Resources.TotalDevicesStatusBarText_numDevices, controllerCount);
            });

            if(message.AddedControllers.Count > 0 ||
               message.RemovedControllers.Count > 0)
            {
                MessageBus.Send(new SaveConfigurationMessage(m_AppDataLocation));
            }
        }

        private void OnSetServerConnectionStatus(ServerConnectionStatusMessage message)
        {
            // The unknown-state text stays for any status the switch does not list. Only
            // Disconnected turns on the error image.
            string text = CALBETOR.Integration.App.Globalization.Resources.ServerUnknownConnectionStateText_serverName;
            bool displayErrorImage = false;

            switch(message.Status)
            {
                case ServerConnectionStatus.Connected:
                    text = CALBETOR.Integration.App.Globalization.Resources.ServerConnectedText_serverName;
                    break;

                case ServerConnectionStatus.Connecting:
                    text = CALBETOR.Integration.App.Globalization.Resources.ServerConnectingText_serverName;
                    break;

                case ServerConnectionStatus.Disconnected:
                    text = CALBETOR.Integration.App.Globalization.Resources.ServerDisconnectedText_serverName;
                    displayErrorImage = true;
                    break;
            }

            // Add dispatcher support to message handling
            this.UIBeginInvoke(delegate
            {
                // Each status text takes the head-end title as its {0} argument.
                m_ServerConnectionStatus.Text = string.Format(text, (string)Application.Current.Properties[CommonAppProperties.HeadEndTitle]);
                m_ServerDisconnectedImage.Visibility = displayErrorImage == true ? 
                    System.Windows.Visibility.Visible : 
                    System.Windows.Visibility.Hidden;
            });
        }

        #endregion // MessageBus event handlers

        #region MainWindow event handlers

        /// <summary>
        /// If the configuration file exists it is loaded, and a failure is routed to OnLoadFailure.
        /// Otherwise defaults are applied and saved at once, so the file exists on the next start.
        /// ApplicationLoadedMessage is sent last, after the configuration request.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if( File.Exists(m_AppDataLocation) )
            {
                Action<string> onLoadFailure = delegate(string failureMessage)
                {
                    this.OnLoadFailure(failureMessage);
                };

                MessageBus.Send( new LoadConfigurationMessage(m_AppDataLocation, onLoadFailure) );
            }
            else
            {
                MessageBus.Send( new DefaultConfigurationMessage() );
                MessageBus.Send(new SaveConfigurationMessage(m_AppDataLocation));
            }

            // File.Exists returns false for a null path, so a missing UserManualFilename property
            // also disables the menu item.
            m_HelpUserManualMenuItem.IsEnabled = ( File.Exists(this.UserManualFilename) );

            MessageBus.Send( new ApplicationLoadedMessage(this.ProgramDataPath) );
        }

        /// <summary>
        /// After reporting the error, defaults replace the configuration and are saved over the
        /// file that failed to load.
        /// </summary>
        private void OnLoadFailure(string failureMessage)
        {
            MessageBox.Show(failureMessage, CALBETOR.Integration.App.Globalization.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);

            MessageBus.Send( new DefaultConfigurationMessage() );
            MessageBus.Send(new SaveConfigurationMessage(m_AppDataLocation));
        }

        /// <summary>
        /// Without an Exit choice, closing is turned into minimizing. After Exit, answering
        /// anything but Yes cancels and clears the flag, so the next close-button press minimizes
        /// again instead of asking.
        /// </summary>
        private void OnClosingStandalone(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if( !m_UserIndicatedClose )
            {
                WindowState = WindowState.Minimized;
                e.Cancel = true;
            }
            else
            {
                MessageBoxResult result =
                    MessageBox.Show(
                        string.Format(CALBETOR.Integration.App.Globalization.Resources.CloseAppWarningDialogMessage_appname_headend,
                                        (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle],
                                        (string)Application.Current.Properties[CommonAppProperties.HeadEndTitle]),
                        string.Format(CALBETOR.Integration.App.Globalization.Resources.CloseAppWarningDialogTitle, (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle]),
                        MessageBoxButton.YesNo, 
                        MessageBoxImage.Question);
                
                if(result != MessageBoxResult.Yes)
                {
                    m_UserIndicatedClose = false;
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Answering No cancels the close. Answering Yes tries to start the service. If that fails,
        /// a second Yes/No dialog lets the user close anyway with Yes or stay with No.
        /// </summary>
        private void OnClosingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MessageBoxResult result =
                    MessageBox.Show(string.Format(CALBETOR.Integration.App.Globalization.Resources.CloseEditorWarningDialogMessage_appname,
                                    (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle]),
                        string.Format(CALBETOR.Integration.App.Globalization.Resources.CloseAppWarningDialogTitle, (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle]),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

            if(result != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
            else if(!StartService())
            {
                MessageBoxResult failStartServiceResult =
                        MessageBox.Show(string.Format(CALBETOR.Integration.App.Globalization.Resources.StartServiceFailedMessage_headend,
                                        (string)Application.Current.Properties[CommonAppProperties.HeadEndTitle]),
                            string.Format(CALBETOR.Integration.App.Globalization.Resources.CloseAppWarningDialogTitle, (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle]),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Error);

                if(failStartServiceResult == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Uses the same rule as the constructor: an empty or null service name means standalone
        /// behaviour.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if( string.IsNullOrEmpty(m_serviceToStart) )
            {
                OnClosingStandalone(sender, e);
            }
            else
            {
                OnClosingEditor(sender, e);
            }
        }

        /// <summary>
        /// Saves once more on the way out, then hides the tray icon so it does not remain in the
        /// notification area.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            MessageBus.Send(new SaveConfigurationMessage(m_AppDataLocation));

            m_NotifyIcon.Visible = false;
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // The taskbar button appears only while the window is not minimized.
            ShowInTaskbar = ( WindowState != WindowState.Minimized );
        }

        #endregion // MainWindow event handlers

        #region File menu event handlers

        private void OnFileConfigurationClick(object sender, RoutedEventArgs e)
        {
            MessageBus.Send(new AppConfigurationMessage());
        }

        /// <summary>
        /// Offers text files and all files, adds the "txt" extension when the user types none, and
        /// sends the export request only when the dialog returns OK.
        /// </summary>
        private void OnFileExportEventListClick(object sender, RoutedEventArgs e)
        {
            Forms.SaveFileDialog saveFileDialog = 
                new Forms.SaveFileDialog()
                { 
                    DefaultExt = "txt", 
                    Filter = 
                        string.Format("{0} (*.txt)|*.txt|{1} (*.*)|*.*",
                            CALBETOR.Integration.App.Globalization.Resources.TextFilesDescription,
                            CALBETOR.Integration.App.Globalization.Resources.AllFilesDescription),
                    FileName = CALBETOR.Integration.App.Globalization.Resources.EventListDefaultFileName
                };

            if( saveFileDialog.ShowDialog(this) == Forms.DialogResult.OK )
            {
                MessageBus.Send( new ExportEventListMessage(saveFileDialog.FileName) );
            }
        }

        private void OnFileExitClick(object sender, RoutedEventArgs e)
        {
            // The flag must be set before Close so that OnClosingStandalone takes the confirmation
            // path instead of minimizing.
            m_UserIndicatedClose = true;
            Close();
        }

        #endregion // File menu event handlers
        
        #region Help menu event handlers

        private void OnNotifyIconClick(object sender, EventArgs e)
        {
            this.BringToFront();
        }

        private void OnHelpAboutClick(object sender, RoutedEventArgs e)
        {
            AboutDialog dlg = new AboutDialog();
            dlg.Owner = this;

            dlg.ShowDialog();
        }

        private void OnHelpTroubleshootAPUEventsClick(object sender, RoutedEventArgs e)
        {
            ICDEventWindow.Singleton.Show();
        }

        private void OnHelpUserManualClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start opens the file with its associated application. Any exception,
                // including one caused by a null or missing path, is logged and shown to the user.
                Process.Start(this.UserManualFilename);
            }
            catch(Exception exception)
            {
                s_log.Error("Exception in OnHelpUserManualClick.", exception);

                MessageBox.Show(
                    CALBETOR.Integration.App.Globalization.Resources.OpenUsersManualErrorText,
                    CALBETOR.Integration.App.Globalization.Resources.Error,
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Error);
            }
        }
        #endregion // Help menu event handlers

        #endregion // Event handlers

        #region Fields

        private static readonly ILog s_log = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Set once in the constructor; it decides both the closing path and which service
        /// StartService starts.
        /// </summary>
        private string m_serviceToStart;

        #endregion // Fields
    }
}
