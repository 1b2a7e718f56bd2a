using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// An error message representing a failure condition when attempting to load a configuration
    /// </summary>
    internal class LoadConfigurationErrorMessage : BaseErrorMessage
    {
        #region Constructor
        /// <summary>
        /// AppController broadcasts this after the caller's failure action has run. The file name
        /// is the one that was requested.
        /// </summary>
        public LoadConfigurationErrorMessage(Exception exception, string configurationFileName)
            : base(exception)
        {
            ConfigurationFileName = configurationFileName;
        }
        #endregion //Constructor

        #region Public Properties
        public string ConfigurationFileName { get; private set; }
        #endregion //Public Properties
    }
}
