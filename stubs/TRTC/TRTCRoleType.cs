// Stand-in for Tencent's TRTC SDK type trtc.TRTCRoleType (the SDK is not here).
namespace trtc
{
    public enum TRTCRoleType
    {
        TRTCRoleAnchor = 20,
        TRTCRoleAudience = 21
    }
}
