/*
 * Error message sent by AppController when SaveConfiguration throws, pairing the exception with
 * the target file name. It is internal, so only this assembly can create it or register for it.
 */
using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to represent a failure to save a configuration
    /// </summary>
    internal class SaveConfigurationErrorMessage : BaseErrorMessage
    {
        #region Constructor
        public SaveConfigurationErrorMessage(Exception exception, string configurationFileName)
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
