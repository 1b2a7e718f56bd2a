/*
 * Hands out one shared UDPServer per port. It creates the server on the first request and keeps it
 * in a static dictionary for later calls.
 */
using System.Collections.Generic;

namespace CALBETOR.Utilities.Net
{
    public static class UDPManager
    {
        private static readonly Dictionary<int, UDPServer> UDPServers;
        static UDPManager()
        {
            UDPServers = new Dictionary<int, UDPServer>();
        }

        public static UDPServer GetServer(int port)
        {
            // The lock makes the check and the creation one step, so concurrent callers asking for
            // the same port get the same instance.
            lock (UDPServers)
            {
                if (UDPServers.ContainsKey(port)) return UDPServers[port];
                UDPServers[port] = new UDPServer(port);
                return UDPServers[port];
            }
        }
    }
}
