// Stand-in for the Agora RTC SDK's Agora.Rtc.MEDIA_PLAYER_STATE (the SDK is not here).
namespace Agora.Rtc
{
    public enum MEDIA_PLAYER_STATE
    {
        PLAYER_STATE_IDLE = 0,
        PLAYER_STATE_OPENING = 1,
        PLAYER_STATE_OPEN_COMPLETED = 2,
        PLAYER_STATE_PLAYING = 3,
        PLAYER_STATE_PAUSED = 4,
        PLAYER_STATE_PLAYBACK_COMPLETED = 5,
        PLAYER_STATE_PLAYBACK_ALL_LOOPS_COMPLETED = 6,
        PLAYER_STATE_STOPPED = 7,
        PLAYER_STATE_FAILED = 100
    }
}
