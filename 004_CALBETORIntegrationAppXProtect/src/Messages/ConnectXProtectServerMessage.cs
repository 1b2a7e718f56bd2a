/*
 * Carries a host and port, which XProtectController keeps as the address for later event sends.
 */
namespace CALBETOR.Integration.App.XProtect.Messages
{
  class ConnectXProtectServerMessage
  {
    public string Host { get; private set; }
    public int Port { get; private set; }

    public ConnectXProtectServerMessage(string host, int port)
    {
      Host = host;
      Port = port;
    }
  }
}
