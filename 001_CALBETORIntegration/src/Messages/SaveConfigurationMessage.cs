/*
 * Request to save the current configuration to a file. AppController ignores it while a load is in
 * progress. If saving throws, SaveFailureAction, when given, gets the exception message.
 */
using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to ask the app controller to save the current configuration
    /// </summary>
    public class SaveConfigurationMessage
    {
        #region Constructor
        public SaveConfigurationMessage(string configurationFileName, Action<string> saveFailureAction = null)
        {
            ConfigurationFileName = configurationFileName;
            SaveFailureAction = saveFailureAction;
        }
        #endregion //Constructor

        #region Public Properties
        public string ConfigurationFileName { get; private set; }
        public Action<string> SaveFailureAction { get; private set; }
        #endregion //Public Properties
    }
}
