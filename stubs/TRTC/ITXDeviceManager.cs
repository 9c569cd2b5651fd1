// Stand-in for Tencent's TRTC SDK interface trtc.ITXDeviceManager (the SDK is not here): the cloud's
// audio and video devices.
namespace trtc
{
    /// <summary>Lists and picks devices.</summary>
    public interface ITXDeviceManager
    {
        TXDeviceInfo[] getDevicesList(TXMediaDeviceType type);

        int setCurrentDevice(TXMediaDeviceType type, string deviceId);

        void setCameraCapturerParam(TXCameraCaptureParam param);

        int startMicDeviceTest(uint interval);

        int stopMicDeviceTest();

        int startSpeakerDeviceTest(string filePath);

        int stopSpeakerDeviceTest();
    }
}
