/*
 * Tracks whether the machine has a network connection and raises NetworkAvailabilityChanged only
 * when that answer flips. The static constructor stores the first reading and subscribes to
 * address changes, and each change re-reads the state and compares it with the stored one.
 */
using System;
using System.Net.NetworkInformation;

namespace TubeSaver.Utility
{
    public class NetworkMonitor
    {
        private static bool _lastStatus;

        /// <summary>
        /// Runs once, on first use of any static member, so only changes after that point raise the
        /// event.
        /// </summary>
        static NetworkMonitor()
        {
            _lastStatus = GetIsNetworkAvailable();
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

        public static event EventHandler<NetworkAvailabilityEventArgs> NetworkAvailabilityChanged;

        protected static void OnNetworkAvailabilityChanged(NetworkAvailabilityEventArgs args)
        {
            var handler = NetworkAvailabilityChanged;
            if (handler != null)
            {
                // The sender is null because the event is static.
                handler(null, args);
            }
        }

        public static bool GetIsNetworkAvailable()
        {
            int lpdwFlags;
            // Only the returned bool is used; the connection flags are discarded.
            return WinINET.InternetGetConnectedState(out lpdwFlags, 0);
        }

        private static void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            var status = GetIsNetworkAvailable();

            if (_lastStatus != status)
            {
                _lastStatus = status;
                OnNetworkAvailabilityChanged(new NetworkAvailabilityEventArgs(status));
            }
        }
    }

    public class NetworkAvailabilityEventArgs : EventArgs
    {
        public bool IsAvailable { get; set; }

        public NetworkAvailabilityEventArgs() { }

        public NetworkAvailabilityEventArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }
    }
}
