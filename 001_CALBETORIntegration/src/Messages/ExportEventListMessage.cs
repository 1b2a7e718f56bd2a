using System.Linq;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message:  Export the selected events from the applications Visibility Log
    /// </summary>
    public class ExportEventListMessage
    {
        #region Constructor
        /// <summary>
        /// Holds only the target file name; the message does not carry which events are selected.
        /// </summary>
        public ExportEventListMessage(string fileName)
        {
            FileName = fileName;
        }
        #endregion //Constructor

        #region Public Properties
        public string FileName { get; private set; }
        #endregion //Public Properties
    }
}
