using UnityEngine;

namespace Platforms
{
    /// <summary>Hands out the bridge of the platform the app runs on.</summary>
    public class PlatformBridge
    {
        private BridgeBase _bridge;

        /// <summary>The bridge of the running platform (made on first use).</summary>
        public BridgeBase GetBridge()
        {
            if (_bridge == null)
            {
                _bridge = UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer
                    ? new BridgeWindows()
                    : new BridgeBase();
            }
            return _bridge;
        }
    }
}
