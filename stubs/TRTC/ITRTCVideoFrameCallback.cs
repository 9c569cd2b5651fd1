// Stand-in for Tencent's TRTC SDK interface trtc.ITRTCVideoFrameCallback (the SDK is not here):
// custom processing of local video frames.
namespace trtc
{
    /// <summary>Processes local video frames before they are sent.</summary>
    public interface ITRTCVideoFrameCallback
    {
    }
}
