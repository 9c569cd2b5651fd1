// Stand-in for the Agora RTC SDK's Agora.Rtc.LogConfig (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Log settings of the engine (kept, unused).</summary>
    public class LogConfig
    {
    }
}
