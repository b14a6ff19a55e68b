/*
 * Process-wide liveness flag, kept in static fields. Reset records activity. ConnectionTerminated
 * sets a flag that nothing in this class clears. ConnectionIsAlive is false after that flag is
 * set, or when more than 10 seconds of local time have passed since the last Reset.
 */
using System;

namespace FenleLio.Connector.AzureRelay.Tunnel.Tunnel
{
    public static class RelayWatchdog
    {
        private static DateTime _lastActivityTime = DateTime.Now;
        private static bool _terminationRequestReceived = false;
        public static void Reset()
        {
            _lastActivityTime = DateTime.Now;
        }

        public static void ConnectionTerminated()
        {
            _terminationRequestReceived = true;
        }

        public static bool ConnectionIsAlive()
        {
            if (_terminationRequestReceived)
            {
                return false;
            }

            if ((DateTime.Now - _lastActivityTime).TotalSeconds > 10)
            {
                return false;
            }

            return true;
        }
    }
}
