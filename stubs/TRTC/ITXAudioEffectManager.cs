// Stand-in for Tencent's TRTC SDK interface trtc.ITXAudioEffectManager (the SDK is not here).
namespace trtc
{
    /// <summary>Audio effects of the cloud.</summary>
    public interface ITXAudioEffectManager
    {
        void enableVoiceEarMonitor(bool enable);
    }
}
