// Stand-in for Tencent's TRTC SDK type trtc.TXDeviceInfo (the SDK is not here).
namespace trtc
{
    /// <summary>An audio or video device.</summary>
    public class TXDeviceInfo
    {
        public string devicePID = "";
        public string deviceName = "";
    }
}
