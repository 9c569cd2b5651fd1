/*
 * Wraps one Agora RTC engine for a live classroom. Init creates and initializes the engine with
 * the app id from AppProxy and installs UserEventHandler. The media and device methods then
 * forward to that engine. The main room is joined as an audience member with auto-subscribe off. A
 * group room can be joined alongside it as a broadcaster through a separate RtcConnection kept in
 * GroupLiveRoomRc. Engine callbacks go to the nested handler, which tells main-room ('rc' prefix)
 * from group-room ('gc' prefix) events and classifies remote uids by their first decimal digit.
 * From that it binds teacher streams to the main or sub VideoSurface, updates the shared
 * LivePlayerManager student data and report, and sends VeryFacade notifications.
 */
using System;
using System.Collections.Generic;
using Agora.Rtc;
using FairyGUI;
using LitJson;
using Newtonsoft.Json;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    /// <summary>
    /// Implements ILivePlayer around a single engine instance created in Init and released in
    /// UnInit. Init must precede any call that uses m_rtcEngine, including the device, group-mute
    /// and media-player methods that have no Inited guard.
    /// </summary>
    public class LivePlayerAgoraBigClass : ILivePlayer
    {
        /// <summary>
        /// Null until Init runs and again after UnInit; several public methods dereference it
        /// without checking.
        /// </summary>
        private IRtcEngineEx m_rtcEngine = null;
        /// <summary>
        /// VideoSurface component on the main loader's game object. AddNewVideoSurface replaces it,
        /// and ExitLiveRoom destroys it without assigning null.
        /// </summary>
        private VideoSurface m_main_video = null;
        /// <summary>
        /// Kept so AddNewVideoSurface and the size-change handler can reach the main loader after
        /// SetVideoSurface.
        /// </summary>
        private GLoader m_main_loader = null;
        private VideoSurface m_sub_video = null;
        
        /// <summary>
        /// Local uid in the main room, written by the event handler when a channel whose id starts
        /// with 'rc' is joined; stays 0 until then.
        /// </summary>
        public uint SelfUid = 0;
        /// <summary>
        /// Connection of the group room currently joined, or null. JoinLiveRoomGroup sets it,
        /// LeaveLiveRoomGroup clears it, and the group mute methods use it to target that channel.
        /// </summary>
        public RtcConnection GroupLiveRoomRc;
        /// <summary>
        /// Read by UserEventHandler to bind or disable the teacher's main stream. It returns the
        /// field as is, so it is null before SetVideoSurface, and the handler uses it without a
        /// null check.
        /// </summary>
        public VideoSurface MainVideo
        {
            get { return m_main_video; }
        }

        public GLoader MainLoader
        {
            get { return m_main_loader; }
        }

        /// <summary>
        /// Shows the teacher's camera stream (first digit 1 in the main room). It is disabled
        /// together with MainVideo whenever a teacher-class uid goes offline or the connection is
        /// lost.
        /// </summary>
        public VideoSurface SubVideo
        {
            get { return m_sub_video; }
        }
        /// <summary>
        /// True only between a successful Init and UnInit; the guarded methods return immediately
        /// while it is false.
        /// </summary>
        public bool Inited { get; set; }

        /// <summary>
        /// Does nothing when already initialized. On a non-zero Initialize result or any exception,
        /// Inited stays false, so Init can be called again and will create a new engine object.
        /// </summary>
        public void Init()
        {
            if (Inited) return;
            try
            {
                m_rtcEngine = RtcEngine.CreateAgoraRtcEngineEx();

                // The app id is fetched from AppProxy on each Init. Live broadcasting is the
                // profile in which the audience and broadcaster roles set by JoinLiveRoom and
                // JoinLiveRoomGroup apply.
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

                int ret = m_rtcEngine.Initialize(context);
                
                // A non-zero result means Initialize failed; the event handler is not installed in
                // that case.
                if (ret != 0)
                {
                    Debug.LogErrorFormat("LivePlayerBigClass Init Error {0}", ret);
                    Inited = false;
                    return;
                }

                // The handler keeps this instance so its callbacks can reach MainVideo, SubVideo,
                // SelfUid and the engine itself.
                UserEventHandler userEventHandler = new UserEventHandler(this);
                m_rtcEngine.InitEventHandler(userEventHandler);
                
                // These two audio-session parameters are applied only when running as an iPhone
                // player.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                    m_rtcEngine.SetParameters("{\"che.audio.auto_restore_category\":true}");
                }
                
                // Local audio capture starts off; EnableLocalAudio(true) turns it on later.
                m_rtcEngine.EnableLocalAudio(false);
                Inited = true;
                Debug.Log("LivePlayerAgoraBigClass Init Success");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgoraBigClass Init Error {0}", e.ToString());
                Inited = false;
            }
        }

        /// <summary>
        /// Order matters here. The group connection is left and the main channel exited while the
        /// engine still exists and Inited is still true, because both paths return early or use
        /// m_rtcEngine. Only then is the engine disposed and the field cleared.
        /// </summary>
        public void UnInit()
        {
            if (!Inited) return;
            if(GroupLiveRoomRc != null)
                LeaveLiveRoomGroup(GroupLiveRoomRc);
            
            ExitLiveRoom();
            m_rtcEngine.Dispose(false);
            m_rtcEngine = null;
            Inited = false;
        }

        /// <summary>
        /// Each entry goes to the engine through the SetParameters overload that matches the JSON
        /// value's kind, tested in the order bool, int, long, string, double. Objects, arrays and
        /// nulls match none and are skipped. The try wraps the whole loop, so the first failing
        /// entry stops the remaining ones from being applied. Example: {"k":1} goes through the int
        /// overload and {"k":1.5} through the double one.
        /// </summary>
        public void SetUserConfig(LiveRoomUserConfig _config)
        {
            if (!Inited) return;
            try
            {
                foreach (var config in _config.UserConfig)
                {
                    JsonData data = config.Value;
                    if(data.IsBoolean)
                    {
                        m_rtcEngine.SetParameters(config.Key, (bool)data);
                    }
                    else if(data.IsInt)
                    {
                        m_rtcEngine.SetParameters(config.Key, (int)data);
                    }
                    else if(data.IsLong)
                    {
                        m_rtcEngine.SetParameters(config.Key, (long)data);
                    }
                    else if(data.IsString)
                    {
                        m_rtcEngine.SetParameters(config.Key, (string)data);
                    }
                    else if(data.IsDouble)
                    {
                        m_rtcEngine.SetParameters(config.Key, (double)(double)data);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgoraBigClass LiveRoomUserConfig Error {0}", e.ToString());
            }
        }

        /// <summary>
        /// Reuses a VideoSurface already on each loader's game object, or adds one. The size-change
        /// handler is attached only when the main component is newly added, so repeated calls with
        /// the same loader do not subscribe it twice. The sub surface gets no size handler.
        /// </summary>
        public void SetVideoSurface(GLoader _main, GLoader _sub)
        {
            if (!Inited) return;
            m_main_video = _main.displayObject.gameObject.GetComponent<VideoSurface>();
            if (m_main_video == null)
            {
                m_main_video = _main.displayObject.gameObject.AddComponent<VideoSurface>();
                m_main_video.OnTextureSizeModify += _onMainVideoSizeChange;
            }
            // Links the component to the loader on every call, even when the component was reused.
            m_main_video.SetFGUILoader(_main);
            m_main_loader = _main;
            
            m_sub_video = _sub.displayObject.gameObject.GetComponent<VideoSurface>();
            if (m_sub_video == null)
                m_sub_video = _sub.displayObject.gameObject.AddComponent<VideoSurface>();
            m_sub_video.SetFGUILoader(_sub);
        }

        /// <summary>
        /// Reloads the loader's texture from its own native texture and assigns it back. This makes
        /// the loader run its texture setter again for the resized video. Nothing happens while the
        /// loader or its texture is null.
        /// </summary>
        private void _onMainVideoSizeChange(int _width, int _height)
        {
            if (m_main_loader != null)
            {
                if (m_main_loader.texture != null)
                {
                    m_main_loader.texture.Reload(m_main_loader.texture.nativeTexture, null);
                    m_main_loader.texture = m_main_loader.texture;
                }
            }
        }

        public void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
        }

        public void SetStudentForUser(int _index, uint _uid, string _channel)
        {
        }

        /// <summary>
        /// Swaps the main VideoSurface for a new component on the same loader, clearing the
        /// loader's url first, and re-attaches the size handler to the new one. The handler calls
        /// this when the teacher's main stream stops, a teacher-class uid leaves or the connection
        /// is lost, so a later stream binds to a fresh surface. Requires m_main_loader from
        /// SetVideoSurface.
        /// </summary>
        public void AddNewVideoSurface()
        {
            UnityEngine.Object.Destroy(m_main_video);
            m_main_loader.url = string.Empty;
            m_main_video = m_main_loader.displayObject.gameObject.AddComponent<VideoSurface>();
            m_main_video.OnTextureSizeModify += _onMainVideoSizeChange;
            m_main_video.SetFGUILoader(m_main_loader);
        }

        public void AddNewStudentVideoSurface(int _index)
        {
        }

        /// <summary>
        /// Joins the main room as a low-latency audience member with an empty token. Automatic
        /// subscription is off for both audio and video, so remote streams are received only for
        /// uids unmuted explicitly. OnUserJoined does that for teacher-class uids.
        /// </summary>
        public void JoinLiveRoom(string _channelId, uint _id)
        {
            if (!Inited) return;
            
            VideoEncoderConfiguration ac = new VideoEncoderConfiguration();
            // Outgoing video is encoded at 320x180.
            ac.dimensions = new VideoDimensions(320, 180);
            m_rtcEngine.SetVideoEncoderConfiguration(ac);

            m_rtcEngine.EnableVideo();
            
            // Volume reports every 800 ms with smoothing factor 3 and no voice-activity detection.
            // OnAudioVolumeIndication counts speaking time in 0.8 s steps that match this
            // interval.
            m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);

            ChannelMediaOptions mediaOptions = new ChannelMediaOptions();
            mediaOptions.autoSubscribeAudio.SetValue(false);
            mediaOptions.autoSubscribeVideo.SetValue(false);
            // As an audience member the client only receives in the main room; camera and
            // microphone are published only in the group room.
            mediaOptions.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE);
            mediaOptions.audienceLatencyLevel.SetValue(AUDIENCE_LATENCY_LEVEL_TYPE.AUDIENCE_LATENCY_LEVEL_LOW_LATENCY);
            
            Debug.LogFormat("JoinLiveRoom {0} {1}", _channelId, _id);
            // The uid is passed as given; the uid the engine actually uses comes back in
            // OnJoinChannelSuccess, where SelfUid is set.
            m_rtcEngine.JoinChannel("", _channelId, (uint) _id, mediaOptions);
        }

        /// <summary>
        /// Leaves the main channel, turns video off, detaches the size handler, disables both
        /// surfaces and destroys their components. The fields keep referring to the destroyed
        /// components until SetVideoSurface or AddNewVideoSurface assigns new ones.
        /// </summary>
        public void ExitLiveRoom()
        {
            if (!Inited) return;
            m_rtcEngine.LeaveChannel();
            m_rtcEngine.DisableVideo();
            
            // Detached before destruction so the destroyed component no longer calls back into
            // this instance.
            if(m_main_video != null)
                m_main_video.OnTextureSizeModify -= _onMainVideoSizeChange;
            
            m_main_video?.SetEnable(false);
            m_sub_video?.SetEnable(false);
            
            UnityEngine.Object.Destroy(m_main_video);
            UnityEngine.Object.Destroy(m_sub_video);
        }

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

        /// <summary>
        /// The value goes straight to the engine as its enable flag: true turns local audio capture
        /// on and false turns it off.
        /// </summary>
        public void EnableLocalAudio(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.EnableLocalAudio(_mute);
        }
        
        /// <summary>
        /// As with EnableLocalAudio, true turns local video capture on and false turns it off.
        /// </summary>
        public void EnableLocalVideo(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.EnableLocalVideo(_mute);
        }

        /// <summary>
        /// The device methods from here to SetMicDevice have no Inited guard and call m_rtcEngine
        /// directly, so they need a successful Init first.
        /// </summary>
        public DeviceInfo[] GetSoundDevice()
        {
            return m_rtcEngine.GetAudioDeviceManager().EnumeratePlaybackDevices();
        }

        public void GetSoundDefaultDevice(ref string _id, ref string _name)
        {
            m_rtcEngine.GetAudioDeviceManager().GetPlaybackDefaultDevice(ref _id, ref _name);
        }

        public void SetSoundDevice(string _id)
        {
            m_rtcEngine.GetAudioDeviceManager().SetPlaybackDevice(_id);
        }

        public DeviceInfo[] GetVideoDevice()
        {
            return m_rtcEngine.GetVideoDeviceManager().EnumerateVideoDevices();
        }

        /// <summary>
        /// The engine's return code is only logged; the caller gets nothing back.
        /// </summary>
        public void SetVideoDevice(string _id)
        {
            int ret = m_rtcEngine.GetVideoDeviceManager().SetDevice(_id);
            Debug.LogFormat("SetVideoDevice {0} {1}", _id, ret);
        }

        public DeviceInfo[] GetMicDevice()
        {
            return m_rtcEngine.GetAudioDeviceManager().EnumerateRecordingDevices();
        }

        public void GetDefaultMicDevice(ref string _id, ref string _name)
        {
            m_rtcEngine.GetAudioDeviceManager().GetRecordingDefaultDevice(ref _id, ref _name);
        }

        public void SetMicDevice(string _id)
        {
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

        /// <summary>
        /// Starts the microphone test with an 800 ms reporting interval, the same period used for
        /// in-room volume reports.
        /// </summary>
        public void StartRecordingDeviceTest()
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().StartRecordingDeviceTest(800);
        }

        public void StopRecordingDeviceTest()
        {
            if (!Inited) return;
            m_rtcEngine.GetAudioDeviceManager().StopRecordingDeviceTest();
        }

        public void SetClientRole(CLIENT_ROLE_TYPE _role)
        {
            if (!Inited) return;
            m_rtcEngine.SetClientRole(_role);
        }

        /// <summary>
        /// Joins a second channel through JoinChannelEx as a broadcaster that publishes camera and
        /// microphone and auto-subscribes to everything, alongside the main room. A channel id of
        /// exactly 'gc' is rejected with an error log. A connection equal by == to the stored one
        /// returns without rejoining. The earlier channel is not left here when another connection
        /// replaces GroupLiveRoomRc.
        /// </summary>
        public void JoinLiveRoomGroup(RtcConnection _rc)
        {
            if (!Inited) return;
            if (_rc.channelId == "gc")
            {
                Debug.LogError("JoinLiveRoomGroup error Group = null");
                return;
            }
            if (GroupLiveRoomRc == _rc) return;
            // Stored before the join call, so the group mute methods target this connection from
            // this point on.
            GroupLiveRoomRc = _rc;
            
            ChannelMediaOptions mediaOptions = new ChannelMediaOptions();
            mediaOptions.autoSubscribeAudio.SetValue(true);
            mediaOptions.autoSubscribeVideo.SetValue(true);
            
            // Camera and microphone are published in this channel, unlike the main room where the
            // client is an audience member.
            mediaOptions.publishCameraTrack.SetValue(true);
            mediaOptions.publishMicrophoneTrack.SetValue(true);
            
            mediaOptions.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            
            Debug.LogFormat("JoinLiveRoomGroup {0} {1}", _rc.channelId, _rc.localUid);
            m_rtcEngine.JoinChannelEx("", _rc, mediaOptions);
        }

        /// <summary>
        /// Acts only for the connection currently stored. Publishing of camera and microphone is
        /// switched off on that connection first, then the field is cleared and the channel left.
        /// After this the group mute methods return early.
        /// </summary>
        public void LeaveLiveRoomGroup(RtcConnection _rc)
        {
            if (!Inited) return;
            if (GroupLiveRoomRc != _rc) return;
            
            ChannelMediaOptions mediaOptions = new ChannelMediaOptions();
            // Publishing is turned off before leaving, while GroupLiveRoomRc still holds the
            // connection.
            mediaOptions.publishCameraTrack.SetValue(false);
            mediaOptions.publishMicrophoneTrack.SetValue(false);
            m_rtcEngine.UpdateChannelMediaOptionsEx(mediaOptions, GroupLiveRoomRc);

            GroupLiveRoomRc = null;
            
            Debug.LogFormat("LeaveLiveRoomGroup {0} {1}", _rc.channelId, _rc.localUid);
            m_rtcEngine.LeaveChannelEx(_rc);
        }

        /// <summary>
        /// Has no Inited guard and returns early when no group is joined. The engine's result is
        /// only logged, together with the channel and local uid.
        /// </summary>
        public void MuteLocalVideoStreamGroup(bool _mute)
        {
            if (GroupLiveRoomRc == null) return;
            int ret = m_rtcEngine.MuteLocalVideoStreamEx(_mute, GroupLiveRoomRc);
            Debug.LogFormat("MuteLocalVideoStreamGroup {0} {1} {2} {3}", _mute, GroupLiveRoomRc.channelId, GroupLiveRoomRc.localUid, ret);
        }

        public void MuteLocalAudioStreamGroup(bool _mute)
        {
            if (GroupLiveRoomRc == null) return;
            int ret = m_rtcEngine.MuteLocalAudioStreamEx(_mute, GroupLiveRoomRc);
            Debug.LogFormat("MuteLocalAudioStreamGroup {0} {1} {2} {3}", _mute, GroupLiveRoomRc.channelId, GroupLiveRoomRc.localUid, ret);
        }

        /// <summary>
        /// Creates a media player from the engine, stores it on _player and installs an
        /// MpkEventHandler built from _player and _name as its event handler. When the engine
        /// returns null it logs and returns null without touching _player.
        /// </summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            var mediaPlayer = m_rtcEngine.CreateMediaPlayer();
            if (mediaPlayer == null)
            {
                Debug.LogErrorFormat("CreateAgoraMediaPlayer failed!");
                return null;
            }

            Debug.LogFormat("LivePlayerAgoraBigClass CreateAgoraMediaPlayer {0} {1} succeeded!", _player, _name);
            _player.Player = mediaPlayer;
            
            LivePlayerAgoraReplay.MpkEventHandler mediaPlayerSourceObserver = new LivePlayerAgoraReplay.MpkEventHandler(_player, _name);
            mediaPlayer.InitEventHandler(mediaPlayerSourceObserver);
            return mediaPlayer;
        }

        /// <summary>
        /// The engine releases the player first; only then is the player object disposed.
        /// </summary>
        public void DestroyAgoraMediaPlayer(IMediaPlayer _player)
        {
            m_rtcEngine.DestroyMediaPlayer(_player);
            _player.Dispose();
            Debug.LogFormat("LivePlayerAgoraBigClass DestroyAgoraMediaPlayer succeeded!");
        }

        /// <summary>
        /// Receives callbacks for both the main and the group connection. Handlers that get an
        /// RtcConnection check its channel prefix first: 'rc' for the main room and 'gc' for the
        /// group room. Remote uids are classified by their first decimal digit using the three
        /// parse helpers below.
        /// </summary>
        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgoraBigClass player;

            internal UserEventHandler(LivePlayerAgoraBigClass _player)
            {
                this.player = _player;
            }
            
            /// <summary>
            /// Codes 1011 and 1012 clear AudioWork and code 1501 clears VideoWork in the shared
            /// student data. Each is followed by EVENT_LIVE_ROOM_UPDATE_DEVICE so listeners re-read
            /// device state. Any other code is only logged.
            /// </summary>
            public override void OnError(int err, string msg)
            {
                if (err == 1011 || err == 1012)
                { // 录音设备不可用
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} 录音设备不可用", err);
                    LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }else if (err == 1501)
                { // 摄像头设备不可用
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} 摄像头设备不可用", err);
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                else
                {
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} {1}", err, msg);   
                }
            }

            /// <summary>
            /// A camera denial clears VideoWork; a microphone denial clears both AudioWork and
            /// AudioPermission. OnAudioDeviceStateChanged sets AudioWork back to true only while
            /// AudioPermission is true, so plugging in a microphone does not undo the denial. Other
            /// permission types reach only the base call.
            /// </summary>
            public override void OnPermissionError(PERMISSION_TYPE permissionType)
            {
                if (permissionType == PERMISSION_TYPE.CAMERA)
                { // 摄像头权限不可用
                    Debug.LogError("LivePlayerAgora OnPermissionError 摄像头权限不可用");
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                else if (permissionType == PERMISSION_TYPE.RECORD_AUDIO)
                { // 麦克风权限不可用
                    Debug.LogError("LivePlayerAgora OnPermissionError 麦克风权限不可用");
                    LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                    LivePlayerManager.Instance.SelfStudentData.AudioPermission = false;
                
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                
                base.OnPermissionError(permissionType);
            }

            /// <summary>
            /// The 'rc' join stores the local uid in SelfUid and notifies LivePlayerManager. A 'gc'
            /// join reports the group channel id and local uid instead. Ids with neither prefix are
            /// only logged.
            /// </summary>
            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat("OnJoinChannelSuccess {0} {1}", connection.localUid, connection.channelId);
                // StartsWith is used, so any channel id beginning with 'rc' counts as the main
                // room.
                if (connection.channelId.StartsWith("rc"))
                {
                    player.SelfUid = connection.localUid;
                    LivePlayerManager.Instance.OnJoinChannelSuccess();
                }
                else if (connection.channelId.StartsWith("gc"))
                {// 小组直播间
                    LivePlayerManager.Instance.OnStudentJoinedGroup(connection.channelId, connection.localUid);
                }
            }

            /// <summary>
            /// Takes the uid's first decimal digit and masks it with 100 (binary 1100100). For
            /// digits 0 to 9 only the 4 bit can survive, so first digits 4, 5, 6 and 7 give 4, and
            /// every other digit, including the 0 of uid 0, gives 0. Example: 2xxxx gives 2 &amp;
            /// 100 = 0, which the handlers treat as teacher-class; 5xxxx gives 5 &amp; 100 = 4.
            /// </summary>
            private int _parseUidType(uint _id)
            {
                string str = _id.ToString();
                string strSub = str.Substring(0, 1);
                int id = int.Parse(strSub);
                id &= 100;
                return id;
            }
            
            /// <summary>
            /// Masks the first decimal digit with 0b1011 (11). Digits 1, 2, 3, 8 and 9 pass
            /// unchanged; 4 gives 0, 5 gives 1, 6 gives 2 and 7 gives 3. For uids that
            /// _parseUidType maps to 0, the result is therefore just the first digit, e.g. 3xxxx
            /// gives 3.
            /// </summary>
            private int _parseUid(uint _id)
            {
                string str = _id.ToString();
                string strSub = str.Substring(0, 1);
                int id = int.Parse(strSub);
                id &= 0b1011;
                return id;
            }

            /// <summary>
            /// Returns the first decimal digit unmasked. It tells apart uids whose first digit is 4
            /// to 7, e.g. 5xxxx gives 5.
            /// </summary>
            private int _parseStudentUid(uint _id)
            {
                string str = _id.ToString();
                string strSub = str.Substring(0, 1);
                int id = int.Parse(strSub);
                return id;
            }

            /// <summary>
            /// Group-room joins and uids with first digit 4 to 7 are ignored. For any other uid it
            /// reports the teacher present (state 0) and unmutes that uid's video and audio, which
            /// subscribes to them because JoinLiveRoom turned auto-subscribe off. First digit 1
            /// then goes to OnTeacherJoined and 2 to OnTeacherScreenCaptureJoined; 3, 8 and 9 get
            /// only the unmute.
            /// </summary>
            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                int type = _parseUidType(uid);
                if (type == 0)
                {
                    Debug.LogFormat("老师 Remote user joined {0} {1} {2}", connection, uid, _parseUid(uid));
                    int parseUidType = _parseUid(uid);
                    
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_STATE", 0);
                    
                    player.MuteRemoteVideoStream(uid, false);
                    player.MuteRemoteAudioStream(uid, false);
                    if( parseUidType== 1)
                    {
                        LivePlayerManager.Instance.OnTeacherJoined(connection.channelId, uid);
                    }
                    else if( parseUidType== 2)
                    {
                        LivePlayerManager.Instance.OnTeacherScreenCaptureJoined(uid);
                    }
                }
            }

            /// <summary>
            /// Only main-room departures count. Any teacher-class uid leaving, whatever its first
            /// digit, resets both surfaces, rebuilding the main one, and reports teacher state 1.
            /// Among the other uids, only first digit 4 is handled: it calls AppProxy.OnMp4Offline
            /// and sends EVENT_LIVE_ROOM_MP4_OFFLINE with the uid.
            /// </summary>
            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                // Other offline reasons, such as a change of role, are ignored.
                if (reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_DROPPED ||
                    reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT)
                {
                    int id = _parseUidType(uid);
                    if (id == 0)
                    {
                        Debug.LogFormat("老师 OnUserOffline {0} {1} {2}", connection, uid, reason);
                        player.MainVideo.SetEnable(false);
                        // Rebuilt so the next teacher stream binds to a new component.
                        player.AddNewVideoSurface();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);

                        player.SubVideo.SetEnable(false);
                        
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_STATE", 1);
                    }
                    else
                    {
                        if(_parseStudentUid(uid)== 4)
                        {
                            Debug.LogFormat("素材 OnUserOffline {0} {1} {2}", connection, uid, reason);
                            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).OnMp4Offline(uid);
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MP4_OFFLINE", uid);
                        }
                    }
                }
            }

            /// <summary>
            /// Maps local capture state to EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE: stopped sends false
            /// and capturing sends true. Encoding and every other state send nothing.
            /// </summary>
            public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state,
                LOCAL_VIDEO_STREAM_REASON errorCode)
            {
                if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_ENCODING)
                {
                }else if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED)
                { // 关闭采集
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }else if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING)
                { // 开始采集
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }

                base.OnLocalVideoStateChanged(source, state, errorCode);
            }

            /// <summary>
            /// In the main room, a teacher-class uid with first digit 2 or 3 drives MainVideo and
            /// digit 1 drives SubVideo. Starting binds the surface to that uid on this channel,
            /// enables it and raises the uid's priority; stopped disables it and rebuilds the main
            /// surface. In the group room only first digit 5 counts, reported to AppProxy and
            /// through the student camera notifications. Example: uid 2xxxx starting in an 'rc'
            /// channel sends EVENT_LIVE_ROOM_MAIN_SCREEN true.
            /// </summary>
            public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state,
                REMOTE_VIDEO_STATE_REASON reason, int elapsed)
            {
                if (connection.channelId.StartsWith("rc"))
                {
                    // Besides a fresh start, decoding that resumes after network recovery,
                    // congestion or a remote unmute also rebinds the view. Without this, video that
                    // has come back would stay hidden.
                    if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY) 
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_CONGESTION)
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED))
                    { // 是否是视频开始或解码
                        int id = _parseUidType(remoteUid);
                        if (id == 0)
                        {
                            Debug.LogFormat("老师VideoStateStarting {0} {1} {2} {3}", connection, remoteUid, state, reason);
                            int uid = _parseUid(remoteUid);
                            // First digits 8 and 9 pass the teacher-class check but match neither
                            // branch, so their streams are not shown.
                            if (uid == 2 || uid == 3)
                            {// 显示老师视频
                                player.MainVideo.SetForUser(remoteUid, connection.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                player.MainVideo.SetEnable(true);
                                player.m_rtcEngine.SetRemoteUserPriority(remoteUid, PRIORITY_TYPE.PRIORITY_HIGH);
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", true);
                            }
                            else if (uid == 1)
                            {// 显示摄像头
                                player.SubVideo.SetForUser(remoteUid, connection.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                player.SubVideo.SetEnable(true);
                                player.m_rtcEngine.SetRemoteUserPriority(remoteUid, PRIORITY_TYPE.PRIORITY_HIGH);
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA", true);
                            }
                        }
                    }else if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED)
                    { // 关闭
                        int id = _parseUidType(remoteUid);
                        if (id == 0)
                        {
                            Debug.LogFormat("老师VideoStateStopped {0} {1} {2} {3}", connection, remoteUid, state, reason);
                            int uid = _parseUid(remoteUid);
                            if (uid == 2 || uid == 3)
                            {
                                player.MainVideo.SetEnable(false);
                                player.AddNewVideoSurface(); // 重建贴图
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);
                            }else if (uid == 1)
                            {
                                player.SubVideo.SetEnable(false);
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA", false);
                            }
                        }
                    }
                }
                else if (connection.channelId.StartsWith("gc"))
                { // 小组直播间
                    if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY) 
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_CONGESTION)
                        || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED))
                    { // 是否是视频开始或解码
                        int id = _parseUidType(remoteUid);
                        if (id > 0)
                        {
                            int uid = _parseStudentUid(remoteUid);
                            if (uid == 5)
                            {// 显示视频
                                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy)
                                    .OnGroupUserVideoEnable(remoteUid, true);
                                VeryFacade.Instance.SendNotification("EVENT_STUDENT_CAMERA_PLAY",
                                    new object[2] { remoteUid, connection.channelId });
                            }
                        }
                    }else if(state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED)
                    { // 关闭
                        int id = _parseUidType(remoteUid);
                        if (id > 0)
                        {
                            int uid = _parseStudentUid(remoteUid);
                            if (uid == 5)
                            {
                                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy)
                                    .OnGroupUserVideoEnable(remoteUid, false);
                                VeryFacade.Instance.SendNotification("EVENT_STUDENT_CAMERA_STOP", remoteUid);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Main room only. For a teacher-class uid with first digit 1, the muted flag is sent
            /// as EVENT_LIVE_ROOM_TEACHER_MIC_STATE; other teacher-class digits are only logged.
            /// </summary>
            public override void OnUserMuteAudio(RtcConnection connection, uint remoteUid, bool muted)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                int id = _parseUidType(remoteUid);
                if (id == 0)
                {
                    Debug.LogFormat("老师 OnUserMuteAudio {0} {1}", muted, remoteUid);
                    // 是否是老师的语音麦克风
                    int uid = _parseUid(remoteUid);
                    if (uid == 1)
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_MIC_STATE", muted);
                }

                base.OnUserMuteAudio(connection, remoteUid, muted);
            }

            /// <summary>
            /// Main room only. When the connection's localUid is 0, the total volume is forwarded
            /// directly. Otherwise an entry with uid 0 in speakers marks the local microphone
            /// report: it forwards the total and, when it is 51 or more and the student is neither
            /// muted nor locked, adds 0.8 s to SpeakTime, and to DragSpeakTime when shown in drag.
            /// With the 800 ms interval, ten such reports add 8 s.
            /// </summary>
            public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers,
                uint speakerNumber, int totalVolume)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                if (connection.localUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
                }
                else
                {
                    if (speakers != null)
                    {
                        for (int i = 0; i < speakers.Length; i++)
                        {
                            if (speakers[i].uid == 0)
                            {// 这个是麦收音音量回调 说明本地麦克风有声
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
                                // Time accumulates only when LiveReport exists; muted or locked
                                // students never accumulate speaking time.
                                if (totalVolume >= 51 && !LivePlayerManager.Instance.SelfStudentData.AudioMute && !LivePlayerManager.Instance.SelfStudentData.AudioLock)
                                {
                                    if (LivePlayerManager.Instance.LiveReport != null)
                                    {
                                        LivePlayerManager.Instance.LiveReport.SpeakTime += 0.8f;
                                        if(LivePlayerManager.Instance.SelfStudentData.IsShowInDrag)
                                            LivePlayerManager.Instance.LiveReport.DragSpeakTime += 0.8f;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Main room only. Resets both surfaces the same way as a teacher going offline, but
            /// sends no teacher state.
            /// </summary>
            public override void OnConnectionLost(RtcConnection connection)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                Debug.LogFormat("OnConnectionLost {0}", connection);
                player.MainVideo.SetEnable(false);
                player.AddNewVideoSurface();// 重建贴图
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);

                player.SubVideo.SetEnable(false);
                
                base.OnConnectionLost(connection);
            }

            /// <summary>
            /// Main room only. remoteUid 0 is the local user, and its downlink (rx) quality is
            /// reported. For teacher-class remote uids the uplink (tx) quality is reported instead;
            /// uids with first digit 4 to 7 are ignored.
            /// </summary>
            public override void OnNetworkQuality(RtcConnection connection, uint remoteUid, int txQuality, int rxQuality)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                if (remoteUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", rxQuality);
                }
                else
                {
                    // 只有老师需要主动知道网络质量
                    int id = _parseUidType(remoteUid);
                    if (id == 0)
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE", txQuality);
                    }
                }

                base.OnNetworkQuality(connection, remoteUid, txQuality, rxQuality);
            }

            /// <summary>
            /// CurSelectDevice holds the chosen playout, camera and microphone ids at indexes 0, 1
            /// and 2. A lost recording or playout device clears its slot only if it was the
            /// selected one. The devices of that kind are then listed again. An empty list marks
            /// that kind as not working. A non-empty list marks playout as working, and the
            /// microphone as working only while AudioPermission holds. Other device types reach
            /// only the base call.
            /// </summary>
            public override void OnAudioDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType,
                MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnAudioDeviceStateChanged {0} {1}", deviceType, deviceState);
                if (deviceType == MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE)
                {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT)
                    { // 设备丢失
                        if (LivePlayerManager.Instance.CurSelectDevice[2] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[2] = string.Empty;
                    }
                    
                    var aryDevice = player.GetMicDevice();
                    if (aryDevice.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                    else
                    {
                        if (LivePlayerManager.Instance.SelfStudentData.AudioPermission)
                            LivePlayerManager.Instance.SelfStudentData.AudioWork = true;
                    }
                    
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                else if (deviceType == MEDIA_DEVICE_TYPE.AUDIO_PLAYOUT_DEVICE)
                {
                    
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT)
                    { // 设备丢失
                        if (LivePlayerManager.Instance.CurSelectDevice[0] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[0] = string.Empty;
                    }
                    
                    var aryDevice = player.GetSoundDevice();
                    if (aryDevice.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.SoundWork = false;
                    else
                        LivePlayerManager.Instance.SelfStudentData.SoundWork = true;
                    
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }

                base.OnAudioDeviceStateChanged(deviceId, deviceType, deviceState);
            }

            /// <summary>
            /// Does the same bookkeeping for cameras in slot 1. In addition, a device becoming
            /// active is made the selected one, even if another was chosen before. VideoWork
            /// depends only on whether any camera is listed, with no permission check.
            /// </summary>
            public override void OnVideoDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType,
                MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnVideoDeviceStateChanged {0} {1}", deviceType, deviceState);
                if (deviceType == MEDIA_DEVICE_TYPE.VIDEO_CAPTURE_DEVICE)
                {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED
                        || deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT)
                    { // 设备丢失
                        if (LivePlayerManager.Instance.CurSelectDevice[1] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[1] = string.Empty;
                    }
                    else if(deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_ACTIVE)
                    { // 设备连接
                        LivePlayerManager.Instance.CurSelectDevice[1] = deviceId;
                    }

                    var aryDevice = player.GetVideoDevice();
                    if (aryDevice.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                    else
                        LivePlayerManager.Instance.SelfStudentData.VideoWork = true;

                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }

                base.OnVideoDeviceStateChanged(deviceId, deviceType, deviceState);
            }

            /// <summary>
            /// For teacher-class uids in the main room, a positive totalFrozenTime is divided by
            /// 1000 and stored on the report, e.g. 2500 becomes 2.5. The value is assigned, not
            /// added, so the latest report wins.
            /// </summary>
            public override void OnRemoteAudioStats(RtcConnection connection, RemoteAudioStats stats)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                int id = _parseUidType(stats.uid);
                if (id == 0)
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport != null)
                        LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime = stats.totalFrozenTime / 1000f;
                }
                
                base.OnRemoteAudioStats(connection, stats);
            }

            /// <summary>
            /// Does the same as OnRemoteAudioStats for the teacher's video frozen time. With
            /// several teacher-class uids, whichever reported last sets the value.
            /// </summary>
            public override void OnRemoteVideoStats(RtcConnection connection, RemoteVideoStats stats)
            {
                if (connection.channelId.StartsWith("gc")) return; // 小组直播间
                
                int id = _parseUidType(stats.uid);
                if (id == 0)
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport != null)
                        LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime = stats.totalFrozenTime / 1000f;
                }
                base.OnRemoteVideoStats(connection, stats);
            }
        }
    }
}
