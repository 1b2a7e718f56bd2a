/*
 * Wraps a ManagementException together with the device name and event text involved, and lifts the
 * Description property out of the exception's error information. ToString combines the exception
 * message with that description.
 */
using System.Linq;
using System.Management;
using CALBETOR.Integration.Messages;

namespace CALBETOR.Integration.App.OnGuard.Messages
{
    #region internal class DataConduITErrorMessage : BaseErrorMessage

    internal class DataConduITErrorMessage : BaseErrorMessage
    {
        private const string c_DescriptionFieldName = @"Description";

        public string DeviceName { get; private set; }
        public string EventText { get; private set; }
        public string Description { get; private set; }

        public DataConduITErrorMessage(ManagementException managementException, string deviceName, string eventText)
            : base(managementException)
        {
            DeviceName = deviceName;
            EventText = eventText;
            if (managementException.ErrorInformation != null &&
                managementException.ErrorInformation.Properties != null)
            {

                // Takes the first property named Description; it stays null when there is none or
                // its value is not a string.
                Description =
                    managementException.ErrorInformation.Properties.OfType<PropertyData>().Where(
                        p => (p.Name == c_DescriptionFieldName)).Select(
                            p => p.Value as string).FirstOrDefault();
            }
        }

        public override string ToString()
        {
            return string.Format("DataConduIT Error: {0} - {1}", SourceException.Message, Description);
        }
    }
    #endregion
}
