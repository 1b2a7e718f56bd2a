/*
 * Enumerates four server connection states, with Unknown as a separate value.
 */
namespace CALBETOR.Integration.Messages
{
    public enum ServerConnectionStatus
    {
        Disconnected, Connecting, Connected, Unknown
    }
}
