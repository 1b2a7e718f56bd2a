/*
 * The reply to GetXProtectServerInfoMessage, carrying the controller's current host and port for
 * the configuration dialog.
 */
namespace CALBETOR.Integration.App.XProtect.Messages
{
  class XProtectServerInfoMessage
  {
    public string Host { get; private set; }
    public int Port { get; private set; }

    public XProtectServerInfoMessage(string host, int port)
    {
      Host = host;
      Port = port;
    }
  }
}
