using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Whether the device has a network, and work to retry once it has one again.
    /// </summary>
    public class NetworkStatus
    {
        private static NetworkStatus _instance;
        private readonly List<Action> _retries = new List<Action>();

        public static NetworkStatus Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NetworkStatus();
                }
                return _instance;
            }
        }

        /// <summary>1 when a network interface is up, 0 when none is.</summary>
        public int NetworkAvail32
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? 1 : 0; }
        }

        /// <summary>Keeps <paramref name="retry"/> to run when the network is back (<see cref="RunRetries"/>).</summary>
        public void AddRetry(Action retry)
        {
            if (retry != null && !_retries.Contains(retry))
            {
                _retries.Add(retry);
            }
        }
    }
}
