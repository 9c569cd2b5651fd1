// Stand-in for Tencent's TRTC SDK type trtc.TXLiteAVError (the SDK is not here).
namespace trtc
{
    public enum TXLiteAVError
    {
        ERR_NULL = 0,
        ERR_CAMERA_START_FAIL = -1301,
        ERR_MIC_START_FAIL = -1302,
        ERR_CAMERA_NOT_AUTHORIZED = -1314,
        ERR_MIC_NOT_AUTHORIZED = -1317,
        ERR_ROOM_ENTER_FAIL = -3301,
        ERR_SERVER_INFO_SERVICE_SUSPENDED = -100013
    }
}
