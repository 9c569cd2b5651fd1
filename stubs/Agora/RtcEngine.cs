// Stand-in for the Agora RTC SDK's Agora.Rtc.RtcEngine (the SDK and its servers are not here): the
// engine keeps its local settings and answers at once; its one video device is the engine's camera
// (UnityEngine.WebCamTexture), media players and recorders report failure; its one recording device is the
// engine's microphone (UnityEngine.Microphone), whose audio recording writes a WAV file of silence
// as long as the recording ran (16 kHz, 16-bit, mono). Joining a channel joins
// the room of the RTC service stand-in (stubs/RtcService): the join succeeds and the users the
// service lists for it are reported joined, sending no media; with no service the connection is
// reported lost. Events are posted to the creating thread's SynchronizationContext when it has one.
using System;
using System.IO;
using System.Threading;

namespace Agora.Rtc
{
    /// <summary>The RTC engine (local-only stand-in).</summary>
    public class RtcEngine : IRtcEngineEx, IAudioDeviceManager, IVideoDeviceManager
    {
        private const int ErrNotInitialized = -(int)ERROR_CODE_TYPE.ERR_NOT_INITIALIZED;
        private const int ErrNotSupported = -(int)ERROR_CODE_TYPE.ERR_NOT_SUPPORTED;
        private const int ErrInvalidArgument = -2;

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private IRtcEngineEventHandler handler;
        private int nextPlayerId = 1;
        private string audioRecordingPath;
        private float audioRecordingStart;

        /// <summary>The settings given to Initialize, or null.</summary>
        public RtcEngineContext Context { get; private set; }

        /// <summary>The channel joined last, or null.</summary>
        public RtcConnection Connection { get; private set; }

        /// <summary>The role set last.</summary>
        public CLIENT_ROLE_TYPE ClientRole { get; private set; } = CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE;

        /// <summary>Whether the local audio stream is muted.</summary>
        public bool LocalAudioMuted { get; private set; }

        /// <summary>Whether the local video stream is muted.</summary>
        public bool LocalVideoMuted { get; private set; }

        /// <summary>Makes an engine.</summary>
        public static IRtcEngine CreateAgoraRtcEngine()
        {
            return new RtcEngine();
        }

        /// <summary>Makes an engine that can join several channels.</summary>
        public static IRtcEngineEx CreateAgoraRtcEngineEx()
        {
            return new RtcEngine();
        }

        public int Initialize(RtcEngineContext ctx)
        {
            if (ctx == null || string.IsNullOrEmpty(ctx.appId))
            {
                return ErrInvalidArgument;
            }
            Context = ctx;
            return 0;
        }

        public int InitEventHandler(IRtcEngineEventHandler engineEventHandler)
        {
            handler = engineEventHandler;
            return 0;
        }

        /// <summary>
        /// Only drops the handler, settings and joined channel; the SDK's Dispose also releases the
        /// native engine itself, while this object can still be initialised again afterwards.
        /// </summary>
        public void Dispose(bool sync = false)
        {
            handler = null;
            Context = null;
            Connection = null;
        }

        public int SetParameters(string parameters)
        {
            return Ready();
        }

        public int SetParameters(string key, bool value)
        {
            return Ready();
        }

        public int SetParameters(string key, int value)
        {
            return Ready();
        }

        public int SetParameters(string key, long value)
        {
            return Ready();
        }

        public int SetParameters(string key, double value)
        {
            return Ready();
        }

        public int SetParameters(string key, string value)
        {
            return Ready();
        }

        public int EnableVideo()
        {
            return Ready();
        }

        public int DisableVideo()
        {
            return Ready();
        }

        public int EnableAudio()
        {
            return Ready();
        }

        public int DisableAudio()
        {
            return Ready();
        }

        public int EnableLocalAudio(bool enabled)
        {
            return Ready();
        }

        public int EnableLocalVideo(bool enabled)
        {
            return Ready();
        }

        public int StartPreview()
        {
            return Ready();
        }

        public int StopPreview()
        {
            return Ready();
        }

        /// <summary>
        /// Always fails as not supported in this stub, where the SDK switches between the front and
        /// rear cameras on a mobile device.
        /// </summary>
        public int SwitchCamera()
        {
            return ErrNotSupported;
        }

        public int SetClientRole(CLIENT_ROLE_TYPE role)
        {
            ClientRole = role;
            return Ready();
        }

        public int SetAudioScenario(AUDIO_SCENARIO_TYPE scenario)
        {
            return Ready();
        }

        public int SetAudioSessionOperationRestriction(AUDIO_SESSION_OPERATION_RESTRICTION restriction)
        {
            return Ready();
        }

        public int SetVideoEncoderConfiguration(VideoEncoderConfiguration config)
        {
            return Ready();
        }

        public int SetRemoteUserPriority(uint uid, PRIORITY_TYPE userPriority)
        {
            return Ready();
        }

        public int EnableAudioVolumeIndication(int interval, int smooth, bool reportVad = false)
        {
            return Ready();
        }

        public int EnableInEarMonitoring(bool enabled, int includeAudioFilters)
        {
            return Ready();
        }

        /// <summary>Joins the service's room: success, then the others in it (the connection is lost when there is no service).</summary>
        public int JoinChannel(string token, string channelId, uint uid, ChannelMediaOptions options)
        {
            return JoinChannelEx(token, new RtcConnection(channelId, uid), options);
        }

        public int JoinChannelEx(string token, RtcConnection connection, ChannelMediaOptions options)
        {
            int r = Ready();
            if (r != 0)
            {
                return r;
            }
            if (connection == null || string.IsNullOrEmpty(connection.channelId))
            {
                return ErrInvalidArgument;
            }
            if (options != null && options.clientRoleType.HasValue)
            {
                ClientRole = options.clientRoleType.GetValue();
            }
            Connection = connection;
            if (!RtcService.RtcRoom.Reachable)
            {
                Post(h => h.OnConnectionLost(connection));
                return 0;
            }
            Post(h => h.OnJoinChannelSuccess(connection, 0));
            RtcService.RtcRoom.Members(connection.channelId, ids =>
            {
                foreach (string id in ids)
                {
                    uint uid;
                    if (uint.TryParse(id, out uid) && uid != connection.localUid)
                    {
                        Post(h => h.OnUserJoined(connection, uid, 0));
                    }
                }
            });
            return 0;
        }

        /// <summary>
        /// Clears the channel and posts no event, where the SDK reports leaving through the
        /// handler's OnLeaveChannel callback.
        /// </summary>
        public int LeaveChannel()
        {
            Connection = null;
            return Ready();
        }

        /// <summary>
        /// The connection argument is ignored: whatever channel was joined last is the one left.
        /// </summary>
        public int LeaveChannelEx(RtcConnection connection)
        {
            return LeaveChannel();
        }

        /// <summary>
        /// The options are not applied; in particular a clientRoleType in them leaves ClientRole
        /// unchanged, unlike JoinChannelEx, which takes it.
        /// </summary>
        public int UpdateChannelMediaOptions(ChannelMediaOptions options)
        {
            return Ready();
        }

        public int UpdateChannelMediaOptionsEx(ChannelMediaOptions options, RtcConnection connection)
        {
            return Ready();
        }

        public int MuteLocalAudioStream(bool mute)
        {
            LocalAudioMuted = mute;
            return Ready();
        }

        public int MuteLocalVideoStream(bool mute)
        {
            LocalVideoMuted = mute;
            return Ready();
        }

        /// <summary>
        /// The connection is ignored, so this mutes the one local stream the engine tracks,
        /// whatever channel is named.
        /// </summary>
        public int MuteLocalAudioStreamEx(bool mute, RtcConnection connection)
        {
            return MuteLocalAudioStream(mute);
        }

        public int MuteLocalVideoStreamEx(bool mute, RtcConnection connection)
        {
            return MuteLocalVideoStream(mute);
        }

        public int MuteRemoteAudioStream(uint uid, bool mute)
        {
            return Ready();
        }

        public int MuteRemoteVideoStream(uint uid, bool mute)
        {
            return Ready();
        }

        public int AdjustPlaybackSignalVolume(int volume)
        {
            return Ready();
        }

        public int AdjustRecordingSignalVolume(int volume)
        {
            return Ready();
        }

        /// <summary>Starts recording the microphone (silence) into <paramref name="filePath"/>, written when it stops.</summary>
        public int StartAudioRecording(string filePath, AUDIO_RECORDING_QUALITY_TYPE quality)
        {
            if (Context == null)
            {
                return ErrNotInitialized;
            }
            if (string.IsNullOrEmpty(filePath))
            {
                return ErrInvalidArgument;
            }
            // The quality is ignored: the file is always 16 kHz, 16-bit mono silence, where the
            // SDK records the real microphone and takes the sample rate from the quality.
            audioRecordingPath = filePath;
            audioRecordingStart = UnityEngine.Time.realtimeSinceStartup;
            return 0;
        }

        /// <summary>Ends the recording: its file gets the silence of the time it ran.</summary>
        public int StopAudioRecording()
        {
            if (audioRecordingPath != null)
            {
                const int rate = 16000;
                // For a recording that ran 2.5 s: 40000 samples, an 80000-byte data chunk and a
                // RIFF size field of 80036.
                int samples = (int)((UnityEngine.Time.realtimeSinceStartup - audioRecordingStart) * rate);
                using (var writer = new BinaryWriter(File.Create(audioRecordingPath)))
                {
                    writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                    writer.Write(36 + samples * 2);
                    writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                    writer.Write(16);
                    writer.Write((short)1);
                    writer.Write((short)1);
                    writer.Write(rate);
                    writer.Write(rate * 2);
                    writer.Write((short)2);
                    writer.Write((short)16);
                    writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                    writer.Write(samples * 2);
                    writer.Write(new byte[samples * 2]);
                }
                audioRecordingPath = null;
            }
            return Ready();
        }

        public IAudioDeviceManager GetAudioDeviceManager()
        {
            return this;
        }

        public IVideoDeviceManager GetVideoDeviceManager()
        {
            return this;
        }

        public IMediaPlayer CreateMediaPlayer()
        {
            return Context == null ? null : new RtcMediaPlayer(nextPlayerId++, context);
        }

        public int DestroyMediaPlayer(IMediaPlayer mediaPlayer)
        {
            return Ready();
        }

        public IMediaRecorder CreateMediaRecorder(RecorderStreamInfo info)
        {
            return Context == null ? null : new RtcMediaRecorder(info, context);
        }

        public int DestroyMediaRecorder(IMediaRecorder mediaRecorder)
        {
            return Ready();
        }

        /// <summary>No effect engine is here: returns null.</summary>
        public IVideoEffectObject CreateVideoEffectObject(string bundlePath, MEDIA_SOURCE_TYPE type)
        {
            return null;
        }

        public int DestroyVideoEffectObject(IVideoEffectObject videoEffectObject)
        {
            return Ready();
        }

        /// <summary>
        /// Always empty here, where the SDK lists the playback devices on desktop platforms.
        /// </summary>
        public DeviceInfo[] EnumeratePlaybackDevices()
        {
            return new DeviceInfo[0];
        }

        public DeviceInfo[] EnumerateRecordingDevices()
        {
            return Array.ConvertAll(UnityEngine.Microphone.devices, d => new DeviceInfo { deviceId = d, deviceName = d });
        }

        public DeviceInfo[] EnumerateVideoDevices()
        {
            return Array.ConvertAll(UnityEngine.WebCamTexture.devices, d => new DeviceInfo { deviceId = d.name, deviceName = d.name });
        }

        /// <summary>
        /// Choosing or reading the playback device always fails as not supported in this stub; the
        /// SDK does both on desktop platforms.
        /// </summary>
        public int GetPlaybackDefaultDevice(ref string deviceId, ref string deviceName)
        {
            deviceId = "";
            deviceName = "";
            return ErrNotSupported;
        }

        public int GetRecordingDefaultDevice(ref string deviceId, ref string deviceName)
        {
            deviceId = UnityEngine.Microphone.devices[0];
            deviceName = deviceId;
            return Ready();
        }

        public int SetPlaybackDevice(string deviceId)
        {
            return ErrNotSupported;
        }

        public int SetRecordingDevice(string deviceId)
        {
            return Array.IndexOf(UnityEngine.Microphone.devices, deviceId) < 0 ? ErrInvalidArgument : Ready();
        }

        public int SetDevice(string deviceIdUTF8)
        {
            return ErrNotSupported;
        }

        /// <summary>
        /// Device tests always fail as not supported here; the SDK plays the given file or reports
        /// microphone volume through the handler.
        /// </summary>
        public int StartPlaybackDeviceTest(string testAudioFilePath)
        {
            return ErrNotSupported;
        }

        public int StopPlaybackDeviceTest()
        {
            return Ready();
        }

        public int StartRecordingDeviceTest(int indicationInterval)
        {
            return ErrNotSupported;
        }

        public int StopRecordingDeviceTest()
        {
            return Ready();
        }

        private int Ready()
        {
            return Context == null ? ErrNotInitialized : 0;
        }

        private void Post(Action<IRtcEngineEventHandler> call)
        {
            IRtcEngineEventHandler h = handler;
            if (h == null)
            {
                return;
            }
            RtcDispatch.Post(context, () => call(h));
        }
    }
}
