/*
 * Request for AppController to load a configuration file. While the load runs, save requests are
 * ignored. If loading throws, LoadFailureAction, when given, receives the exception message, and a
 * LoadConfigurationErrorMessage is sent as well.
 */
using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to ask the app controller to load a configuration
    /// </summary>
    public class LoadConfigurationMessage
    {
        #region Constructor
        public LoadConfigurationMessage(string configurationFileName, Action<string> loadFailureAction = null)
        {
            ConfigurationFileName = configurationFileName;
            LoadFailureAction = loadFailureAction;
        }
        #endregion //Constructor

        #region Public Properties
        public string ConfigurationFileName { get; private set; }
        public Action<string> LoadFailureAction { get; private set; }
        #endregion //Public Properties
    }
}
