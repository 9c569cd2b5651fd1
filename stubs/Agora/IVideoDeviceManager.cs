// Stand-in for the Agora RTC SDK's Agora.Rtc.IVideoDeviceManager (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The engine's cameras.</summary>
    public interface IVideoDeviceManager
    {
        DeviceInfo[] EnumerateVideoDevices();

        int SetDevice(string deviceIdUTF8);
    }
}
