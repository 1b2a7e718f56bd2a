/*
 * Presents one ICDDeviceController to data-bound views by reading each display value straight from
 * the controller on every get, so only SubDevices is stored here. The constructor subscribes to
 * the controller's connection-state and platform-topology events. Both handlers raise
 * PropertyChanged with a null name, which tells bindings to re-read every property. A topology
 * change also rebuilds SubDevices from the controller's current platform status first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CALBETOR.ICD;
using CALBETOR.Integration.App.Globalization;
using CALBETOR.Integration.Controllers;
using CALBETOR.Utilities.Events;

namespace CALBETOR.Integration.App.Views
{
    internal class ICDDeviceControllerInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only with a null property name, so listeners refresh all properties at once.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts empty and is replaced with a new list on each topology change rather than
        /// modified, so a reference taken earlier keeps the old contents.
        /// </summary>
        public List<ICDDeviceInfo> SubDevices { get; private set; }

        public String DeviceName
        {
            get
            {
                // These getters return null while DeviceInfo is null, so bound fields show blank
                // instead of throwing.
                if (DeviceController.DeviceInfo == null)
                    return null;
                return DeviceController.DeviceInfo.DeviceName;
            }
        }

        public String CategoryText
        {
            get
            {
                // Gives the category enum's name text, or null when no info or category is
                // present.
                if (DeviceController.DeviceInfo != null && DeviceController.DeviceInfo.DeviceCategoryNullable.HasValue)
                    return DeviceController.DeviceInfo.DeviceCategoryNullable.ToString();
                return null;
            }
        }

        public String Model
        {
            get
            {
                if (DeviceController.DeviceInfo == null)
                    return null;
                return DeviceController.DeviceInfo.Model;
            }
        }

        public String SerialNumber
        {
            get
            {
                if (DeviceController.DeviceInfo == null)
                    return null;
                return DeviceController.DeviceInfo.SerialNumber;
            }
        }

        public String OEM
        {
            get
            {
                if (DeviceController.DeviceInfo == null)
                    return null;
                return DeviceController.DeviceInfo.OEM;
            }
        }

        public String SoftwareVersionString
        {
            get
            {
                if (DeviceController.DeviceInfo == null)
                    return null;
                return DeviceController.DeviceInfo.SoftwareVersion;
            }
        }

        public String NetworkAddress
        {
            get
            {
                // For example, host "alpha" and port 5000 give "alpha:5000"; a null Host gives
                // ":5000".
                return Host + ":" + Port;
            }
        }

        public String Host
        {
            get
            {
                return DeviceController.Host;
            }
        }

        public int Port
        {
            get
            {
                return DeviceController.Port;
            }
        }

        public String ConnectionStateText
        {
            get
            {
                // The three listed states map to localized text; any other value falls back to the
                // enum member's name.
                switch (DeviceController.ConnectionState)
                {
                    case ICDDeviceConnectionState.Connected:
                        return Resources.ConnectedText;
                    case ICDDeviceConnectionState.WaitingForHandshake:
                        return Resources.WaitingForHandshakeText;
                    case ICDDeviceConnectionState.Disconnected:
                        return Resources.DisconnectedText;
                    default:
                        return DeviceController.ConnectionState.ToString();
                }
            }
        }

        public String ConnectionErrorText
        {
            get
            {
                // Exposes only the exception's message, or null when there is no exception.
                if (DeviceController.ConnectionException != null)
                    return DeviceController.ConnectionException.Message;
                return null;
            }
        }

        public ICDDeviceController DeviceController { get; private set; }


        /// <summary>
        /// The controller must not be null because its events are subscribed immediately. This
        /// class never removes the handlers.
        /// </summary>
        public ICDDeviceControllerInfo(ICDDeviceController controller)
        {
            // Set before subscribing so SubDevices is never null, even before the first topology
            // report.
            SubDevices = new List<ICDDeviceInfo>();
            DeviceController = controller;
            DeviceController.ConnectionStateChangedEvent += OnConnectionStateChangedEvent;
            DeviceController.PlatformTopologyChangedEvent += OnPlatformTopologyChangedEvent;
        }

        /// <summary>
        /// What the device tree shows: the reported name, or the address until the platform has
        /// reported one.
        /// </summary>
        public override String ToString()
        {
            return DeviceName ?? NetworkAddress;
        }

        private void OnConnectionStateChangedEvent(object sender, PropertyChangedEventArgs<ICDDeviceConnectionState> e)
        {
            RaisePropertyChangedEvent();
        }

        private void OnPlatformTopologyChangedEvent(object sender, PropertyChangedEventArgs<PlatformStatusReport> e)
        {
            // Reads the report from the controller rather than from the event arguments.
            PlatformStatusReport report = DeviceController.PlatformStatus;
            SubDevices = ICDDeviceInfo.MakeSubDevicesList(report);
            RaisePropertyChangedEvent();
        }

        protected void RaisePropertyChangedEvent(String propertyName = null)
        {
            // Copying to a local keeps a subscriber removed between the check and the call from
            // causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
