// Stand-in for the Agora RTC SDK's Agora.Rtc.IRtcEngineEx (the SDK is not here): the engine's
// calls for a second channel connection.
namespace Agora.Rtc
{
    /// <summary>The RTC engine with several channel connections.</summary>
    public interface IRtcEngineEx : IRtcEngine
    {
        int JoinChannelEx(string token, RtcConnection connection, ChannelMediaOptions options);

        int LeaveChannelEx(RtcConnection connection);

        int UpdateChannelMediaOptionsEx(ChannelMediaOptions options, RtcConnection connection);

        int MuteLocalAudioStreamEx(bool mute, RtcConnection connection);

        int MuteLocalVideoStreamEx(bool mute, RtcConnection connection);
    }
}
