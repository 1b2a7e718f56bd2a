using System.Collections.Generic;
using CALBETOR.Integration.Messages;
using GalaSoft.MvvmLight.Messaging;
using CALBETOR.ICD;

namespace CALBETOR.Integration.Controllers
{
    /// <summary>
    /// Singleton that turns ICD device messages from the default messenger into
    /// CanonicalDeviceMessage events labelled with reported names. Devices of the Hyperzone type
    /// never produce events here.
    /// </summary>
    public class CanonicalDeviceController
    {
        public const string c_CommunicationsLost = "Communications Lost";
        public const string c_CommunicationsRestored = "Communications Restored";
        public const string c_HyperzoneDeviceType = "SPIDR Hyperzone";

        /// <summary>
        /// Singleton instance member
        /// </summary>
        private static readonly CanonicalDeviceController instance = new CanonicalDeviceController();

        /// <summary>
        /// Maps ICD DeviceName to reported name for all detectors that have been assigned reported names.
        /// </summary>
        private Dictionary<string, string> m_ICDToReportedNameMap = new Dictionary<string, string>();

        public static CanonicalDeviceController Instance
        {
            get { return instance; }
        }

        protected IMessenger MessageBus
        {
            get { return Messenger.Default; }
        }

        // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
        static CanonicalDeviceController()
        {
        }

        /// <summary>
        /// Handlers are registered once, when the single instance is built. Because the type is not
        /// beforefieldinit, that happens on first access to Instance, so no events are translated
        /// until something touches Instance.
        /// </summary>
        private CanonicalDeviceController()
        {
            MessageBus.Register<ICDPlatformConnectedMessage>(this, OnICDPlatformConnectedMessage);
            MessageBus.Register<ICDDeviceDisconnectedMessage>(this, OnICDDeviceDisconnectedMessage);
            MessageBus.Register<ICDDeviceDetectionMessage>(this, OnICDDeviceDetectionMessage);
            MessageBus.Register<ICDDeviceStateChangeMessage>(this, OnICDDeviceStateChangeMessage);
            MessageBus.Register<ReportedNameChangedMessage>(this, OnReportedNameChangedMessage);
        }

        /// <summary>
        /// Returns the assigned reported name for the given ICD DeviceName.  If the device does not have a reported
        /// name assigned, it is returned as-is.
        /// </summary>
        public string GetReportedName(string icdDeviceName)
        {
            // A null name returns null here, because Dictionary.TryGetValue would throw on a null
            // key.
            if (icdDeviceName == null)
                return null;

            string returnValue;
            // Example: with the map {"D1" -> "North Fence"}, "D1" gives "North Fence" and an
            // unmapped "D2" gives "D2".
            if (!m_ICDToReportedNameMap.TryGetValue(icdDeviceName, out returnValue))
                returnValue = icdDeviceName;

            return returnValue;
        }

        private void OnICDPlatformConnectedMessage(ICDPlatformConnectedMessage message)
        {
            // Hyperzone-type devices are dropped. Their names only appear as the root (hyperzone)
            // name of detector events.
            if (message.DeviceType == c_HyperzoneDeviceType)
                return;

            // Get reported names for detector and hyperzone (root device name)
            string detectorReportedName = GetReportedName(message.DeviceName);
            string hyperzoneReportedName = GetReportedName(message.RootDeviceName);

            // Argument order is hyperzone reported name, detector reported name, raw ICD name,
            // description.
            CanonicalDeviceMessage deviceMessage = new CanonicalDeviceMessage(hyperzoneReportedName, detectorReportedName, message.DeviceName, c_CommunicationsRestored);
            MessageBus.Send(deviceMessage);
        }

        private void OnICDDeviceDisconnectedMessage(ICDDeviceDisconnectedMessage message)
        {
            if (message.DeviceType == c_HyperzoneDeviceType)
                return;

            // Get reported names for detector and hyperzone (root device name)
            string detectorReportedName = GetReportedName(message.DeviceName);
            string hyperzoneReportedName = GetReportedName(message.RootDeviceName);

            CanonicalDeviceMessage deviceMessage = new CanonicalDeviceMessage(hyperzoneReportedName, detectorReportedName, message.DeviceName, c_CommunicationsLost);
            MessageBus.Send(deviceMessage);
        }

        private void OnICDDeviceDetectionMessage(ICDDeviceDetectionMessage message)
        {
            if (message.DeviceType == c_HyperzoneDeviceType)
                return;

            if (message.DetectionEvent == DetectionEventType.CommsRestored)
                return; // Don't generate a CanonicalDeviceMessage for this event: it's generated as a special case in the OnICDPlatformConnectedMessage method.

            // Get reported names for detector and hyperzone (root device name)
            string detectorReportedName = GetReportedName(message.DeviceName);
            string hyperzoneReportedName = GetReportedName(message.RootDeviceName);

            // The description is the enum member name, e.g. "DamperPositionChanged", which must
            // match the strings listed by GetTestEventDescriptions.
            CanonicalDeviceMessage deviceMessage = new CanonicalDeviceMessage(hyperzoneReportedName, detectorReportedName, message.DeviceName, message.DetectionEvent.ToString());
            MessageBus.Send(deviceMessage);
        }

        private void OnICDDeviceStateChangeMessage(ICDDeviceStateChangeMessage message)
        {
            if (message.DeviceType == c_HyperzoneDeviceType)
                return;

            // Don't generate a CanonicalDeviceMessage for an "uninitialized" or "deselected" state change event: it's
            // redundant to the Communications Lost/Restored events already generated.
            if (message.DeviceState == StateType.UNINITIALIZED || message.DeviceState == StateType.DESELECTED)
                return;

            // Get reported names for detector and hyperzone (root device name)
            string detectorReportedName = GetReportedName(message.DeviceName);
            string hyperzoneReportedName = GetReportedName(message.RootDeviceName);

            // States from ICDDeviceController arrive with DISABLED already folded into DESELECTED,
            // so disabled devices are also dropped by the check above.
            CanonicalDeviceMessage deviceMessage = new CanonicalDeviceMessage(hyperzoneReportedName, detectorReportedName, message.DeviceName, message.DeviceState.ToString());
            MessageBus.Send(deviceMessage);
        }

        private void OnReportedNameChangedMessage(ReportedNameChangedMessage message)
        {
            // Just update m_ICDToReportedNameMap: the value will either be changed or reset to the ICD name (if blank).
            // Also, it is unclear whether the dictionary is used by multiple threads, so we move it atomically after it's created.

            if (message.ICDDeviceName == null)
                return;

            // Copy-on-write: readers keep using the old dictionary until the single reference
            // assignment below swaps in the new one.
            Dictionary<string, string> newMap = new Dictionary<string, string>();
            foreach (var item in m_ICDToReportedNameMap)
            {
                newMap[item.Key] = item.Value;
            }

            // A reported name equal to the ICD name removes the entry, so GetReportedName falls
            // back to the ICD name. Any other value, including an empty string, is stored as
            // given.
            if (message.ICDDeviceName != message.ReportedName)
                newMap[message.ICDDeviceName] = message.ReportedName;
            else
                newMap.Remove(message.ICDDeviceName);

            m_ICDToReportedNameMap = newMap;
        }

        /// <summary>
        /// Returns the list of event/state descriptions that can be received for a TestResult of the given type.
        /// </summary>
        public static List<string> GetTestEventDescriptions(bool eventsForAPU)
        {
            // Each string must equal a description the handlers above can produce: the c_
            // constants or an enum member name.
            List<string> statesAndEvents = new List<string>();

            if (eventsForAPU)
            {
                statesAndEvents.Add(c_CommunicationsLost);
                statesAndEvents.Add(c_CommunicationsRestored);
                statesAndEvents.Add(StateType.ENABLING.ToString());
                statesAndEvents.Add(StateType.ERROR.ToString());
            }
            else
            {
                statesAndEvents.Add(DetectionEventType.DamperPositionChanged.ToString());
                statesAndEvents.Add(StateType.ENABLED.ToString());
                statesAndEvents.Add(StateType.ERROR.ToString());
            }

            return statesAndEvents;
        }

        /// <summary>
        /// Writes the reported names settings to the given object, which is intended to be saved in Settings.Default
        /// </summary>
        public void WriteSettings(Data.ReportedNameDictionarySettings settings)
        {
            // Entries are added or overwritten but never removed, so names already in the settings
            // and absent here are kept.
            foreach (KeyValuePair<string, string> pair in m_ICDToReportedNameMap)
                settings.ICDToReportedNameMap[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Updates reported names based on saved settings.
        /// </summary>
        public void SetCurrentSettings(Data.ReportedNameDictionarySettings settings)
        {
            // Also, it is unclear whether the dictionary is used by multiple threads, so we move it atomically after it's created.
            Dictionary<string, string> newMap = new Dictionary<string, string>();
            // The whole map is replaced: reported names not present in the settings are discarded.
            foreach (var item in settings.ICDToReportedNameMap)
            {
                newMap[item.Key] = item.Value;
            }

            m_ICDToReportedNameMap = newMap;
        }
    }
}
