using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Facts about the device's network.</summary>
    public static class NetworkUtils
    {
        /// <summary>Whether the device is online through the phone carrier's data network.</summary>
        public static bool isTelephonyNetwork
        {
            get { return UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork; }
        }
    }
}
