// Stand-in for Tencent Effect SDK's TencentEffectSDK.TencentEffectSDKInterface (the SDK and its
// licence server are not here): every licence check is refused, so the SDK never starts and
// effects are not applied.
namespace TencentEffectSDK
{
    /// <summary>The effect SDK's entry point.</summary>
    public class TencentEffectSDKInterface
    {
        /// <summary>Error code of a refused licence.</summary>
        public const int LicenseRefused = -1;

        /// <summary>The single instance.</summary>
        public static readonly TencentEffectSDKInterface instance = new TencentEffectSDKInterface();

        /// <summary>Where the effect resources are.</summary>
        public static string ResourceRootPath = "";

        /// <summary>Whether the SDK was started (never: no licence).</summary>
        public bool Initialized { get; private set; }

        /// <summary>Checks the licence: always refused here.</summary>
        public void setTELicense(string url, string key, LicenseCheckListener listener)
        {
            if (listener != null)
            {
                listener.onLicenseCheckFinish(LicenseRefused, "licence refused: no licence server in this build");
            }
        }

        /// <summary>Loads model resources (nothing to load without a licence).</summary>
        public void initModelResource()
        {
        }

        /// <summary>Starts the SDK: refused without a licence.</summary>
        public void initSDK(int mode)
        {
            Initialized = false;
        }

        /// <summary>Applies an effect (ignored: the SDK is not started).</summary>
        public void setEffect(Effect effect)
        {
        }

        public void onDestroy()
        {
            Initialized = false;
        }
    }
}
