namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message to ask the app controller to set the configuration to default
    /// </summary>
    public class DefaultConfigurationMessage
    {
        #region Constructor
        /// <summary>
        /// Carries no data; saves are ignored while the defaults are being applied.
        /// </summary>
        public DefaultConfigurationMessage()
        {
        }
        #endregion //Constructor
    }
}
