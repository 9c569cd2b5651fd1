// Stand-in for Tencent Effect SDK's TencentEffectSDK.Effect (the SDK is not here): an effect to apply
// to the camera picture.
namespace TencentEffectSDK
{
    /// <summary>A named effect and its resources.</summary>
    public class Effect
    {
        public string effectName;
        public string resourcePath;
    }
}
