// Stand-in for the Agora RTC SDK's Agora.Rtc.DeviceInfo (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>An audio or video device.</summary>
    public class DeviceInfo
    {
        public string deviceId = "";
        public string deviceName = "";
    }
}
