/*
 * Carries a device name tree as a dictionary from a name to an array of names. Only the property
 * reference is fixed, so a sender fills the empty dictionary in place.
 */
using System.Collections.Generic;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to return the Device Name Tree
    /// </summary>
    public class DeviceNameTreeMessage
    {
        #region Constructor
        public DeviceNameTreeMessage()
        {
            Tree = new Dictionary<string, string[]>();
        }
        #endregion //Constructor
        #region Public Properties
        public Dictionary<string, string[]> Tree { get; private set; }
        #endregion //Public Properties
    }
}
