using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CALBETOR.Integration.Messages;
using System.Net;
using CALBETOR.Integration.Data;
using CALBETOR.ICD;
using System.Diagnostics;
using log4net;


namespace CALBETOR.Integration.Controllers
{
    /// <summary>
    /// Owns the device controllers and the single listen server, and acts on bus messages.
    /// Subclasses decide how settings are stored by implementing the three configuration methods.
    /// </summary>
    public abstract class AppController
    {
        #region Constructor

        /// <summary>
        /// Handlers are registered on the shared default messenger here, so they are live as soon
        /// as construction ends.
        /// </summary>
        public AppController()
        {
            m_ICDDeviceControllers = new List<ICDDeviceController>();
            m_CanonicalDeviceController = CanonicalDeviceController.Instance;

            MessageBus.Register<AddDeviceConnectionMessage>(this, OnAddDeviceConnectionMessage);
            MessageBus.Register<RemoveDeviceControllerMessage>(this, OnRemoveDeviceControllerMessage);
            MessageBus.Register<EnableTCPListenServerMessage>(this, OnEnableTCPListenServerMessage);
            MessageBus.Register<DisableTCPListenServerMessage>(this, OnDisableTCPListenServerMessage);
            MessageBus.Register<SaveConfigurationMessage>(this, OnSaveConfigurationMessage);
            MessageBus.Register<LoadConfigurationMessage>(this, OnLoadConfigurationMessage);
            MessageBus.Register<DefaultConfigurationMessage>(this, OnDefaultConfigurationMessage);
        }

        /// <summary>
        /// Message handler to handle the AddDeviceConnectionMessage
        /// </summary>
        /// <param name="message"></param>
        private void OnAddDeviceConnectionMessage(AddDeviceConnectionMessage message)
        {
            ConnectToDevice(message.Host, message.Port);
        }

        private void OnRemoveDeviceControllerMessage(RemoveDeviceControllerMessage message)
        {
            DisconnectFromDevice(message.Controller);
        }

        private void OnEnableTCPListenServerMessage(EnableTCPListenServerMessage message)
        {
            StartListenServer(message.Port);
        }

        private void OnDisableTCPListenServerMessage(DisableTCPListenServerMessage message)
        {
            StopTCPListenServer();
        }

        /// <summary>
        /// Message handler to handle the SaveConfigurationMessage
        /// </summary>
        /// <param name="message"></param>
        private void OnSaveConfigurationMessage(SaveConfigurationMessage message)
        {
            // A save requested while a load or a default reset is running is dropped, so applying
            // settings cannot overwrite the file part-way through.
            if (LoadingConfiguration)
                return;

            try
            {
                SaveConfiguration(message.ConfigurationFileName);
            }
            catch (Exception ex)
            {
                // Notify the UI of the failure (perhaps it was UI initiated?)
                if (message.SaveFailureAction != null)
                    message.SaveFailureAction(ex.Message);
                // The failure action runs first; then the error is broadcast and logged. The
                // exception is not rethrown to the sender.
                MessageBus.Send<SaveConfigurationErrorMessage>(new SaveConfigurationErrorMessage(ex, message.ConfigurationFileName));
                s_log.Error("Exception in OnSaveConfigurationMessage.", ex);
            }
        }

        /// <summary>
        /// Message handler to handle the LoadConfigurationMessage
        /// </summary>
        /// <param name="message"></param>
        private void OnLoadConfigurationMessage(LoadConfigurationMessage message)
        {
            try
            {
                // Set before loading, so saves triggered while settings are applied are ignored.
                // The finally clears it even when the load fails.
                LoadingConfiguration = true;
                LoadConfiguration(message.ConfigurationFileName);
            }
            catch (Exception ex)
            {
                // Notify the UI of the failure (perhaps it was UI initiated?)
                if (message.LoadFailureAction != null)
                    message.LoadFailureAction(ex.Message);
                MessageBus.Send<LoadConfigurationErrorMessage>(new LoadConfigurationErrorMessage(ex, message.ConfigurationFileName));
                s_log.Error("Exception in OnLoadConfigurationMessage", ex);
            }
            finally
            {
                LoadingConfiguration = false;
            }
        }

        /// <summary>
        /// Message handler to handle the DefaultConfigurationMessage
        /// </summary>
        /// <param name="message"></param>
        private void OnDefaultConfigurationMessage(DefaultConfigurationMessage message)
        {
            // Saves are suppressed during the reset. Exceptions from SetDefaultConfiguration are
            // not caught here and reach the sender.
            try
            {
                LoadingConfiguration = true;
                SetDefaultConfiguration();
            }
            finally
            {
                LoadingConfiguration = false;
            }
        }
        #endregion //Constructor

        #region Private Members

        //Reference to the message bus
        protected IMessenger MessageBus
        {
            // Always the process-wide default messenger, which every other registrant shares.
            get { return Messenger.Default; }
        }

        private bool LoadingConfiguration { get; set; }

        /// <summary>
        /// Left out of the build unless DEBUG is defined. Registering for object with derived
        /// messages included receives every message sent.
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugMessages()
        {
            MessageBus.Register<object>(this, true, m =>
            {
            });
        }

        // We need a place to store one-caller (per device) controller objects
        private List<ICDDeviceController> m_ICDDeviceControllers;
        private readonly CanonicalDeviceController m_CanonicalDeviceController;

        /// <summary>
        /// Any running listener is stopped and waited for first, so only one listen task ever
        /// exists and the port is free before it is bound again.
        /// </summary>
        private void StartListenServer(int port)
        {
            StopTCPListenServer();

            //Start the listen server using the port provided
            m_TCPListenServerStop = new CancellationTokenSource();
            var stopToken = m_TCPListenServerStop.Token;
            m_TCPListenServerTask = Task.Factory.StartNew(() => ListenServerTask(port, stopToken));
        }

        /// <summary>
        /// Stopping the listener makes the blocked AcceptTcpClient throw, which ends the task. Wait
        /// returns only after the task's finally has run. Does nothing when no task exists.
        /// </summary>
        private void StopTCPListenServer()
        {
            //try to stop it if its running
            if (m_TCPListenServerTask != null)
            {
                // A task that has not started its listener yet stops it as soon as it has.
                m_TCPListenServerStop.Cancel();
                // Read into a local because the task sets the field to null when it finishes.
                var listenServer = m_TCPListenServer;
                if (listenServer != null)
                    listenServer.Stop();
                m_TCPListenServerTask.Wait();
                m_TCPListenServerTask = null;
            }
        }

        // We have a single client for listening
        private TcpListener m_TCPListenServer = null;
        private Task m_TCPListenServerTask = null;
        private CancellationTokenSource m_TCPListenServerStop = null;
        static readonly ILog s_log = LogManager.GetLogger(typeof(AppController));

        /// <summary>
        /// An existing controller for the same host and port is reused, so repeated requests or
        /// reloads do not open a second connection. Connect is called before the controller is
        /// added to the list.
        /// </summary>
        private void ConnectToDevice(string host, int port)
        {
            //Rejoin any existing connections for the host and port.
            if (FindExistingController(host, port) != null)
                return;

            //Create a new device controller which will attempt to connect to the device
            var icdDeviceController = new ICDDeviceController();
            icdDeviceController.Connect(host, port);
            AddICDDevice(icdDeviceController);
        }

        /// <summary>
        /// Adds the controller and takes a snapshot under the lock, but sends the message outside
        /// it, so receivers never run while the lock is held.
        /// </summary>
        private void AddICDDevice(ICDDeviceController icdController)
        {
            ListDeviceControllersMessage listDeviceControllers;
            lock (m_ICDDeviceControllers)
            {
                m_ICDDeviceControllers.Add(icdController);
                listDeviceControllers = new ListDeviceControllersMessage(m_ICDDeviceControllers, icdController);
            }

            MessageBus.Send<ListDeviceControllersMessage>(listDeviceControllers);
        }

        private void DisconnectFromDevice(ICDDeviceController deviceController)
        {
            // Disconnect runs before removal and outside the lock. A controller that is not in the
            // list still produces a change message.
            deviceController.Disconnect();
            
            ListDeviceControllersMessage listDeviceControllers;
            lock (m_ICDDeviceControllers)
            {
                m_ICDDeviceControllers.Remove(deviceController);
                listDeviceControllers = new ListDeviceControllersMessage(m_ICDDeviceControllers, null, deviceController);
            }

            MessageBus.Send<ListDeviceControllersMessage>(listDeviceControllers);
        }

        /// <summary>
        /// Runs on a worker task until the listener fails or is stopped. Started is sent only after
        /// Start succeeds, and Stopped is sent on every exit.
        /// </summary>
        private void ListenServerTask(int port, CancellationToken stopToken)
        {
            s_log.DebugFormat("Attempting listen on port {0}", port);
            try
            {
                m_TCPListenServer = new TcpListener(IPAddress.Any, port);
                // Set before Start, so a restart can bind the same port again while earlier
                // connections on it are still closing.
                m_TCPListenServer.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                m_TCPListenServer.Start();
                stopToken.Register(m_TCPListenServer.Stop);

                s_log.InfoFormat("Listening on port {0}", port);
                MessageBus.Send<TCPListenServerStartedMessage>(new TCPListenServerStartedMessage(port));

                while (true)
                {

                    // Blocks until a device calls in. Stop makes this throw, and that is how the
                    // loop ends.
                    var tcpClient = m_TCPListenServer.AcceptTcpClient();
                    // A caller whose remote address and port match a listed controller is handed
                    // to that controller rather than given a new one.
                    var icdDeviceController = FindExistingController(tcpClient);
                    if (icdDeviceController != null)
                    {
                        icdDeviceController.AcceptConnection(tcpClient);
                    }
                    else
                    {
                        var newIcdDeviceController = new ICDDeviceController();
                        newIcdDeviceController.AcceptConnection(tcpClient);
                        AddICDDevice(newIcdDeviceController);
                    }
                }
            }
            catch (SocketException socketException)
            {
                // Send a message
                MessageBus.Send<TCPListenServerErrorMessage>(new TCPListenServerErrorMessage(socketException, port));
                s_log.Error("Exception in ListenServerTask.", socketException);
            }
            catch (Exception unexpectedException)
            {
                // Send a message
                MessageBus.Send<UnknownErrorMessage>(new UnknownErrorMessage(unexpectedException));
                s_log.Error("Exception in ListenServerTask.", unexpectedException);
            }
            finally
            {
                // Runs on every exit path. The listener is stopped so its port is released, and
                // clearing the field makes WriteApplicationSettings report the server as disabled.
                MessageBus.Send<TCPListenServerStoppedMessage>(new TCPListenServerStoppedMessage());
                if (m_TCPListenServer != null)
                    m_TCPListenServer.Stop();
                m_TCPListenServer = null;
            }
        }

        private ICDDeviceController FindExistingController(string host, int port)
        {
            lock (m_ICDDeviceControllers)
            {
                return m_ICDDeviceControllers.FirstOrDefault(x => x.Host == host && x.Port == port);
            }
        }

        private ICDDeviceController FindExistingController(TcpClient tcpClient)
        {
            var remoteEndpoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
            var host = remoteEndpoint.Address.ToString();
            var port = remoteEndpoint.Port;
            return FindExistingController(host, port);
        }

        /// <summary>
        /// A method to put the desired settings from the controlller methods
        /// into the application settings.  This method doesn't save the settings, but
        /// prepares the settings object for saving.
        /// </summary>
        public virtual void WriteApplicationSettings(ApplicationSettings appSettings)
        {
            // Write out the Settings. Read into a local because the listen task clears the field.
            var listenServer = m_TCPListenServer;
            if (listenServer != null)
            {
                // A live listener counts as enabled. The port is read back from the bound
                // endpoint, so it is the port actually in use.
                appSettings.TCPListenServer.IsEnabled = true;
                var endpoint = (IPEndPoint)listenServer.LocalEndpoint;
                appSettings.TCPListenServer.Port = endpoint.Port;
            }
            else
            {
                // When no listener is running, the stored port is left as it was.
                appSettings.TCPListenServer.IsEnabled = false;
            }

            lock (m_ICDDeviceControllers) {
                // Only dialled connections are saved, and they are appended, so the device list
                // should start empty.
                foreach (var controller in m_ICDDeviceControllers.Where(x => x.ConnectionType == ICDDeviceConnectionType.DeviceIsServer)) {
                    appSettings.DirectConnect.Devices.Add(new ConnectedDeviceInfo(controller.Host, controller.Port));
                }
            }

            // Reported-name settings come from the shared canonical controller.
            m_CanonicalDeviceController.WriteSettings(appSettings.ReportedNameDictionary);
        }

        /// <summary>
        /// A method to apply the settings from a settings file to the controllers
        /// </summary>
        public virtual void SetCurrentApplicationSettings(ApplicationSettings appSettings)
        {
            // Get current device connections that are no longer included
            List<ICDDeviceController> unusedDevices;
            // Dialled controllers missing from the new settings are collected under the lock and
            // disconnected outside it, because DisconnectFromDevice takes the lock itself and
            // sends messages.
            lock (m_ICDDeviceControllers) {
                unusedDevices = m_ICDDeviceControllers.Where(c => (c.ConnectionType == ICDDeviceConnectionType.DeviceIsServer) && (appSettings.DirectConnect.Devices.FirstOrDefault(x => x.Host == c.Host && x.Port == c.Port) == null)).ToList();
            }

            // Disconnect from devices that are no longer needed.
            foreach (var controller in unusedDevices) {
                DisconnectFromDevice(controller);
            }

            // Add direct connections
            foreach (var deviceInfo in appSettings.DirectConnect.Devices) {
                // ConnectToDevice skips devices that are already connected, so only new entries
                // open a connection, and a duplicate entry connects only once.
                ConnectToDevice(deviceInfo.Host, deviceInfo.Port);
            }

            // Setup Listen server
            if (appSettings.TCPListenServer.IsEnabled) {
                // Always restarts the listener, even when it is already on this port.
                StartListenServer(appSettings.TCPListenServer.Port);
            }
            else {
                StopTCPListenServer();
            }

            m_CanonicalDeviceController.SetCurrentSettings(appSettings.ReportedNameDictionary);
        }
        #endregion //Private Members

        #region Abstract Methods

        /// <summary>
        /// An abstract method to save the settings in the application
        /// </summary>
        /// <param name="fileName">The full path name the settings should be stored in</param>
        protected abstract void SaveConfiguration(string fileName);

        /// <summary>
        /// An abstract method to apply settings to the application
        /// </summary>
        /// <param name="fileName">The full path name for the settings should be loaded from</param>
        protected abstract void LoadConfiguration(string fileName);

        /// <summary>
        /// Set the configuration to default
        /// </summary>
        protected abstract void SetDefaultConfiguration();
        #endregion //Abstract Methods
    }
}
