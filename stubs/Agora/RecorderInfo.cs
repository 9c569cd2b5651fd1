// Stand-in for the Agora RTC SDK's Agora.Rtc.RecorderInfo (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Progress of a recording.</summary>
    public class RecorderInfo
    {
    }
}
