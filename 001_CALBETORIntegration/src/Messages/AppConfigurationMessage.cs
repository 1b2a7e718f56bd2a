namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// Message sent to the application configuration provider to write the current app
    /// configuration when it has finished processing.
    /// </summary>
    public class AppConfigurationMessage
    {
        /// <summary>
        /// Carries no data; the message type alone is the signal.
        /// </summary>
        public AppConfigurationMessage()
        {
        }
    }
}
