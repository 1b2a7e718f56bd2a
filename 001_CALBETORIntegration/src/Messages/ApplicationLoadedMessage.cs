using GalaSoft.MvvmLight.Messaging;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent when the application has loaded and the path created for the local app
    /// settings.
    /// </summary>
    public class ApplicationLoadedMessage
    {
        #region Constructor
        /// <summary>
        /// Carries the folder for local settings. The path is stored exactly as given, without any
        /// check.
        /// </summary>
        public ApplicationLoadedMessage(string programDataPath)
        {
            ProgramDataPath = programDataPath;
        }
        #endregion //Constructor

        #region Public Properties
        public string ProgramDataPath { get; private set; }
        #endregion //Public Properties
    }
}
