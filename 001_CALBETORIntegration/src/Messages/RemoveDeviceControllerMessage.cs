using System.Linq;
using GalaSoft.MvvmLight;
using System.Net.Sockets;
using CALBETOR.Integration.Controllers;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message:  To remove the controller represented by the view model from the active controllers
    /// </summary>
    public class RemoveDeviceControllerMessage
    {
        #region Constructor
        /// <summary>
        /// AppController calls Disconnect on this controller before removing it, so the controller
        /// must not be null.
        /// </summary>
        public RemoveDeviceControllerMessage(ICDDeviceController controller)
        {
            Controller = controller;
        }
        #endregion //Constructor

        #region Public Properties
        public ICDDeviceController Controller { get; private set; }
        #endregion //Public Properties
    }
}
