/*
 * An empty request whose type alone asks OnGuardAppController for the current server details.
 */
namespace CALBETOR.Integration.App.OnGuard.Messages
{
    internal class GetDataConduITServerInfoMessage
    {
    }
}
