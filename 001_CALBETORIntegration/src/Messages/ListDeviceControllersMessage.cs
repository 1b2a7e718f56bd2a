/*
 * Snapshot of the device controller list, sent after each add or remove together with the
 * controllers that changed. AppController builds it while holding the list's lock. ToList copies
 * each collection, so later changes to the live list do not show in a message already sent.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using CALBETOR.Integration.Controllers;
using System.Net.Sockets;

namespace CALBETOR.Integration.Messages
{
    public class ListDeviceControllersMessage
    {
        #region Constructor
        /// <summary>
        /// Takes at most one added and one removed controller; AddICDDevice passes (list, new) and
        /// DisconnectFromDevice passes (list, null, old).
        /// </summary>
        public ListDeviceControllersMessage(IEnumerable<ICDDeviceController> currentControllers,
            ICDDeviceController addedController = null, ICDDeviceController removedController = null)
        {
            // The copy is what lets AppController send the message after releasing its lock.
            CurrentControllers = currentControllers.ToList().AsReadOnly();

            var addedControllerList = new List<ICDDeviceController>();
            // Null means none: for (list, new), Added holds one controller and Removed is empty.
            if (addedController != null)
                addedControllerList.Add(addedController);
            AddedControllers = addedControllerList.AsReadOnly();

            var removedControllerList = new List<ICDDeviceController>();
            if (removedController != null)
                removedControllerList.Add(removedController);
            RemovedControllers = removedControllerList.AsReadOnly();
        }
        /// <summary>
        /// Takes whole sequences for both changes; all three arguments must be non-null, because
        /// ToList is called on each one.
        /// </summary>
        public ListDeviceControllersMessage(IEnumerable<ICDDeviceController> currentControllers,
            IEnumerable<ICDDeviceController> addedControllers, IEnumerable<ICDDeviceController> removedControllers)
        {
            CurrentControllers = currentControllers.ToList().AsReadOnly();
            AddedControllers = addedControllers.ToList().AsReadOnly();
            RemovedControllers = removedControllers.ToList().AsReadOnly();
        }
        #endregion //Constructor

        #region Public Properties
        public ReadOnlyCollection<ICDDeviceController> CurrentControllers { get; private set; }
        public ReadOnlyCollection<ICDDeviceController> AddedControllers { get; private set; }
        public ReadOnlyCollection<ICDDeviceController> RemovedControllers { get; private set; }
        #endregion //Public Properties
    }
}
