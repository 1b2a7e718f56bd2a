/*
 * Forwards device events to an OnGuard server over WMI by invoking SendIncomingEvent on the
 * Lnl_IncomingEvent class. A single instance subscribes on the default messenger. Canonical device
 * messages go into a bounded queue that one long-running task drains, while test messages are sent
 * directly on the calling thread. Each send opens a fresh WMI scope, fills the method parameters
 * from a nested message type that truncates its fields, and then broadcasts a connected or
 * disconnected status. Both the test handler and the queue loop catch send failures, turn them
 * into error messages on the bus and log them.
 */
using System;
using System.Collections.Concurrent;
using System.Management;
using System.Security;
using System.Threading.Tasks;
using CALBETOR.Integration.App.OnGuard.Globalization;
using CALBETOR.Integration.App.OnGuard.Messages;
using CALBETOR.Integration.Controllers;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace CALBETOR.Integration.App.OnGuard.Controllers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    sealed class DataConduITController
    {
        public const int c_MaxDataConduITMessageFieldLength = 80;
        private const int c_MaxDataConduITMessageDescriptionLength = 2000;
        /// <summary>
        /// Add blocks the publishing thread once this many messages are waiting, so a slow or
        /// unreachable server throttles publishers instead of growing memory.
        /// </summary>
        private const int c_MaxPendingDataConduITMessages = 100;
        /// <summary>
        /// Written as the Source parameter of every event sent.
        /// </summary>
        private const string c_SourceName = "ExampleSensorVendor";
        
        /// <summary>
        /// The constructor runs once here, so first touching Instance is what registers the
        /// handlers and starts the sender task.
        /// </summary>
        private static readonly DataConduITController instance = new DataConduITController();
        public static DataConduITController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Read on every send, so changes to these connection settings apply from the next event
        /// onward.
        /// </summary>
        public String ServerAddress { get; set; }
        public String Username { get; set; }
        public SecureString Password { get; set; }
        
        BlockingCollection<DataConduITMessage> m_DataConduITMessageQueue; // Doesn't need to be Object disposed

        private static readonly ILog s_log = LogManager.GetLogger(typeof(DataConduITController));
        private IMessenger MessageBus
        {
            get { return Messenger.Default; }
        }

        private DataConduITController()
        {
            // The queue must exist before the handlers are registered and the task starts, since
            // both use it immediately.
            m_DataConduITMessageQueue = new BlockingCollection<DataConduITMessage>(c_MaxPendingDataConduITMessages);

            MessageBus.Register<CanonicalDeviceMessage>(this, OnCanonicalDeviceMessage);
            MessageBus.Register<TestICDDeviceMessage>(this, OnTestICDDeviceMessage);
            // LongRunning suits a loop that blocks indefinitely; nothing in this class calls
            // CompleteAdding, so the consumer never finishes.
            Task.Factory.StartNew(SendDataConduITMessagesTask, TaskCreationOptions.LongRunning);
        }

        void OnCanonicalDeviceMessage(CanonicalDeviceMessage message)
        {
            // Building the message copies and truncates the fields before queuing; Add blocks when
            // the queue is full.
            m_DataConduITMessageQueue.Add(new DataConduITMessage(message));
        }

        /// <summary>
        /// Test events bypass the queue and are sent synchronously, so send failures reach this
        /// method's catches and can be reported back through TestFailureAction. The loop stops at
        /// the first failing event, and events already sent stay sent.
        /// </summary>
        void OnTestICDDeviceMessage(TestICDDeviceMessage message)
        {
            string testEvent = null;
            try
            {
                // Root and sub-device tests get different descriptions; a device counts as root
                // when its name equals the root name.
                var testDescriptions = CanonicalDeviceController.GetTestEventDescriptions(IsRootDevice(message.RootDeviceName, message.DeviceName));
                foreach (var description in testDescriptions)
                {
                    //It's important we keep hold of this so we can bubble it up in the messages in the case an event fails to be processed
                    testEvent = description;

                    var subDevice = CanonicalDeviceController.Instance.GetReportedName(message.DeviceName);
                    // The raw DeviceName is kept as the ICD device name so error messages can name
                    // the device as the caller knows it.
                    var canonicalDeviceMessage = new CanonicalDeviceMessage(CanonicalDeviceController.Instance.GetReportedName(message.RootDeviceName), subDevice, message.DeviceName, description);
                    
                    SendIncomingEvent(new DataConduITMessage(canonicalDeviceMessage));
                }
            }
            catch (ManagementException ex)
            {
                // testEvent is the description that failed, or null if the failure happened before
                // the first description was assigned.
                var errorMessage = new DataConduITErrorMessage(ex, message.DeviceName, testEvent);

                if (message.TestFailureAction != null)
                {
                    message.TestFailureAction(string.Format("{0}\r\n{1}", ex.Message, errorMessage.Description));
                }

                MessageBus.Send(errorMessage);
                s_log.Error(errorMessage.Description, ex);
            }
            catch (Exception ex)
            {
                // Connection failures land here, because FailedToConnectToOnGuardException is not
                // a ManagementException.
                if (message.TestFailureAction != null)
                {
                    message.TestFailureAction(ex.Message);
                }

                MessageBus.Send(new UnknownErrorMessage(ex));
                s_log.Error("Exception in OnTestICDDeviceMessage.", ex);
            }
        }

        /// <summary>
        /// Each message gets its own try/catch so one failure drops only that event; there is no
        /// retry. Connection failures are only logged, since SendIncomingEvent has already
        /// broadcast the disconnected status.
        /// </summary>
        void SendDataConduITMessagesTask()
        {
            foreach (var message in m_DataConduITMessageQueue.GetConsumingEnumerable())
            {
                try
                {
                    SendIncomingEvent(message);
                }
                catch (FailedToConnectToOnGuardException ex)
                {
                    s_log.Error("Exception in SendDataConduITMessagesTask.", ex);
                }
                catch (ManagementException ex)
                {
                    var errorMessage = new DataConduITErrorMessage(ex, message.ICDDeviceName, message.Description);
                    MessageBus.Send(errorMessage);
                    s_log.Error("Exception in SendDataConduITMessagesTask.", ex);
                }
                catch (Exception ex)
                {
                    MessageBus.Send(new UnknownErrorMessage(ex));
                    s_log.Error("Exception in SendDataConduITMessagesTask.", ex);
                }
            }
        }

        ManagementClass GetManagementClass()
        {
            try
            {
                var connectionOption = new ConnectionOptions();
                // Explicit credentials are applied only when both server and username are set;
                // otherwise the connection uses the process identity.
                if (!string.IsNullOrEmpty(ServerAddress) && !string.IsNullOrEmpty(Username))
                {
                    connectionOption.Username = Username;
                    connectionOption.SecurePassword = Password;
                    connectionOption.Impersonation = ImpersonationLevel.Impersonate;
                }

                // For example, ServerAddress "host1" gives the scope path \\host1\root\OnGuard.
                var server = string.IsNullOrEmpty(ServerAddress) ? "localhost" : ServerAddress;
                var scope = new ManagementScope(string.Format("\\\\{0}\\root\\OnGuard", server), connectionOption);
                
                // Connecting eagerly makes an unreachable server fail here, inside this catch,
                // rather than later during the method call.
                scope.Connect();

                var path = new ManagementPath("Lnl_IncomingEvent");
                var options = new ObjectGetOptions();

                return new ManagementClass(scope, path, options);
            }
            catch (Exception ex)
            {
                s_log.Error("Exception in GetManagementClass.", ex);

                // Wrapping every failure lets callers tell a connection problem apart from a
                // ManagementException raised by the method call itself.
                throw new FailedToConnectToOnGuardException(Resources.OnGuardConnectionErrorMessage, ex);
            }
        }
        
        /// <summary>
        /// A new scope and connection are opened for every event. No connection is cached between
        /// sends. Each attempt reports the server's status.
        /// </summary>
        void SendIncomingEvent(DataConduITMessage message)
        {
            try
            {
                // Both WMI objects are disposed after each send.
                using (var mc = GetManagementClass())
                using (var inParams = mc.GetMethodParameters("SendIncomingEvent"))
                {
                    message.PopulateEventParameters(inParams);
                    mc.InvokeMethod("SendIncomingEvent", inParams, null);
                }
            }
            catch
            {
                // Any failure, including a connection failure, reports Disconnected before
                // rethrowing; a bare throw keeps the original stack trace.
                MessageBus.Send(new ServerConnectionStatusMessage(ServerConnectionStatus.Disconnected));
                throw;
            }
            // Connected is reported only after InvokeMethod returns without throwing.
            MessageBus.Send(new ServerConnectionStatusMessage(ServerConnectionStatus.Connected));
        }

        static bool IsRootDevice(string rootDeviceName, string fullDeviceName)
        {
            // Ordinal string equality, so two null names also count as root.
            return rootDeviceName == fullDeviceName;
        }
        
        /// <summary>
        /// Immutable-by-convention snapshot of a device event, with each field truncated to the
        /// limits DataConduIT accepts.
        /// </summary>
        class DataConduITMessage
        {
            public string Device
            {
                get { return _device; }
                // Null passes through Trim unchanged.
                set { _device = Trim(value, c_MaxDataConduITMessageFieldLength); }
            }

            public string SubDevice
            {
                get { return _subdevice; }
                set { _subdevice = Trim(value, c_MaxDataConduITMessageFieldLength); }
            }

            public string Description
            {
                get { return _description; }
                set { _description = Trim(value, c_MaxDataConduITMessageDescriptionLength); }
            }

            public string ICDDeviceName { get; private set; }

            string _device;
            string _subdevice;
            string _description;

            public DataConduITMessage(CanonicalDeviceMessage message)
            {
                Device = message.RootDeviceName;
                SubDevice = message.DeviceName;
                Description = message.EventName;
                ICDDeviceName = message.ICDDeviceName;
            }

            /// <summary>
            /// For example, a 95-character value with maxlen 80 becomes its first 80 characters.
            /// </summary>
            string Trim(string value, int maxlen = c_MaxDataConduITMessageFieldLength)
            {
                if (value != null && value.Length > maxlen)
                {
                    value = value.Substring(0, maxlen);
                }
                return value;
            }

            public void PopulateEventParameters(ManagementBaseObject inParams)
            {
                inParams["Source"] = c_SourceName;
                inParams["Device"] = Device;
                inParams["Description"] = Description;
                // Compares the truncated values. For a root-device event where Device and
                // SubDevice match, the SubDevice parameter is left unset.
                if (SubDevice != Device)
                {
                    inParams["SubDevice"] = SubDevice;
                }
            }
        }

        /// <summary>
        /// Private type used only to separate connection failures from other errors in the queue
        /// loop's catches.
        /// </summary>
        [Serializable]
        class FailedToConnectToOnGuardException : Exception
        {
            public FailedToConnectToOnGuardException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }
    }
}
