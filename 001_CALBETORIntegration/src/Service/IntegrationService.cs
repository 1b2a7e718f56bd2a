/*
 * Declares a WCF duplex contract: clients pull the root-device list and the connection state
 * through two operations, and the service pushes the same two kinds of data back through the
 * callback contract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;
using System.ServiceModel.Description;

using CALBETOR.Integration.Messages;

namespace CALBETOR.Integration.Service
{
    [ServiceContract(CallbackContract = typeof(IIntegrationServiceCallback))]
    public interface IIntegrationService
    {
        [OperationContract]
        List<ICDRootDevice> GetDevices(bool force = false);

        [OperationContract]
        CCDEConnectionState GetCCDEConnectionState(bool force = false);
    }

    public interface IIntegrationServiceCallback
    {
        /// <summary>
        /// IsOneWay means the service sends these updates without waiting for a reply from the
        /// client.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeviceUpdate(List<ICDRootDevice> devices);

        [OperationContract(IsOneWay = true)]
        void CCDEConnectionStateUpdate(CCDEConnectionState state);
    }
}
