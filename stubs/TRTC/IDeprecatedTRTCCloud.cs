// Stand-in for Tencent's TRTC SDK interface trtc.IDeprecatedTRTCCloud (the SDK is not here): older
// cloud calls the SDK still offers.
namespace trtc
{
    /// <summary>Deprecated calls of the TRTC cloud.</summary>
    public interface IDeprecatedTRTCCloud
    {
        void setVideoEncoderMirror(bool mirror);
    }
}
