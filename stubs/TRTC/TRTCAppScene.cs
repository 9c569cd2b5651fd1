// Stand-in for Tencent's TRTC SDK type trtc.TRTCAppScene (the SDK is not here).
namespace trtc
{
    public enum TRTCAppScene
    {
        TRTCAppSceneVideoCall = 0,
        TRTCAppSceneLIVE = 1,
        TRTCAppSceneAudioCall = 2,
        TRTCAppSceneVoiceChatRoom = 3
    }
}
