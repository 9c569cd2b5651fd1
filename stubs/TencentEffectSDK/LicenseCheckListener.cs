// Stand-in for Tencent Effect SDK's TencentEffectSDK.LicenseCheckListener (the SDK is not here):
// told how a licence check ended.
namespace TencentEffectSDK
{
    /// <summary>Receives the result of a licence check.</summary>
    public interface LicenseCheckListener
    {
        void onLicenseCheckFinish(int errorCode, string msg);
    }
}
