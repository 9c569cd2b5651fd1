using trtc;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Handles the local camera frames of the live room before they are sent, where the beauty
    /// effects are put on. No effect engine draws here, so each frame goes on as it came.
    /// </summary>
    public class LivePlayerTencentTRTCVideoFrameCallback : ITRTCVideoFrameCallback
    {
    }
}
