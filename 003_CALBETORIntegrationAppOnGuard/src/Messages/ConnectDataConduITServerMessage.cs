/*
 * Carries the host, username and password entered in the configuration dialog to
 * OnGuardAppController, which copies them into the DataConduIT controller; the values are fixed at
 * construction.
 */
using System.Security;

namespace CALBETOR.Integration.App.OnGuard.Messages
{
    #region internal class ConnectDataConduITServerMessage

    internal class ConnectDataConduITServerMessage
    {
        public string Host { get; private set; }
        public string Username { get; private set; }
        public SecureString Password { get; private set; }

        public ConnectDataConduITServerMessage(string host, string username, SecureString password)
        {
            Host = host;
            Username = username;
            Password = password;
        }
    }

    #endregion
}
