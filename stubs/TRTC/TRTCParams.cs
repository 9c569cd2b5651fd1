// Stand-in for Tencent's TRTC SDK type trtc.TRTCParams (the SDK is not here).
namespace trtc
{
    /// <summary>Who enters which room, with what credentials and role.</summary>
    public struct TRTCParams
    {
        public uint sdkAppId;
        public string userId;
        public string userSig;
        public uint roomId;
        public string strRoomId;
        public TRTCRoleType role;
    }
}
