/*
 * Presents the device controllers known to the integration controller as a tree and turns user
 * actions into messenger requests. The controller collection changes only when a
 * ListDeviceControllersMessage reports additions or removals. Add, remove and listen-server
 * actions are sent as messages, and the view updates from the replies, such as the started and
 * stopped messages that drive the checkbox and port box. ICDDeviceInfo builds each platform's
 * hierarchy recursively from status reports, leaving out offline entries. The same hierarchy
 * answers RequestDeviceNameTreeMessage with each controller's leaf names.
 */
namespace CALBETOR.Integration.App.Views {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;
    using CALBETOR.Integration.Controllers;
    using CALBETOR.Integration.Messages;
    using CALBETOR.Utilities.Extensions;

    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : UserControl {

        #region Singleton class.
        private IMessenger MessageBus { get { return Messenger.Default; } }
        #endregion

        #region Properties.
        /// <summary>
        /// Bound as the tree's ItemsSource, so adding or removing entries here updates the tree
        /// directly.
        /// </summary>
        ObservableCollection<ICDDeviceControllerInfo> m_DeviceControllers;
        /// <summary>
        /// Set only by the started and stopped handlers; the checkbox click reads it to choose
        /// between an enable and a disable request.
        /// </summary>
        bool m_ListenServerIsRunning;
        string m_LastAddedHost;
        int m_LastAddedPort;
        #endregion

        #region Constructor and Initialization.
        public DevicesView() {
            InitializeComponent();
            // Only the starting port shown in the add dialog; the host starts out null until a
            // dialog is confirmed.
            m_LastAddedPort = 10001;
            m_DeviceControllers = new ObservableCollection<ICDDeviceControllerInfo>();

            //Handle device tree copy-device-name commands.
            m_DeviceTreeView.CommandBindings.Add(
                new CommandBinding(
                    ApplicationCommands.Copy,
                    OnCopyDeviceNameCommandExecuted));

            //Handle messages from Integration Controller.
            MessageBus.Register<ListDeviceControllersMessage>(this, OnListDeviceControllersMessage);
            MessageBus.Register<TCPListenServerStartedMessage>(this, OnTCPListenServerStartedMessage);
            MessageBus.Register<TCPListenServerStoppedMessage>(this, OnTCPListenServerStoppedMessage);

            //Handle message from ICD Event Window.
            MessageBus.Register<RequestDeviceNameTreeMessage>(this, OnRequestDeviceNameTreeMessage);

            m_DeviceTreeView.ItemsSource = m_DeviceControllers;
            // Clears the details pane until the user picks a tree item.
            m_DeviceDetailsView.SelectedItem = null;
        }
        #endregion

        #region Message Handlers.
        void OnListDeviceControllersMessage(ListDeviceControllersMessage message) {
            this.UIBeginInvoke(
                delegate {
                    foreach (var removedController in message.RemovedControllers) {
                        // Entries are matched on the wrapped controller object, so a removal
                        // leaves any other controllers' entries in place.
                        var controllerInfo = m_DeviceControllers.FirstOrDefault(x => x.DeviceController == removedController);
                        m_DeviceControllers.Remove(controllerInfo);
                    }

                    foreach (var addedController in message.AddedControllers) {
                        m_DeviceControllers.Add(new ICDDeviceControllerInfo(addedController));
                    }
                });
        }

        /// <summary>
        /// Mirrors the actual listen port reported by the server and locks the port box while it
        /// runs, so the shown port cannot drift from the live one.
        /// </summary>
        void OnTCPListenServerStartedMessage(TCPListenServerStartedMessage message) {
            this.UIBeginInvoke(
                delegate {
                    this.m_ListenServerIsRunning = true;
                    this.m_EnableListenServerCheckBox.IsChecked = true;
                    this.m_ListenServerPortUpDown.IsEnabled = false;
                    this.m_ListenServerPortUpDown.Value = message.Port;
                });
        }

        void OnTCPListenServerStoppedMessage(TCPListenServerStoppedMessage message) {
            this.UIBeginInvoke(
                delegate {
                    this.m_ListenServerIsRunning = false;
                    this.m_EnableListenServerCheckBox.IsChecked = false;
                    this.m_ListenServerPortUpDown.IsEnabled = true;
                });
        }

        /// <summary>
        /// Adds only leaf names, depth first. If A.B has children A.B.C and A.B.D, the result gains
        /// "A.B.C" and "A.B.D" but not "A.B".
        /// </summary>
        static void CollectZones(
                ICDDeviceInfo device,
                List<string> result) {
            if (device.SubDevices.Count == 0) {
                result.Add(device.FullName);
            }
            else {
                foreach (var subDevice in device.SubDevices) {
                    CollectZones(subDevice, result);
                }
            }
        }

        void OnRequestDeviceNameTreeMessage(RequestDeviceNameTreeMessage message) {
            var deviceNameTree = new DeviceNameTreeMessage();

            foreach (var deviceController in m_DeviceControllers) {
                //Set-up tree content from active/online devices only.
                if (deviceController.DeviceName != null) {
                    var zoneList = new List<string>();

                    foreach (var device in deviceController.SubDevices) {
                        CollectZones(device, zoneList);
                    }

                    // Each controller's key maps to the flattened leaf names of all its
                    // sub-devices, in tree order.
                    deviceNameTree.Tree[deviceController.DeviceName] = zoneList.ToArray();
                }
            }

            MessageBus.Send(deviceNameTree);
        }
        #endregion

        #region User Interface Event Handlers.
        void OnCopyDeviceNameCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
            var deviceName = GetSelectedDeviceName();
            if (deviceName != null) {
                Clipboard.SetText(deviceName);
            }
        }

        /// <summary>
        /// A controller gives its DeviceName, and a device or platform gives its FullName. Either
        /// is passed through GetReportedName, and null means there is nothing to copy.
        /// </summary>
        private string GetSelectedDeviceName() {
            var name = "";
            var selected = this.m_DeviceTreeView.SelectedItem;
            if (selected == null) {
                return null;
            }

            if (selected is ICDDeviceControllerInfo) {
                name = ((ICDDeviceControllerInfo)selected).DeviceName;
            }
            else if (selected is ICDDeviceInfo) {
                name = ((ICDDeviceInfo)selected).FullName;
            }
            else {
                return null;
            }

            return CanonicalDeviceController.Instance.GetReportedName(name);
        }

        void OnDeviceTreeViewSelectedItemChanged(
                object sender,
                RoutedPropertyChangedEventArgs<object> e) {
            m_DeviceDetailsView.SelectedItem = m_DeviceTreeView.SelectedItem;

            // Removal applies only to top-level controller entries, because OnRemoveDeviceClick
            // needs the wrapped DeviceController.
            m_RemoveDeviceButton.IsEnabled = (m_DeviceTreeView.SelectedItem is ICDDeviceControllerInfo);
        }

        void OnEnableListenServerClick(object sender, RoutedEventArgs e) {
            if (!m_ListenServerIsRunning) {
                // Value is nullable; with an empty port box there is nothing to listen on, so the
                // box stays unticked and no server is started.
                if (m_ListenServerPortUpDown.Value.HasValue)
                    MessageBus.Send(new EnableTCPListenServerMessage(m_ListenServerPortUpDown.Value.Value));
                else
                    m_EnableListenServerCheckBox.IsChecked = false;
            }
            else {
                MessageBus.Send(new DisableTCPListenServerMessage());
            }
        }

        void OnAddDeviceClick(object sender, RoutedEventArgs e) {
            var dialog = new AddDeviceDialog();
            dialog.Owner = Window.GetWindow(this);
            dialog.Host = m_LastAddedHost;
            dialog.Port = m_LastAddedPort;
            // The host and port are remembered only when the dialog is confirmed, so the next
            // dialog opens prefilled with them; cancelling keeps the earlier values.
            if (dialog.ShowDialog() == true) {
                MessageBus.Send(new AddDeviceConnectionMessage(dialog.Host, dialog.Port));
                m_LastAddedHost = dialog.Host;
                m_LastAddedPort = dialog.Port;
            }
        }

        void OnRemoveDeviceClick(object sender, RoutedEventArgs e) {
            var controller = m_DeviceTreeView.SelectedItem as ICDDeviceControllerInfo;
            if (controller != null) {
                MessageBus.Send(new RemoveDeviceControllerMessage(controller.DeviceController));
            }
        }
        #endregion
    }

    #region ICDDeviceInfo class.
    /// <summary>
    /// Display wrapper around a platform or device identification, used both as a tree node and by
    /// the details view.
    /// </summary>
    class ICDDeviceInfo {

        #region Properties.
        CALBETOR.ICD.DeviceIdentificationType m_DeviceId;

        public List<ICDDeviceInfo> SubDevices { get; private set; }
        #endregion

        #region Property wrappers.
        public string ShortName {
            // Last dot-separated part of the name: "Site.Mast.Camera" gives "Camera", and a name
            // with no dot is returned whole.
            get { return m_DeviceId.DeviceName.Split('.').LastOrDefault(); }
        }

        public string FullName {
            get { return m_DeviceId.DeviceName; }
        }

        public string CategoryText {
            get {
                // Null when the report carries no category, rather than an empty string.
                return m_DeviceId.DeviceCategoryNullable.HasValue
                    ? m_DeviceId.DeviceCategoryNullable.ToString()
                    : null;
            }
        }

        public string DeviceType {
            get { return m_DeviceId.DeviceType; }
        }
        #endregion

        #region Constructors.
        /// <summary>
        /// Devices are always leaves, with an empty SubDevices list.
        /// </summary>
        public ICDDeviceInfo(CALBETOR.ICD.DeviceStatusReport dsr) {
            this.m_DeviceId = dsr.DeviceIdentification;
            this.SubDevices = new List<ICDDeviceInfo>();
        }

        public ICDDeviceInfo(CALBETOR.ICD.PlatformStatusReport psr) {
            this.m_DeviceId = psr.PlatformIdentification;
            // Builds the whole subtree at once, because MakeSubDevicesList calls this constructor
            // for each nested platform.
            this.SubDevices = MakeSubDevicesList(psr);
        }
        #endregion

        #region Public methods.
        public override string ToString() { return ShortName; }

        /// <summary>
        /// Nested platforms are listed before devices. An entry is kept when it has no Status or
        /// when its state is anything other than Offline.
        /// </summary>
        public static List<ICDDeviceInfo> MakeSubDevicesList(CALBETOR.ICD.PlatformStatusReport psr) {
            var lst = new List<ICDDeviceInfo>();

            if (psr.PlatformStatusReport1 != null) {
                foreach (var p in psr.PlatformStatusReport1) {
                    if (p.Status == null || p.Status.DeviceState != CALBETOR.ICD.StateType.Offline) {
                        lst.Add(new ICDDeviceInfo(p));
                    }
                }
            }

            if (psr.DeviceStatusReport != null) {
                foreach (var d in psr.DeviceStatusReport) {
                    if (d.Status == null || d.Status.DeviceState != CALBETOR.ICD.StateType.Offline) {
                        lst.Add(new ICDDeviceInfo(d));
                    }
                }
            }

            return lst;
        }
        #endregion
    }
    #endregion
}
