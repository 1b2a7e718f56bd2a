/*
 * An empty request that XProtectController answers with the current host and port.
 */
namespace CALBETOR.Integration.App.XProtect.Messages
{
  class GetXProtectServerInfoMessage
  {
  }
}
