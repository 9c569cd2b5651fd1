// Stand-in for the Agora RTC SDK's Agora.Rtc.AUDIO_SCENARIO_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum AUDIO_SCENARIO_TYPE
    {
        AUDIO_SCENARIO_DEFAULT = 0,
        AUDIO_SCENARIO_GAME_STREAMING = 3,
        AUDIO_SCENARIO_CHATROOM = 5
    }
}
