// Stand-in for the Agora RTC SDK's Agora.Rtc.IAudioDeviceManager (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The engine's audio devices.</summary>
    public interface IAudioDeviceManager
    {
        DeviceInfo[] EnumeratePlaybackDevices();

        DeviceInfo[] EnumerateRecordingDevices();

        int GetPlaybackDefaultDevice(ref string deviceId, ref string deviceName);

        int GetRecordingDefaultDevice(ref string deviceId, ref string deviceName);

        int SetPlaybackDevice(string deviceId);

        int SetRecordingDevice(string deviceId);

        int StartPlaybackDeviceTest(string testAudioFilePath);

        int StopPlaybackDeviceTest();

        int StartRecordingDeviceTest(int indicationInterval);

        int StopRecordingDeviceTest();
    }
}
