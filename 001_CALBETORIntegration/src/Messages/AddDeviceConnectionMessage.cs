namespace CALBETOR.Integration.Messages
{
    // A message to add a connection to a device
    public class AddDeviceConnectionMessage
    {
        public string Host { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// AppController ignores this when a controller for the same host and port already exists.
        /// </summary>
        public AddDeviceConnectionMessage(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }
}
