/*
 * Finds a free loopback TCP port by briefly starting and stopping a listener on it.
 */
using System.Net;
using System.Net.Sockets;

namespace FenleLio.Connector.Common.LocalTcpPort
{
    public class LocalRdpPortSelector : IRdpPortSelector
    {
        public int GetAvailablePort(int? rangeStart)
        {
            // With no start value, port 0 lets the system pick any free port.
            if (rangeStart == null)
            {
                return TryListen(0);
            }

            // Tries ports upward to 65535 and returns the first one that binds. Starting from 3390
            // with 3390 taken, it returns 3391.
            for (var port = rangeStart.Value; port <= IPEndPoint.MaxPort; port++)
            {
                var availablePort = TryListen(port);
                if (availablePort != 0)
                {
                    return availablePort;
                }
            }

            throw new SocketException((int)SocketError.AddressAlreadyInUse);
        }

        /// <summary>
        /// Returns the port the listener got, or 0 when the port is taken.
        /// </summary>
        private static int TryListen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
                // A bound listener never reports port 0, so TryListen can use 0 to mean "taken".
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (SocketException)
            {
                return 0;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
