using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>The device's network state.</summary>
    public static class NetworkModule
    {
        public static bool HasNetwork()
        {
            return UnityEngine.Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
