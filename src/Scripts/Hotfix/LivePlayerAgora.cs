/*
 * Wraps one RTC engine for the live-class player. Init creates and configures the engine,
 * SetVideoSurface binds two FairyGUI loaders to VideoSurface components, and the join calls bring
 * remote streams onto them. Inited is the shared gate: a call made before a successful Init, or
 * after UnInit, returns without touching the engine. Remote streams are not subscribed
 * automatically. UserEventHandler unmutes teacher uids as they join, and it rebuilds the main
 * surface when they go offline or the connection drops. Replay media players are created and
 * destroyed through the same engine.
 */
using System;
using System.Collections.Generic;
using Agora.Rtc;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Student-side player for a normal live class: the student sits in the main "rc" channel as
    /// an audience member, sees the teacher's camera (main) and screen (sub), and may join a
    /// single test channel as a broadcaster (device check). Every call forwards to the RTC engine;
    /// what a join yields (a connection or, with no service, a lost connection) is the engine's.
    /// </summary>
    public class LivePlayerAgora : ILivePlayer
    {
        /// <summary>
        /// Created in Init and disposed in UnInit. It is null outside that span, which is why each
        /// method checks Inited first.
        /// </summary>
        private IRtcEngineEx m_rtcEngine = null;
        private VideoSurface m_main_video = null;
        /// <summary>
        /// The loader behind the main surface. AddNewVideoSurface keeps it to rebuild the surface,
        /// and the size handler uses it to reload the texture.
        /// </summary>
        private GLoader m_main_loader = null;
        private VideoSurface m_sub_video = null;

        /// <summary>This client's uid in the main channel, set once the join succeeds.</summary>
        public uint SelfUid = 0;

        /// <summary>The secondary room the camera is published to, or null.</summary>
        public RtcConnection SubLiveRoomRc;

        public VideoSurface MainVideo
        {
            get { return m_main_video; }
        }

        public VideoSurface SubVideo
        {
            get { return m_sub_video; }
        }

        public bool Inited { get; set; }

        /// <summary>
        /// Runs only once. A second call while Inited is true does nothing. Any failure, whether a
        /// return code or an exception, leaves Inited false, so a later call goes through the whole
        /// setup again.
        /// </summary>
        public void Init()
        {
            if (Inited) return;
            try
            {
                m_rtcEngine = RtcEngine.CreateAgoraRtcEngineEx();
                // Live-broadcasting profile and global area. The app id comes from the AppProxy
                // looked up by name, so that proxy must be registered before Init.
                RtcEngineContext context = new RtcEngineContext(
                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetAgoraAppId(),
                    0,
                    CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING,
                    "",
                    AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT,
                    AREA_CODE.AREA_CODE_GLOB,
                    new LogConfig(),
                    new Optional<THREAD_PRIORITY_TYPE>(),
                    false,
                    false,
                    true);

                // A non-zero result is a failure. The event handler is then not attached and
                // Inited stays false.
                int ret = m_rtcEngine.Initialize(context);
                if (ret != 0)
                {
                    Debug.LogErrorFormat("LivePlayerAgora Init Error {0}", ret);
                    Inited = false;
                    return;
                }

                // The handler is attached only after Initialize succeeds, so UserEventHandler
                // receives callbacks only from an engine that is ready to use.
                m_rtcEngine.InitEventHandler(new UserEventHandler(this));
                // These two engine parameters are set only on iOS players, right after
                // initialisation and before any channel is joined.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                    m_rtcEngine.SetParameters("{\"che.audio.auto_restore_category\":true}");
                }
                // Local microphone capture starts off; EnableLocalAudio(true) turns it on later.
                m_rtcEngine.EnableLocalAudio(false);
                Inited = true;
                Debug.Log("LivePlayerAgora Init Success");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgora Init Error {0}", e.ToString());
                Inited = false;
            }
        }

        public void UnInit()
        {
            // Inited is cleared last because LeaveLiveRoomSub and ExitLiveRoom both return at once
            // when it is false. The secondary room is left before the main one, while the engine
            // still exists.
            if (!Inited) return;
            if (SubLiveRoomRc != null)
                LeaveLiveRoomSub(SubLiveRoomRc);
            ExitLiveRoom();
            m_rtcEngine.Dispose(false);
            m_rtcEngine = null;
            Inited = false;
        }

        /// <summary>Passes each JSON value to SetParameters with its own type; others are skipped.</summary>
        public void SetUserConfig(LiveRoomUserConfig _config)
        {
            // The loop sits inside the try, so an exception on one entry skips all the entries
            // after it.
            if (!Inited || _config == null) return;
            try
            {
                // Types are tested in the order bool, int, long, string, double, so a small JSON
                // integer goes to the int overload. Arrays and objects match none of them and are
                // skipped.
                foreach (var config in _config.UserConfig)
                {
                    JsonData data = config.Value;
                    if (data.IsBoolean)
                        m_rtcEngine.SetParameters(config.Key, (bool)data);
                    else if (data.IsInt)
                        m_rtcEngine.SetParameters(config.Key, (int)data);
                    else if (data.IsLong)
                        m_rtcEngine.SetParameters(config.Key, (long)data);
                    else if (data.IsString)
                        m_rtcEngine.SetParameters(config.Key, (string)data);
                    else if (data.IsDouble)
                        m_rtcEngine.SetParameters(config.Key, (double)data);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgora LiveRoomUserConfig Error {0}", e.ToString());
            }
        }

        public void SetVideoSurface(GLoader _main, GLoader _sub)
        {
            if (!Inited) return;
            // Both loaders must be non-null. An existing VideoSurface on a loader's object is
            // reused. The size handler is attached only when the component is newly added, so
            // repeated calls don't stack subscriptions.
            m_main_video = _main.displayObject.gameObject.GetComponent<VideoSurface>();
            if (m_main_video == null)
            {
                m_main_video = _main.displayObject.gameObject.AddComponent<VideoSurface>();
                m_main_video.OnTextureSizeModify += _onMainVideoSizeChange;
            }
            m_main_video.SetFGUILoader(_main);
            m_main_loader = _main;

            m_sub_video = _sub.displayObject.gameObject.GetComponent<VideoSurface>();
            // The sub surface gets no size handler; only the main loader is reloaded when its
            // video size changes.
            if (m_sub_video == null)
                m_sub_video = _sub.displayObject.gameObject.AddComponent<VideoSurface>();
            m_sub_video.SetFGUILoader(_sub);
        }

        /// <summary>Reloads the loader's texture so that it takes the incoming video's new size.</summary>
        private void _onMainVideoSizeChange(int _width, int _height)
        {
            if (m_main_loader != null && m_main_loader.texture != null)
            {
                // The self-assignment on the next line runs the loader's texture setter again
                // after the reload.
                m_main_loader.texture.Reload(m_main_loader.texture.nativeTexture, null);
                m_main_loader.texture = m_main_loader.texture;
            }
        }

        /// <summary>A normal class shows no student videos.</summary>
        public void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
        }

        public void SetStudentForUser(int _index, uint _uid, string _channel)
        {
        }

        public void AddNewStudentVideoSurface(int _index)
        {
        }

        /// <summary>Replaces the main surface with a fresh one (after the teacher has left).</summary>
        public void AddNewVideoSurface()
        {
            // Without a prior SetVideoSurface there is no loader, so nothing is rebuilt.
            if (m_main_loader == null) return;
            UnityEngine.Object.Destroy(m_main_video);
            // The url is cleared before the new surface is bound. The new component gets the size
            // handler, as in SetVideoSurface.
            m_main_loader.url = string.Empty;
            m_main_video = m_main_loader.displayObject.gameObject.AddComponent<VideoSurface>();
            m_main_video.OnTextureSizeModify += _onMainVideoSizeChange;
            m_main_video.SetFGUILoader(m_main_loader);
        }

        public void JoinLiveRoom(string _channelId, uint _id)
        {
            if (!Inited) return;
            // The local encoder is set to 320x180 before video is enabled and the channel is
            // joined.
            VideoEncoderConfiguration ac = new VideoEncoderConfiguration();
            ac.dimensions = new VideoDimensions(320, 180);
            m_rtcEngine.SetVideoEncoderConfiguration(ac);
            m_rtcEngine.EnableVideo();
            // 800 is the report interval in milliseconds. JoinSingleLiveRoom uses the same
            // settings.
            m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);

            ChannelMediaOptions mediaOptions = new ChannelMediaOptions();
            // With auto-subscribe off, nothing from remote users arrives until a uid is unmuted.
            // UserEventHandler.OnUserJoined does that for teacher uids in channels whose id starts
            // with "rc".
            mediaOptions.autoSubscribeAudio.SetValue(false);
            mediaOptions.autoSubscribeVideo.SetValue(false);
            // Joins as a low-latency audience member, so nothing local is published in this
            // channel.
            mediaOptions.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
            mediaOptions.audienceLatencyLevel.SetValue(AUDIENCE_LATENCY_LEVEL_TYPE.AUDIENCE_LATENCY_LEVEL_LOW_LATENCY);
            Debug.LogFormat("JoinLiveRoom {0} {1}", _channelId, _id);
            // Joins on the engine's default connection. Success arrives in
            // UserEventHandler.OnJoinChannelSuccess, which records SelfUid only for "rc" channels.
            m_rtcEngine.JoinChannel("", _channelId, _id, mediaOptions);
        }

        public void ExitLiveRoom()
        {
            if (!Inited) return;
            m_rtcEngine.LeaveChannel();
            m_rtcEngine.DisableVideo();
            // The size handler is removed before the surfaces are destroyed. m_main_loader is
            // kept, so AddNewVideoSurface can still build a surface after an exit.
            if (m_main_video != null)
                m_main_video.OnTextureSizeModify -= _onMainVideoSizeChange;
            m_main_video?.SetEnable(false);
            m_sub_video?.SetEnable(false);
            UnityEngine.Object.Destroy(m_main_video);
            UnityEngine.Object.Destroy(m_sub_video);
        }

        /// <summary>
        /// Like every forwarder below it, this returns without effect (or with an empty array)
        /// while Inited is false.
        /// </summary>
        public void AdjustVolume(int _volume)
        {
            if (!Inited) return;
            m_rtcEngine.AdjustPlaybackSignalVolume(_volume);
        }

        public void AdjustRecordingVolume(int _volume)
        {
            if (!Inited) return;
            m_rtcEngine.AdjustRecordingSignalVolume(_volume);
        }

        public void MuteLocalVideoStream(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteLocalVideoStream(_mute);
        }

        public void MuteLocalAudioStream(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteLocalAudioStream(_mute);
        }

        public void MuteRemoteVideoStream(uint _uid, bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteRemoteVideoStream(_uid, _mute);
        }

        public void MuteRemoteAudioStream(uint _uid, bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteRemoteAudioStream(_uid, _mute);
        }

        /// <summary>True turns local capture on, whatever the parameter's name says.</summary>
        public void EnableLocalAudio(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.EnableLocalAudio(_mute);
        }

        public void EnableLocalVideo(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.EnableLocalVideo(_mute);
        }

        public DeviceInfo[] GetSoundDevice()
        {
            // An empty array rather than null, so callers can iterate without a check.
            if (!Inited) return new DeviceInfo[0];
            return m_rtcEngine.GetAudioDeviceManager().EnumeratePlaybackDevices();
        }

        /// <summary>
        /// Before Init, the ref arguments come back unchanged.
        /// </summary>
        public void GetSoundDefaultDevice(ref string _id, ref string _name)
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().GetPlaybackDefaultDevice(ref _id, ref _name);
        }

        public void SetSoundDevice(string _id)
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().SetPlaybackDevice(_id);
        }

        public DeviceInfo[] GetVideoDevice()
        {
            if (!Inited) return new DeviceInfo[0];
            return m_rtcEngine.GetVideoDeviceManager().EnumerateVideoDevices();
        }

        public void SetVideoDevice(string _id)
        {
            if (!Inited) return;
            int ret = m_rtcEngine.GetVideoDeviceManager().SetDevice(_id);
            Debug.LogFormat("SetVideoDevice {0} {1}", _id, ret);
        }

        public DeviceInfo[] GetMicDevice()
        {
            if (!Inited) return new DeviceInfo[0];
            return m_rtcEngine.GetAudioDeviceManager().EnumerateRecordingDevices();
        }

        public void GetDefaultMicDevice(ref string _id, ref string _name)
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().GetRecordingDefaultDevice(ref _id, ref _name);
        }

        public void SetMicDevice(string _id)
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().SetRecordingDevice(_id);
        }

        public void EnableVideo()
        {
            if (!Inited) return;
            m_rtcEngine.EnableVideo();
        }

        public void EnableAudio()
        {
            if (!Inited) return;
            m_rtcEngine.EnableAudio();
        }

        public void DisableAudio()
        {
            if (!Inited) return;
            m_rtcEngine.DisableAudio();
        }

        public void StartPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StartPreview();
        }

        public void StopPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StopPreview();
        }

        public void StartRecordingDeviceTest()
        {
            if (!Inited) return;
            // 800 is the interval, in milliseconds, between volume reports during the test.
            m_rtcEngine.GetAudioDeviceManager().StartRecordingDeviceTest(800);
        }

        public void StopRecordingDeviceTest()
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().StopRecordingDeviceTest();
        }

        public void StartPlaybackDeviceTest(string _path)
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().StartPlaybackDeviceTest(_path);
        }

        public void StopPlaybackDeviceTest()
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().StopPlaybackDeviceTest();
        }

        public void EnableInEarMonitoring(bool _enabled, EAR_MONITORING_FILTER_TYPE _type)
        {
            if (!Inited) return;
            int ret = m_rtcEngine.EnableInEarMonitoring(_enabled, (int)_type);
            Debug.LogFormat("EnableInEarMonitoring {0}", ret);
        }

        public void SetClientRole(CLIENT_ROLE_TYPE _role)
        {
            if (!Inited) return;
            m_rtcEngine.SetClientRole(_role);
        }

        /// <summary>Joins a channel of its own as a broadcaster (the device check's test room).</summary>
        public void JoinSingleLiveRoom(string _channelId, uint _id)
        {
            // Unlike JoinLiveRoom, this sets no encoder size and no auto-subscribe options, and
            // the broadcaster role publishes local tracks. A channel id that doesn't start with
            // "rc" leaves SelfUid alone on success.
            if (!Inited) return;
            Debug.LogFormat("JoinSingleLiveRoom {0} {1}", _channelId, _id);
            m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);
            ChannelMediaOptions options = new ChannelMediaOptions();
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            m_rtcEngine.JoinChannel("", _channelId, _id, options);
        }

        public void ExitSingleLiveRoom()
        {
            if (!Inited) return;
            // Only leaves the channel. Unlike ExitLiveRoom, it keeps video enabled and the
            // surfaces alive.
            m_rtcEngine.LeaveChannel();
        }

        /// <summary>Publishes the camera (not the mic) in a secondary room; the same room twice is ignored.</summary>
        public void JoinLiveRoomSub(RtcConnection _rc)
        {
            if (!Inited || _rc == null) return;
            // Compared by reference: a different RtcConnection object that names the same channel
            // counts as a new room.
            if (SubLiveRoomRc == _rc) return;
            SubLiveRoomRc = _rc;
            ChannelMediaOptions options = new ChannelMediaOptions();
            options.autoSubscribeAudio.SetValue(false);
            options.autoSubscribeVideo.SetValue(false);
            // The camera is published and the microphone is not. Nothing remote is subscribed.
            options.publishCameraTrack.SetValue(true);
            options.publishMicrophoneTrack.SetValue(false);
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoomSub {0} {1}", _rc.channelId, _rc.localUid);
            // The Ex call runs this room on its own connection, beside the main channel on the
            // default one.
            m_rtcEngine.JoinChannelEx("", _rc, options);
        }

        public void LeaveLiveRoomSub(RtcConnection _rc)
        {
            if (!Inited) return;
            // Only the exact connection object stored by JoinLiveRoomSub is left; any other
            // object, or null, returns without effect.
            if (SubLiveRoomRc != _rc || _rc == null) return;
            ChannelMediaOptions options = new ChannelMediaOptions();
            // Camera publishing is stopped on the stored connection first, while SubLiveRoomRc is
            // still set. Only then is the field cleared and the room left.
            options.publishCameraTrack.SetValue(false);
            m_rtcEngine.UpdateChannelMediaOptionsEx(options, SubLiveRoomRc);
            SubLiveRoomRc = null;
            Debug.LogFormat("LeaveLiveRoomSub {0} {1}", _rc.channelId, _rc.localUid);
            m_rtcEngine.LeaveChannelEx(_rc);
        }

        public void MuteLocalVideoStreamSub(bool _mute)
        {
            // Does nothing unless a secondary room is currently joined.
            if (!Inited || SubLiveRoomRc == null) return;
            int ret = m_rtcEngine.MuteLocalVideoStreamEx(_mute, SubLiveRoomRc);
            Debug.LogFormat("MuteLocalVideoStreamSub {0} {1} {2} {3}", _mute, SubLiveRoomRc.channelId, SubLiveRoomRc.localUid, ret);
        }

        /// <summary>Hands a new media player to _player and connects its events; null if none was made.</summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            // _player must be non-null. It receives the engine's player before the event handler,
            // tagged with _name, is attached.
            if (!Inited) return null;
            var mediaPlayer = m_rtcEngine.CreateMediaPlayer();
            if (mediaPlayer == null)
            {
                Debug.LogErrorFormat("CreateAgoraMediaPlayer failed!");
                return null;
            }
            _player.Player = mediaPlayer;
            mediaPlayer.InitEventHandler(new LivePlayerAgoraReplay.MpkEventHandler(_player, _name));
            return mediaPlayer;
        }

        public void DestroyAgoraMediaPlayer(IMediaPlayer _player)
        {
            // Dispose runs even after UnInit; the engine-side destroy runs only while the engine
            // exists.
            if (_player == null) return;
            if (Inited)
                m_rtcEngine.DestroyMediaPlayer(_player);
            _player.Dispose();
        }

        /// <summary>
        /// The engine's events for the main channel. A uid's first digit tells who it is: digits
        /// whose value &amp; 100 is 0 are the teacher (1 camera, 2 screen), 4 is a media source.
        /// </summary>
        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgora player;

            internal UserEventHandler(LivePlayerAgora _player)
            {
                player = _player;
            }

            private static int _firstDigit(uint _id)
            {
                // Takes the leading decimal digit: uid 2051 gives "2" and so 2, while uid 0 gives
                // 0 and falls in the teacher group.
                return int.Parse(_id.ToString().Substring(0, 1));
            }

            public override void OnError(int err, string msg)
            {
                Debug.LogErrorFormat("LivePlayerAgora OnError {0} {1}", err, msg);
                base.OnError(err, msg);
            }

            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat("OnJoinChannelSuccess {0} {1}", connection.localUid, connection.channelId);
                // Only a channel id starting with "rc" is the main room. Joins to the test room or
                // a secondary room leave SelfUid unchanged.
                if (connection.channelId.StartsWith("rc"))
                {
                    player.SelfUid = connection.localUid;
                    LivePlayerManager.Instance.OnJoinChannelSuccess();
                }
            }

            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                if (!connection.channelId.StartsWith("rc")) return;
                int digit = _firstDigit(uid);
                // Worked cases: digits 4 to 7 contain the 4 bit, which 100 also has, so they stop
                // here. Digits 0 to 3, 8 and 9 pass.
                if ((digit & 100) != 0) return;
                // State 0 is sent and the uid is unmuted for every digit that passes, before its
                // kind is checked.
                VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 0);
                player.MuteRemoteVideoStream(uid, false);
                player.MuteRemoteAudioStream(uid, false);
                // Masking with 0b1011 keeps 1 and 2 unchanged, while 0, 3, 8 and 9 stay 0, 3, 8
                // and 9. Those uids are received but not reported to LivePlayerManager.
                int kind = digit & 0b1011;
                if (kind == 1)
                    LivePlayerManager.Instance.OnTeacherJoined(connection.channelId, uid);
                else if (kind == 2)
                    LivePlayerManager.Instance.OnTeacherScreenCaptureJoined(uid);
            }

            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                if (!connection.channelId.StartsWith("rc")) return;
                // Only a user who dropped or quit is handled; any other offline reason is ignored.
                if (reason != USER_OFFLINE_REASON_TYPE.USER_OFFLINE_DROPPED &&
                    reason != USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT)
                    return;
                // Digit 4 takes the media-source branch below. Digits 5 to 7 match neither branch
                // and are ignored.
                int digit = _firstDigit(uid);
                // For the teacher group, the main surface is replaced with a fresh one, the sub
                // surface is disabled, and state 1 is sent, the counterpart of the 0 sent on join.
                if ((digit & 100) == 0)
                {
                    player.MainVideo?.SetEnable(false);
                    player.AddNewVideoSurface();
                    VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MAIN_SCREEN, false);
                    player.SubVideo?.SetEnable(false);
                    VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 1);
                }
                else if (digit == 4)
                {
                    (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).OnMp4Offline(uid);
                    VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MP4_OFFLINE, uid);
                }
            }

            public override void OnConnectionLost(RtcConnection connection)
            {
                Debug.LogFormat("OnConnectionLost {0}", connection);
                // Checks for a null connection or channel id before the prefix test. The reset
                // matches the teacher-offline path but sends no teacher state.
                if (connection != null && connection.channelId != null && connection.channelId.StartsWith("rc"))
                {
                    player.MainVideo?.SetEnable(false);
                    player.AddNewVideoSurface();
                    VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MAIN_SCREEN, false);
                    player.SubVideo?.SetEnable(false);
                }
                base.OnConnectionLost(connection);
            }
        }
    }
}
