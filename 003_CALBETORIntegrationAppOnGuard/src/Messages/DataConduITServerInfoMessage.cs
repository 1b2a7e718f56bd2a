/*
 * Reply to GetDataConduITServerInfoMessage, carrying the controller's current host, username and
 * password back to the configuration dialog to prefill its fields.
 */
using System.Security;

namespace CALBETOR.Integration.App.OnGuard.Messages
{
    #region internal class DataConduITServerInfoMessage

    internal class DataConduITServerInfoMessage
    {
        public string Host { get; private set; }
        public string Username { get; private set; }
        public SecureString Password { get; private set; }

        public DataConduITServerInfoMessage(string host, string username, SecureString password)
        {
            Host = host;
            Username = username;
            Password = password;
        }
    }
    #endregion
}
