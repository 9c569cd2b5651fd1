// Stand-in for the Agora RTC SDK's Agora.Rtc.IRtcEngine (the SDK is not here): the calls the app
// makes on the RTC engine.
namespace Agora.Rtc
{
    /// <summary>The RTC engine.</summary>
    public interface IRtcEngine
    {
        int Initialize(RtcEngineContext context);

        int InitEventHandler(IRtcEngineEventHandler engineEventHandler);

        void Dispose(bool sync = false);

        int SetParameters(string parameters);

        int SetParameters(string key, bool value);

        int SetParameters(string key, int value);

        int SetParameters(string key, long value);

        int SetParameters(string key, double value);

        int SetParameters(string key, string value);

        int EnableVideo();

        int DisableVideo();

        int EnableAudio();

        int DisableAudio();

        int EnableLocalAudio(bool enabled);

        int EnableLocalVideo(bool enabled);

        int StartPreview();

        int StopPreview();

        int SwitchCamera();

        int SetClientRole(CLIENT_ROLE_TYPE role);

        int SetAudioScenario(AUDIO_SCENARIO_TYPE scenario);

        int SetAudioSessionOperationRestriction(AUDIO_SESSION_OPERATION_RESTRICTION restriction);

        int SetVideoEncoderConfiguration(VideoEncoderConfiguration config);

        int SetRemoteUserPriority(uint uid, PRIORITY_TYPE userPriority);

        int EnableAudioVolumeIndication(int interval, int smooth, bool reportVad = false);

        int EnableInEarMonitoring(bool enabled, int includeAudioFilters);

        int JoinChannel(string token, string channelId, uint uid, ChannelMediaOptions options);

        int LeaveChannel();

        int UpdateChannelMediaOptions(ChannelMediaOptions options);

        int MuteLocalAudioStream(bool mute);

        int MuteLocalVideoStream(bool mute);

        int MuteRemoteAudioStream(uint uid, bool mute);

        int MuteRemoteVideoStream(uint uid, bool mute);

        int AdjustPlaybackSignalVolume(int volume);

        int AdjustRecordingSignalVolume(int volume);

        int StartAudioRecording(string filePath, AUDIO_RECORDING_QUALITY_TYPE quality);

        int StopAudioRecording();

        IAudioDeviceManager GetAudioDeviceManager();

        IVideoDeviceManager GetVideoDeviceManager();

        IMediaPlayer CreateMediaPlayer();

        int DestroyMediaPlayer(IMediaPlayer mediaPlayer);

        IMediaRecorder CreateMediaRecorder(RecorderStreamInfo info);

        int DestroyMediaRecorder(IMediaRecorder mediaRecorder);

        IVideoEffectObject CreateVideoEffectObject(string bundlePath, MEDIA_SOURCE_TYPE type);

        int DestroyVideoEffectObject(IVideoEffectObject videoEffectObject);
    }
}
