/*
 * Drives a Tencent TRTC cloud behind the ILivePlayer interface and receives its ITRTCCloudCallback
 * events, turning them into VeryFacade notifications and LivePlayerManager device flags. A main
 * cloud serves the main room, and a sub cloud that JoinLiveRoomGroup creates on demand publishes
 * into a group room until LeaveLiveRoomGroup destroys it. Video is shown through
 * RtcTencentVideoSurface objects bound to FairyGUI loaders, and TRTC device lists are converted to
 * Agora's DeviceInfo type. A sticker effect SDK is brought up through a license-gated three-step
 * state, and an Agora engine is created lazily only to host media players. m_rtcEngine must be
 * assigned before Init, Inited must be true for most calls to act, and UnInit leaves the group
 * room before releasing the main cloud.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using trtc;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Agora.Rtc;
using TencentEffectSDK;
using VeryFS.Framework.App;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DeviceInfo = Agora.Rtc.DeviceInfo;

namespace Scripts.Hotfix
{
    public partial class LivePlayerTencentBase : ILivePlayer, ITRTCCloudCallback
    {
        /// <summary>
        /// App-wide proxy that supplies the RTC app key, token, user id, current class info and the
        /// group-room log; JoinLiveRoomGroup and onUserSubStreamAvailable dereference it, so it
        /// must be set before they run.
        /// </summary>
        protected AppProxy m_proxy;
        /// <summary>
        /// Main TRTC cloud that nearly every method uses; UnInit releases it with
        /// destroyTRTCShareInstance and then nulls it.
        /// </summary>
        protected ITRTCCloud m_rtcEngine;
        /// <summary>
        /// Sub cloud for the group room, made from m_rtcEngine by JoinLiveRoomGroup and destroyed
        /// by LeaveLiveRoomGroup; it is null whenever no group room is joined.
        /// </summary>
        protected ITRTCCloud m_rtcEngine_group;
        
        /// <summary>
        /// Each surface is paired with the FairyGUI loader it renders into, and the loader is kept
        /// so that AddNewVideoSurface can rebuild the surface on the same loader.
        /// </summary>
        protected RtcVideoSurface m_main_video;
        protected GLoader m_main_loader;
        protected RtcVideoSurface m_sub_video;
        protected GLoader m_sub_loader;
        protected RtcVideoSurface m_self_video;
        protected GLoader m_self_loader;
        
        /// <summary>
        /// Allocated up front so that SetStudentsVideo can iterate it even when no student surfaces
        /// were ever added.
        /// </summary>
        protected List<RtcVideoSurface> m_student_videos = new List<RtcVideoSurface>();
        protected List<GLoader> m_students_loader;
        
        public uint SelfUid;
        /// <summary>
        /// Remote uid whose video arrives as the sub stream; the mute methods compare against it to
        /// choose the stream type and to route its video to MainVideo.
        /// </summary>
        public uint ScreenCaptureId;
        /// <summary>
        /// Connection of the joined group room, or null when none is joined; LeaveLiveRoomGroup
        /// only acts when it is handed this same connection.
        /// </summary>
        public RtcConnection GroupLiveRoomRc = null;
        
        /// <summary>
        /// Requested on/off state of the sticker effect. It can already be true before the SDK is
        /// ready, which tells OnLicenseCheckFinish to apply the effect.
        /// </summary>
        private bool m_video_effect_enabled = false;
        /// <summary>
        /// Sticker resource name most recently requested; an empty string means no effect is
        /// wanted.
        /// </summary>
        private string m_video_effect_name = string.Empty;
        /// <summary>
        /// Effect SDK lifecycle: 0 means not started or failed, 1 means the license check is
        /// pending, 2 means licensed and initialised.
        /// </summary>
        public int m_video_effect_sdk_state = 0;
        
        /// <summary>
        /// Agora engine that CreateAgoraMediaPlayer creates lazily, used only to host media
        /// players; UnInit disposes it.
        /// </summary>
        private IRtcEngine m_rtcAgoraEngine = null;
        
        public ITRTCCloud RtcEngineGroup
        {
            get
            {
                return m_rtcEngine_group;
            }
        }
        
        /// <summary>
        /// Read-only accessors. SetVideoSurface and AddNewVideoSurface replace the surfaces, so
        /// callers should not cache them across those calls.
        /// </summary>
        public RtcVideoSurface MainVideo
        {
            get
            {
                return m_main_video;
            }
        }
        
        public GLoader MainLoader
        {
            get
            {
                return m_main_loader;
            }
        }

        public RtcVideoSurface SubVideo
        {
            get
            {
                return m_sub_video;
            }
        }
        
        public RtcVideoSurface SelfVideo
        {
            get
            {
                return m_self_video;
            }
        }

        public List<RtcVideoSurface> StudentVideos
        {
            get
            {
                return m_student_videos;
            }
        }
        
        /// <summary>
        /// Guard read by most methods; UnInit clears it, and while it is false the guarded calls
        /// return without touching the engine.
        /// </summary>
        public bool Inited
        {
            get; set;
        }
        
        /// <summary>
        /// Requires m_rtcEngine to be assigned already, and does not set Inited itself. Turns on
        /// mirroring of the local render, then builds with LitJson and sends the experimental call
        /// {"api":"setAudioQualityEx","params":{"audioScene":8}}.
        /// </summary>
        public virtual void Init()
        {
            TRTCRenderParams param = new TRTCRenderParams();
            param.mirrorType = TRTCVideoMirrorType.TRTCVideoMirrorType_Enable;
            m_rtcEngine.setLocalRenderParams(param);
            
            JsonData jd = new JsonData();
            jd["api"] = "setAudioQualityEx";
            JsonData jd_body = new JsonData();
            jd_body["audioScene"] = 8;
            jd["params"] = jd_body;
            m_rtcEngine.callExperimentalAPI(jd.ToJson());
        }
        
        /// <summary>
        /// The order of teardown matters. LeaveLiveRoomGroup checks Inited and uses m_rtcEngine to
        /// destroy the sub cloud, so it runs before the shared instance is destroyed and before
        /// Inited is cleared. A second call returns at the Inited check.
        /// </summary>
        public void UnInit()
        {
            if (Inited == false)
                return;

            if (GroupLiveRoomRc != null)
            {
                LeaveLiveRoomGroup(GroupLiveRoomRc);
            }
            ExitLiveRoom();
            ITRTCCloud.destroyTRTCShareInstance();
            m_rtcEngine = null;
            Inited = false;
            // onDestroy is only called once the effect SDK has moved past state 0. All effect
            // fields are then reset, so a later SetVideoEffectObj starts from scratch.
            if (m_video_effect_sdk_state != 0)
                TencentEffectSDKInterface.instance.onDestroy();
            m_video_effect_sdk_state = 0;
            m_video_effect_enabled = false;
            m_video_effect_name = string.Empty;
            // Releases the engine that CreateAgoraMediaPlayer made; nulling it lets a later call
            // create a fresh one.
            if (m_rtcAgoraEngine != null)
            {
                m_rtcAgoraEngine.Dispose(false);
                m_rtcAgoraEngine = null;
            }
        }

        public void SetUserConfig(LiveRoomUserConfig _config)
        {
            
        }
        
        /// <summary>
        /// Ignored until Inited is true. Builds fresh Tencent surfaces bound to the given loaders
        /// and remembers the loaders. MainVideo and SubVideo stay null until this runs, and
        /// onConnectionLost dereferences both.
        /// </summary>
        public void SetVideoSurface(GLoader _main, GLoader _sub)
        {
            if (Inited == false)
                return;

            m_main_video = new RtcTencentVideoSurface();
            m_main_video.SetFGUILoader(_main);
            m_main_loader = _main;
            
            m_sub_video = new RtcTencentVideoSurface();
            m_sub_video.SetFGUILoader(_sub);
            m_sub_loader = _sub;
        }
        
        /// <summary>
        /// The base body is empty, so SelfVideo stays null and StudentVideos stays empty unless an
        /// override fills them.
        /// </summary>
        public virtual void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
            
        }

        /// <summary>
        /// Replaces the main surface with a new one on the same loader, clearing the loader's url
        /// first so that no stale frame stays visible. Requires m_main_loader from SetVideoSurface;
        /// it is called when onUserSubStreamAvailable reports the sub stream gone and on connection
        /// loss.
        /// </summary>
        public void AddNewVideoSurface()
        {
            if (m_main_video != null)
                m_main_video.Destroy();
            m_main_loader.url = string.Empty;
            m_main_video = new RtcTencentVideoSurface();
            m_main_video.SetFGUILoader(m_main_loader);
        }

        public virtual void AddNewStudentVideoSurface(int _index)
        {
            
        }

        public virtual void SetStudentForUser(int _index, uint _uid, string _channel)
        {
            
        }
        
        /// <summary>
        /// Toggles every student surface; with an empty list it does nothing.
        /// </summary>
        public virtual void SetStudentsVideo(bool _enable)
        {
            for (int i = 0; i < m_student_videos.Count; i++)
            {
                m_student_videos[i].SetEnable(_enable);
            }
        }

        public virtual void JoinLiveRoom(string _channelId, uint _id)
        {
            
        }

        /// <summary>
        /// The base body is empty. UnInit calls it after leaving the group room and before
        /// releasing m_rtcEngine, so overrides run while the main cloud still exists.
        /// </summary>
        public virtual void ExitLiveRoom()
        {
            
        }

        /// <summary>
        /// The value goes straight to setAudioPlayoutVolume on the main cloud, with no clamping
        /// here.
        /// </summary>
        public void AdjustVolume(int _volume)
        {
            if (Inited == false)
                return;
            
            m_rtcEngine.setAudioPlayoutVolume(_volume);
        }
        
        public void AdjustRecordingVolume(int _volume)
        {
            if (Inited == false)
                return;

            m_rtcEngine.setAudioCaptureVolume(_volume);
        }

        /// <summary>
        /// Mutes only the big stream of the main cloud; the group room has its own
        /// MuteLocalVideoStreamGroup.
        /// </summary>
        public void MuteLocalVideoStream(bool _mute)
        {
            if (Inited == false)
                return;
            
            m_rtcEngine.muteLocalVideo(TRTCVideoStreamType.TRTCVideoStreamTypeBig, _mute);
            UnityEngine.Debug.LogFormat("MuteLocalVideoStream {0}", _mute);
        }
        
        /// <summary>
        /// Mute is done by stopping local audio capture, and unmute by restarting it at default
        /// quality, so this behaves like EnableLocalAudio with the flag inverted.
        /// </summary>
        public void MuteLocalAudioStream(bool _mute)
        {
            if (Inited == false)
                return;

            if(_mute == false)
            {
                m_rtcEngine.startLocalAudio(TRTCAudioQuality.TRTCAudioQualityDefault);
            }
            else
            {
                m_rtcEngine.stopLocalAudio();
            }
        }
        
        /// <summary>
        /// The screen-capture uid publishes on the sub stream, so it is muted there and MainVideo,
        /// which shows it, is hidden or shown to match. Every other uid is muted on its big stream.
        /// TRTC user ids are strings, hence the ToString.
        /// </summary>
        public void MuteRemoteVideoStream(uint _uid, bool _mute)
        {
            if (Inited == false)
                return;

            if (_uid == ScreenCaptureId)
            {
                m_rtcEngine.muteRemoteVideoStream(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeSub, _mute);
                if (MainVideo != null)
                {
                    MainVideo.SetEnable(!_mute);
                }
            }
            else            
                m_rtcEngine.muteRemoteVideoStream(_uid.ToString(), TRTCVideoStreamType.TRTCVideoStreamTypeBig, _mute);
        }
        
        /// <summary>
        /// Audio mute requests for ScreenCaptureId are dropped; other uids are muted by their
        /// string id.
        /// </summary>
        public void MuteRemoteAudioStream(uint _uid, bool _mute)
        {
            if (Inited == false)
                return;

            if (_uid == ScreenCaptureId)
            {
            }
            else
            {
                m_rtcEngine.muteRemoteAudio(_uid.ToString(), _mute);
            }
        }
        
        public void EnableLocalAudio(bool _enable)
        {
            if (Inited == false)
                return;

            if(_enable == true)
                m_rtcEngine.startLocalAudio(TRTCAudioQuality.TRTCAudioQualityDefault);
            else
                m_rtcEngine.stopLocalAudio();
        }
        
        /// <summary>
        /// The enable flag is inverted and passed to muteLocalVideo on the big stream.
        /// </summary>
        public void EnableLocalVideo(bool _enable)
        {
            if (Inited == false)
                return;

            m_rtcEngine.muteLocalVideo(TRTCVideoStreamType.TRTCVideoStreamTypeBig, !_enable);
        }

        /// <summary>
        /// Adapts TRTC device entries to the Agora DeviceInfo type that the interface returns.
        /// devicePID is copied into deviceId along with the name, in the same order; an empty input
        /// gives an empty array.
        /// </summary>
        private DeviceInfo[] _deviceToAgoraDevice(TXDeviceInfo[] _tencent)
        {
            DeviceInfo[] info = new DeviceInfo[_tencent.Length];
            for (int i = 0; i < _tencent.Length; i++)
            {
                info[i] = new DeviceInfo();
                info[i].deviceId = _tencent[i].devicePID;
                info[i].deviceName = _tencent[i].deviceName;
            }

            return info;
        }

        /// <summary>
        /// The device queries and setters have no Inited guard, so m_rtcEngine must already be
        /// assigned when they are called.
        /// </summary>
        public DeviceInfo[] GetSoundDevice()
        {
            TXDeviceInfo[] devices = m_rtcEngine.getDeviceManager().getDevicesList(TXMediaDeviceType.TXMediaDeviceTypeSpeaker);
            return _deviceToAgoraDevice(devices);
        }
        
        /// <summary>
        /// Treats the first listed speaker as the default. When the list is empty, the ref
        /// arguments keep whatever the caller passed in.
        /// </summary>
        public void GetSoundDefaultDevice(ref string _id, ref string _name)
        {
            TXDeviceInfo[] devices = m_rtcEngine.getDeviceManager().getDevicesList(TXMediaDeviceType.TXMediaDeviceTypeSpeaker);
            if (devices.Length > 0)
            {
                _id = devices[0].devicePID;
                _name = devices[0].deviceName;
            }
        }
        
        /// <summary>
        /// _id is expected to be a devicePID, as returned in deviceId by GetSoundDevice.
        /// </summary>
        public void SetSoundDevice(string _id)
        {
            m_rtcEngine.getDeviceManager().setCurrentDevice(TXMediaDeviceType.TXMediaDeviceTypeSpeaker, _id);
        }
        
        public DeviceInfo[] GetVideoDevice()
        {
            TXDeviceInfo[] devices = m_rtcEngine.getDeviceManager().getDevicesList(TXMediaDeviceType.TXMediaDeviceTypeCamera);
            return _deviceToAgoraDevice(devices);
        }
        
        public void SetVideoDevice(string _id)
        {
            m_rtcEngine.getDeviceManager().setCurrentDevice(TXMediaDeviceType.TXMediaDeviceTypeCamera, _id);
        }
        
        public DeviceInfo[] GetMicDevice()
        {
            TXDeviceInfo[] devices = m_rtcEngine.getDeviceManager().getDevicesList(TXMediaDeviceType.TXMediaDeviceTypeMic);
            return _deviceToAgoraDevice(devices);
        }

        /// <summary>
        /// Same first-entry rule as GetSoundDefaultDevice, applied to microphones.
        /// </summary>
        public void GetDefaultMicDevice(ref string _id, ref string _name)
        {
            TXDeviceInfo[] devices = m_rtcEngine.getDeviceManager().getDevicesList(TXMediaDeviceType.TXMediaDeviceTypeMic);
            if (devices.Length > 0)
            {
                _id = devices[0].devicePID;
                _name = devices[0].deviceName;
            }
        }

        public void SetMicDevice(string _id)
        {
            m_rtcEngine.getDeviceManager().setCurrentDevice(TXMediaDeviceType.TXMediaDeviceTypeMic, _id);
        }

        public void EnableVideo()
        {
        }
        
        /// <summary>
        /// EnableAudio and DisableAudio start and stop capture exactly as MuteLocalAudioStream
        /// does.
        /// </summary>
        public void EnableAudio()
        {
            if (Inited == false)
                return;

            m_rtcEngine.startLocalAudio(TRTCAudioQuality.TRTCAudioQualityDefault);
        }

        public void DisableAudio()
        {
            if (Inited == false)
                return;

            m_rtcEngine.stopLocalAudio();
        }

        /// <summary>
        /// Forces manual 1280x720 camera capture before the preview starts. On mobile, the main
        /// cloud's encoder is then set to 640x360 landscape at 15 fps and 400 kbps, the same values
        /// JoinLiveRoomGroup gives the sub cloud; on desktop the encoder is left as it was.
        /// </summary>
        public void StartPreview()
        {
            if (Inited == false)
                return;
            
            TXCameraCaptureParam param = new TXCameraCaptureParam();
            param.mode = TXCameraCaptureMode.TXCameraCaptureManual;
            param.width = 1280;
            param.height = 720;
            m_rtcEngine.getDeviceManager().setCameraCapturerParam(param);
            
            m_rtcEngine.startLocalPreview(true, null);
            if (UnityEngine.Application.isMobilePlatform)
            {
                TRTCVideoEncParam encParam = new TRTCVideoEncParam();
                encParam.videoResolution = TRTCVideoResolution.TRTCVideoResolution_640_360;
                encParam.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;
                encParam.videoFps = 15;
                encParam.videoBitrate = 400;
                m_rtcEngine.setVideoEncoderParam(ref encParam);
            }

            // If a group room is joined, its sub cloud starts previewing too; StopPreview mirrors
            // this.
            if (m_rtcEngine_group != null)
            {
                m_rtcEngine_group.startLocalPreview(true, null);
            }
            _onPreview(true);
        }
        
        public void StopPreview()
        {
            if (Inited == false)
                return;

            m_rtcEngine.stopLocalPreview();
            if (m_rtcEngine_group != null)
            {
                m_rtcEngine_group.stopLocalPreview();
            }
            _onPreview(false);
        }
        
        /// <summary>
        /// 800 is handed to the SDK as the mic test interval, and the measured levels arrive
        /// through onTestMicVolume.
        /// </summary>
        public void StartRecordingDeviceTest()
        {
            if (Inited == false)
                return;
            
            m_rtcEngine.getDeviceManager().startMicDeviceTest(800);
        }

        public void StopRecordingDeviceTest()
        {
            if (Inited == false)
                return;
            
            m_rtcEngine.getDeviceManager().stopMicDeviceTest();
        }

        /// <summary>
        /// _path names the audio file that the speaker test plays; the SDK's return code is only
        /// logged.
        /// </summary>
        public void StartPlaybackDeviceTest(string _path)
        {
            if (Inited == false)
                return;
            
            int ret = m_rtcEngine.getDeviceManager().startSpeakerDeviceTest(_path);
            UnityEngine.Debug.LogFormat("StartPlaybackDeviceTest {0}", ret);
        }
        
        public void StopPlaybackDeviceTest()
        {
            if (Inited == false)
                return;

            m_rtcEngine.getDeviceManager().stopSpeakerDeviceTest();
        }
        
        /// <summary>
        /// Runs without the Inited guard and only toggles ear monitoring on the main cloud.
        /// </summary>
        public void EnableInEarMonitoring(bool _enabled, EAR_MONITORING_FILTER_TYPE _type)
        {
            ITXAudioEffectManager audioEffectManager = m_rtcEngine.getAudioEffectManager();
            audioEffectManager.enableVoiceEarMonitor(_enabled);            
            UnityEngine.Debug.LogFormat("EnableInEarMonitoring {0}", _enabled);
        }
        
        #region 多房间API

        /// <summary>
        /// The single-room and sub-connection variants have empty bodies in this class, so calling
        /// them changes nothing.
        /// </summary>
        public void JoinSingleLiveRoom(string _channelId, uint _id)
        {
            
        }

        public void ExitSingleLiveRoom()
        {
           
        }

        public void JoinLiveRoomSub(RtcConnection _rc)
        {
        }
        
        public void LeaveLiveRoomSub(RtcConnection _rc)
        {
        }

        public void MuteLocalVideoStreamSub(bool _mute)
        {
        }

        /// <summary>
        /// Does nothing while SelfVideo is null. Each enable binds the self surface to uid 0 with
        /// an empty channel on the camera source before showing it; disable only hides it.
        /// </summary>
        public void SetSelfVideoEnabled(bool _enabled)
        {
            if (SelfVideo == null)
                return;
            
            if (_enabled)
            {
                SelfVideo.SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA);
                SelfVideo.SetEnable(true);
            }
            else
            {
                SelfVideo.SetEnable(false);
            }
        }

        #endregion

        #region 其他API

        /// <summary>
        /// Any role other than audience becomes anchor. After a switch to audience, an experimental
        /// setAudienceLatencyLevel call with latencyLevel 2 is sent; switching back to anchor sends
        /// nothing to undo it.
        /// </summary>
        public void SetClientRole(CLIENT_ROLE_TYPE _role)
        {
            if (Inited == false)
                return;

            TRTCRoleType role;
            if (_role == CLIENT_ROLE_TYPE.CLIENT_ROLE_AUDIENCE)
                role = TRTCRoleType.TRTCRoleAudience;
            else
                role = TRTCRoleType.TRTCRoleAnchor;
            UnityEngine.Debug.LogFormat("SetClientRole {0}", _role.ToString());
            m_rtcEngine.switchRole(role);
            if(role == TRTCRoleType.TRTCRoleAudience)
                m_rtcEngine.callExperimentalAPI("{\"api\":\"setAudienceLatencyLevel\",\"params\":{\"latencyLevel\":2}}");
        }

        /// <summary>
        /// The channel id "gc" is refused with an error log, and a repeat call with the connection
        /// already recorded returns at once. The sub cloud is created only when none exists; if one
        /// already exists, only GroupLiveRoomRc is replaced and no room is entered.
        /// </summary>
        public void JoinLiveRoomGroup(RtcConnection _rc)
        {
            if (Inited == false)
                return;
            if (_rc.channelId == "gc")
            {
                UnityEngine.Debug.LogError("JoinLiveRoomGroup error Group = null");
            }
            else
            {
                if (GroupLiveRoomRc == _rc)
                    return;
                GroupLiveRoomRc = _rc;

                if (m_rtcEngine_group == null)
                {
                    // The sub cloud is derived from the main cloud, and its events are delivered
                    // to a LivePlayerTencentMultiRoomCallback built with the tag "gc" and this
                    // connection.
                    m_rtcEngine_group = m_rtcEngine.createSubCloud();
                    m_rtcEngine_group.addCallback(new LivePlayerTencentMultiRoomCallback(m_rtcEngine_group, "gc", GroupLiveRoomRc));
                    TRTCRenderParams param = new TRTCRenderParams();
                    param.mirrorType = TRTCVideoMirrorType.TRTCVideoMirrorType_Enable;
                    // On desktop the encoded stream is mirrored as well, through the deprecated
                    // interface, in addition to the mirrored local render.
                    if(UnityEngine.Application.isMobilePlatform == false)
                        ((IDeprecatedTRTCCloud)m_rtcEngine_group).setVideoEncoderMirror(true);
                    m_rtcEngine_group.setLocalRenderParams(param);
                    
                    TRTCParams trtcParam = new TRTCParams();
                    // uint.Parse throws if RtcAppKey is not a decimal number. The user id is the
                    // connection's localUid as text, and the signature is the proxy's RtcToken.
                    trtcParam.sdkAppId = uint.Parse(m_proxy.RtcAppKey);
                    trtcParam.userId = GroupLiveRoomRc.localUid.ToString();
                    trtcParam.userSig = m_proxy.RtcToken;
                    trtcParam.strRoomId = GroupLiveRoomRc.channelId;
                    trtcParam.role = TRTCRoleType.TRTCRoleAnchor;

                    // Writes to the group-room log whether the app's default RTC configuration is
                    // in use.
                    if (m_proxy.UsePublicRtcKey == true)
                    {
                        LogInfoInMsg loginfo = new LogInfoInMsg(_rc.channelId, m_proxy.UserId, LogInfoInMsg.MessageLevel.Info,
                            "正在使用App默认RTC配置" , DateTime.Now);
                        m_proxy.AddGroupLiveRoomLog(loginfo);
                    }
                    else
                    {
                        LogInfoInMsg loginfo = new LogInfoInMsg(_rc.channelId, m_proxy.UserId, LogInfoInMsg.MessageLevel.Info,
                            "未使用App默认RTC配置" , DateTime.Now);
                        m_proxy.AddGroupLiveRoomLog(loginfo);
                    }
                    
                    UnityEngine.Debug.LogFormat("RtcAppKey {0}", m_proxy.RtcAppKey);

                    // The encoder is fixed at 640x360 landscape, 15 fps and 400 kbps before
                    // entering, and remote audio and video are set to be received automatically.
                    TRTCVideoEncParam encParam = new TRTCVideoEncParam();
                    encParam.videoResolution = TRTCVideoResolution.TRTCVideoResolution_640_360;
                    encParam.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;
                    encParam.videoFps = 15;
                    encParam.videoBitrate = 400;
                    m_rtcEngine_group.setVideoEncoderParam(ref encParam);
                
                    m_rtcEngine_group.setDefaultStreamRecvMode(true, true);
                    // Enters as anchor in the LIVE scene, and records the join in both the Unity
                    // log and the group-room log.
                    m_rtcEngine_group.enterRoom(ref trtcParam, TRTCAppScene.TRTCAppSceneLIVE);
                    UnityEngine.Debug.LogFormat("JoinLiveRoomGroup {0} {1}", GroupLiveRoomRc.channelId, GroupLiveRoomRc.localUid);

                    LogInfoInMsg loginfo2 = new LogInfoInMsg(_rc.channelId, m_proxy.UserId, LogInfoInMsg.MessageLevel.Info,
                        "JoinLiveRoomGroup " + GroupLiveRoomRc.channelId + " " + GroupLiveRoomRc.localUid, DateTime.Now);
                    m_proxy.AddGroupLiveRoomLog(loginfo2);
                }
            }
        }

        /// <summary>
        /// Only the connection recorded by JoinLiveRoomGroup is accepted; any other is ignored. The
        /// record is cleared first, then the sub cloud exits its room and is destroyed through the
        /// main cloud, which is why UnInit calls this before releasing m_rtcEngine.
        /// </summary>
        public void LeaveLiveRoomGroup(RtcConnection _rc)
        {
            if (Inited == false)
                return;
            if (GroupLiveRoomRc != _rc)
                return;
            GroupLiveRoomRc = null;
            if (m_rtcEngine_group != null)
            {
                m_rtcEngine_group.exitRoom();
                m_rtcEngine.destroySubCloud(m_rtcEngine_group);
                m_rtcEngine_group = null;
                UnityEngine.Debug.LogFormat("LeaveLiveRoomGroup {0} {1}", _rc.channelId, _rc.localUid);
            }
        }

        /// <summary>
        /// Guarded by group state rather than Inited: both the connection and the sub cloud must
        /// exist.
        /// </summary>
        public void MuteLocalVideoStreamGroup(bool _mute)
        {
            if (GroupLiveRoomRc == null || m_rtcEngine_group == null)
                return;
            m_rtcEngine_group.muteLocalVideo(TRTCVideoStreamType.TRTCVideoStreamTypeBig, _mute);
            UnityEngine.Debug.LogFormat("MuteLocalVideoStreamGroup {0} {1} {2}", _mute, GroupLiveRoomRc.channelId, GroupLiveRoomRc.localUid);
        }

        /// <summary>
        /// Uses the same stop/start-capture approach as MuteLocalAudioStream, applied to the sub
        /// cloud.
        /// </summary>
        public void MuteLocalAudioStreamGroup(bool _mute)
        {
            if (GroupLiveRoomRc == null || m_rtcEngine_group == null)
                return;
            
            if(_mute == false)
            {
                m_rtcEngine_group.startLocalAudio(TRTCAudioQuality.TRTCAudioQualityDefault);
            }
            else
            {
                m_rtcEngine_group.stopLocalAudio();
            }

            UnityEngine.Debug.LogFormat("MuteLocalAudioStreamGroup {0} {1} {2}", _mute, GroupLiveRoomRc.channelId, GroupLiveRoomRc.localUid);
        }

        #endregion

        #region 视频特效接口
        /// <summary>
        /// Entry point for sticker effects, driven by m_video_effect_sdk_state. Low-memory devices
        /// get a hint and nothing changes, and an empty name clears and disables the effect.
        /// Otherwise the name is stored first, so whichever later step finishes setup can apply it.
        /// </summary>
        public void SetVideoEffectObj(string _name)
        {
            if (Inited == false)
                return;

            if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice)
            {
                VeryFacade.Instance.ShowHint("设置贴纸效果失败,设备不支持", true);
                return;
            }
            
            if (string.IsNullOrEmpty(_name))
            {
                m_video_effect_name = string.Empty;
                _setVideoEffectEnabled(false, false);
                return;
            }
            
            m_video_effect_name = _name;
            // In state 2, processing is turned on if it is not already, and the "motion" effect is
            // loaded from the 2D motion folder, prefixed with ResourceRootPath on mobile; for
            // example, "cat" on desktop gives "MotionRes/2dMotionRes/cat". State 1 just returns,
            // because OnLicenseCheckFinish will reapply the stored name.
            if (m_video_effect_sdk_state == 2)
            {
                _setVideoEffectEnabled(true, false);
                Effect eyeEffect = new Effect();
                eyeEffect.effectName = "motion";
                if (UnityEngine.Application.isMobilePlatform)
                    eyeEffect.resourcePath = TencentEffectSDKInterface.ResourceRootPath + "/MotionRes/2dMotionRes/" + m_video_effect_name;
                else
                    eyeEffect.resourcePath = "MotionRes/2dMotionRes/" + m_video_effect_name;
                TencentEffectSDKInterface.instance.setEffect(eyeEffect);
                return;
            }
            else if (m_video_effect_sdk_state == 1)
                return;
            
            // In state 0, setup can only begin once the sticker archive is present, and its
            // resource name becomes the folder that _initVideoEffectSDK uses. While the archive is
            // still downloading, a hint is shown and nothing retries, so the caller must call
            // again later.
            AppProxy proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (proxy.CheckStickerZip())
            {
                string resDir = ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).GetStickerResName();
                if (string.IsNullOrEmpty(resDir))
                {
                    Debug.Log("CreateVideoEffectObject error dir IsNullOrEmpty");
                    return;
                }
                _initVideoEffectSDK(resDir);
            }
            else
            {
                VeryFacade.Instance.ShowHint("正在下载贴纸资源请耐心等待", true);
                Debug.LogFormat("Wait Download VideoEffectObject");
            }
        }

        /// <summary>
        /// Moves the state to 1 before requesting the license so that repeat calls return early,
        /// and marks the effect enabled so that OnLicenseCheckFinish turns it on. For example,
        /// _name "s1" sets ResourceRootPath to persistentDataPath + "/live/s1". The result arrives
        /// through TencentLicenseCheckListenerImpStudent.
        /// </summary>
        private void _initVideoEffectSDK(string _name)
        {
            if (m_video_effect_sdk_state > 0)
                return;
            m_video_effect_sdk_state = 1;
            m_video_effect_enabled = true;
            Debug.Log("_initVideoEffectSDKLicense");
            TencentEffectSDKInterface.ResourceRootPath = UnityEngine.Application.persistentDataPath + "/live/" + _name;
            TencentEffectSDKInterface.instance.setTELicense(
                "https://YOUR_SDKAPPID.trtcube-license.cn/license/v2/YOUR_SDKAPPID_1/v_cube.license",
                "YOUR_LICENSE_KEY",
                new TencentLicenseCheckListenerImpStudent(this));
        }

        /// <summary>
        /// A success that arrives after the state was reset to 0, for example by UnInit, is
        /// ignored. Otherwise the SDK is initialised, with model resources only on mobile. If an
        /// effect was wanted, processing is forced on, since a plain call would be skipped with
        /// m_video_effect_enabled already true, and SetVideoEffectObj reruns to load the stored
        /// sticker. A nonzero code resets the state to 0, so setup can start over.
        /// </summary>
        public void OnLicenseCheckFinish(int errorCode, string msg) 
        {
            Debug.Log("license check errorCode: " + errorCode + ", msg: " + msg);
            if (errorCode == 0)
            {
                if (m_video_effect_sdk_state == 0)
                    return;
                m_video_effect_sdk_state = 2;
                Debug.Log("_initVideoEffectSDK");
                if (UnityEngine.Application.isMobilePlatform)
                    TencentEffectSDKInterface.instance.initModelResource();
                TencentEffectSDKInterface.instance.initSDK(1);
                if (m_video_effect_enabled)
                {
                    _setVideoEffectEnabled(true, true);
                    SetVideoEffectObj(m_video_effect_name);
                }
            }
            else
            {
                m_video_effect_sdk_state = 0;
            }
        }
        
        /// <summary>
        /// Enabling without a stored name becomes disabling, and disabling clears the name. The
        /// engine is only reconfigured in state 2, when _force is set or the request differs from
        /// m_video_effect_enabled. For example, in state 2 with the flag false and a name set,
        /// (true) hooks the frame callback, and a second (true) does nothing.
        /// </summary>
        public void _setVideoEffectEnabled(bool _enabled, bool _force = false)
        {
            if (_enabled)
            {
                if (string.IsNullOrEmpty(m_video_effect_name))
                {
                    _enabled = false;
                }
            }
            else
            {
                m_video_effect_name = string.Empty;
            }
            if (m_video_effect_sdk_state == 2 && (_force || m_video_effect_enabled != _enabled))
            {
                m_video_effect_enabled = _enabled;
                // Mobile processes frames as 2D textures and desktop as BGRA32 buffers, both
                // through a new LivePlayerTencentTRTCVideoFrameCallback; disabling removes the
                // callback by passing null.
                if (m_video_effect_enabled)
                {
                    if (UnityEngine.Application.isMobilePlatform)
                        m_rtcEngine.enableLocalVideoCustomProcess(true, TRTCVideoPixelFormat.TRTCVideoPixelFormat_Texture_2D, TRTCVideoBufferType.TRTCVideoBufferType_Texture);
                    else
                        m_rtcEngine.enableLocalVideoCustomProcess(true, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer);
                    m_rtcEngine.setLocalVideoCustomProcessCallback(new LivePlayerTencentTRTCVideoFrameCallback());
                }
                else
                {
                    if (UnityEngine.Application.isMobilePlatform)
                        m_rtcEngine.enableLocalVideoCustomProcess(false, TRTCVideoPixelFormat.TRTCVideoPixelFormat_Texture_2D, TRTCVideoBufferType.TRTCVideoBufferType_Texture);
                    else
                        m_rtcEngine.enableLocalVideoCustomProcess(false, TRTCVideoPixelFormat.TRTCVideoPixelFormat_BGRA32, TRTCVideoBufferType.TRTCVideoBufferType_Buffer);
                    m_rtcEngine.setLocalVideoCustomProcessCallback(null);
                }
                Debug.Log(string.Format("_setVideoEffectEnabled {0} isMobilePlatform {1}", m_video_effect_enabled, UnityEngine.Application.isMobilePlatform));
            }
        }

        #endregion

        /// <summary>
        /// Called at the end of StartPreview and StopPreview with the new preview state; the body
        /// is empty.
        /// </summary>
        private void _onPreview(bool _enabled)
        {
        }
        
        /// <summary>
        /// The Agora engine is created on first use, with the app's Agora app id in live
        /// broadcasting mode, and is then shared by every player. If Initialize returns nonzero,
        /// the reference is dropped and null is returned, so the next call tries again. A created
        /// player is stored on _player.Player and wired to an MpkEventHandler that carries _player
        /// and _name.
        /// </summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            if (m_rtcAgoraEngine == null)
            {
                m_rtcAgoraEngine = RtcEngine.CreateAgoraRtcEngine();
                RtcEngineContext context = new RtcEngineContext((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetAgoraAppId(), 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING);
                int ret = m_rtcAgoraEngine.Initialize(context);
                if (ret != 0)
                {
                    m_rtcAgoraEngine = null;
                    UnityEngine.Debug.LogErrorFormat("CreateAgoraMediaPlayer Init Error {0}", ret);
                    return null;
                }              
            }

            IMediaPlayer player = m_rtcAgoraEngine.CreateMediaPlayer();
            
            if (player == null)
            {
                UnityEngine.Debug.LogErrorFormat("CreateAgoraMediaPlayer failed!");
                return null;
            }
            
            UnityEngine.Debug.LogFormat("TeacherLivePlayerTencentBase CreateAgoraMediaPlayer {0} {1} succeeded!", _player, _name);
            (_player as LiveReplayMediaPlayer).Player = player;
            LivePlayerAgoraReplay.MpkEventHandler handler = new LivePlayerAgoraReplay.MpkEventHandler(_player, _name);
            player.InitEventHandler(handler);
            return player;
        }
        
        /// <summary>
        /// Has no effect when no Agora engine exists. Otherwise the player is removed from the
        /// engine before its own Dispose is called.
        /// </summary>
        public void DestroyAgoraMediaPlayer(IMediaPlayer _player)
        {
            if (m_rtcAgoraEngine != null)
            {                
                m_rtcAgoraEngine.DestroyMediaPlayer(_player);
                _player.Dispose();
                UnityEngine.Debug.LogFormat("TeacherLivePlayerTencentBase DestroyAgoraMediaPlayer succeeded!");
            }
        }

        /// <summary>
        /// Microphone and camera start or permission errors clear the matching work flag on the
        /// local student's data and broadcast a device update; every other error is only logged.
        /// </summary>
        public void onError(TXLiteAVError errCode, string errMsg)
        {
            int err = (int)errCode;
            if (err == (int)TXLiteAVError.ERR_MIC_START_FAIL || err == (int)TXLiteAVError.ERR_MIC_NOT_AUTHORIZED)
            {
                UnityEngine.Debug.LogErrorFormat("LivePlayerTencentBase OnError {0} 录音设备不可用", err);
                LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_DEVICE);
            }
            else if (err == (int)TXLiteAVError.ERR_CAMERA_START_FAIL || err == (int)TXLiteAVError.ERR_CAMERA_NOT_AUTHORIZED)
            {
                UnityEngine.Debug.LogErrorFormat("LivePlayerTencentBase OnError {0} 摄像头设备不可用", err);
                LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_DEVICE);
            }
            else
                UnityEngine.Debug.LogErrorFormat("LivePlayerTencentBase OnError {0} {1}", err, errMsg);
        }

        public void onWarning(TXLiteAVWarning warningCode, string warningMsg)
        {
            UnityEngine.Debug.LogWarningFormat("LivePlayerTencentBase OnWarning {0} {1}", warningCode, warningMsg);
        }

        /// <summary>
        /// Left to subclasses, which receive the main cloud's enterRoom result here.
        /// </summary>
        public virtual void onEnterRoom(int result) 
        {
        }

        public void onExitRoom(int reason) 
        {
            UnityEngine.Debug.LogFormat("OnExitRoom {0}", reason);
        }

        public void onSwitchRole(TXLiteAVError errCode, string errMsg) 
        {
            UnityEngine.Debug.LogFormat("OnSwitchRole {0} {1}", errCode, errMsg);
        }

        public void onSwitchRoom(TXLiteAVError errCode, string errMsg) 
        {
            UnityEngine.Debug.LogFormat("OnSwitchRoom {0} {1}", errCode, errMsg);
        }

        public void onConnectOtherRoom(string userId, TXLiteAVError errCode, string errMsg) 
        {
            UnityEngine.Debug.LogFormat("OnConnectOtherRoom {0} {1} {2}", userId, errCode, errMsg);
        }

        public void onDisconnectOtherRoom(TXLiteAVError errCode, string errMsg) 
        {
            UnityEngine.Debug.LogFormat("OnDisconnectOtherRoom {0} {1}", errCode, errMsg);
        }

        /// <summary>
        /// Classifies an id by its first character only, which must be a digit because int.Parse
        /// throws otherwise; null or empty gives 0. For a single digit, the mask 100 keeps only the
        /// bit worth 4, so "5123" gives 4, while "2123" or "9123" gives 0.
        /// </summary>
        public static int _parseUidType(string _id)
        {
            if (string.IsNullOrEmpty(_id) || _id.Length == 0)
                return 0;
            string user_type = _id.Substring(0, 1);
            int uid = int.Parse(user_type);
            uid &= 100;
            return uid;        
        }
        
        /// <summary>
        /// Same first-digit parse, masked with 11 (binary 1011): "5..." gives 1, "8..." gives 8,
        /// and "4..." gives 0.
        /// </summary>
        protected int _parseUid(string _id)
        {
            if (string.IsNullOrEmpty(_id) || _id.Length == 0)
                return 0;
            string user_type = _id.Substring(0, 1);
            int uid = int.Parse(user_type);
            uid &= 11;
            return uid;        
        }

        /// <summary>
        /// Returns the first digit unmasked, for example "7001" gives 7, with the same empty and
        /// non-digit behaviour as above.
        /// </summary>
        public static int _parseStudentUid(string _id)
        {
            if (string.IsNullOrEmpty(_id) || _id.Length == 0)
                return 0;
            string user_type = _id.Substring(0, 1);
            int uid = int.Parse(user_type);
            return uid;
        }
        
        /// <summary>
        /// Empty hooks in which subclasses decide how remote users and their camera streams are
        /// shown.
        /// </summary>
        public virtual void onRemoteUserEnterRoom(string userId) 
        {
        }

        public virtual void onRemoteUserLeaveRoom(string userId, int reason) 
        {
        }

        public virtual void onUserVideoAvailable(string userId, bool available) 
        {
        }

        /// <summary>
        /// Only ids whose _parseUidType is 0 drive the main screen; onNetworkQuality uses the same
        /// test for the teacher's network state. When the sub stream starts, and isInMortonCourse
        /// is false, MainVideo switches to it and binds to the sender, whose id must parse as uint,
        /// on the current live id. When the stream stops, the surface is hidden and rebuilt, and
        /// the main screen is withdrawn.
        /// </summary>
        public void onUserSubStreamAvailable(string userId, bool available)
        {
            UnityEngine.Debug.LogFormat("OnUserSubStreamAvailable {0} {1}", userId, available);
            
            int type = LivePlayerTencentBase._parseUidType(userId);
            if (type != 0)
                return;

            if (available)
            {
                if (m_proxy.isInMortonCourse)
                {
                    UnityEngine.Debug.LogFormat("OnUserSubStreamAvailable isInDramenixCourse return");
                    return;
                }
                
                (MainVideo as RtcTencentVideoSurface).SetVideoStreamType(TRTCVideoStreamType.TRTCVideoStreamTypeSub);
                MainVideo.SetForUser(uint.Parse(userId),m_proxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA);
                MainVideo.SetEnable(true);
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_MAIN_SCREEN, true);
            }
            else
            {
                (MainVideo as RtcTencentVideoSurface).SetVideoStreamType(TRTCVideoStreamType.TRTCVideoStreamTypeSub);
                MainVideo.SetEnable(false);
                AddNewVideoSurface();
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_MAIN_SCREEN, false);
            }
        }

        public virtual void onUserAudioAvailable(string userId, bool available) 
        {
        }

        public void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height) 
        {
        }

        public void onFirstAudioFrame(string userId) 
        {
        }

        /// <summary>
        /// Fires for the first local frame of any stream type and reports local video as working.
        /// </summary>
        public void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType) 
        {
            VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE, true);
        }

        public void onSendFirstLocalAudioFrame()
        {
        }

        /// <summary>
        /// Local quality is forwarded as its integer value. Each remote entry of type 0 sends its
        /// own teacher network notification, so with several such users the last one sent is the
        /// one that stands.
        /// </summary>
        public void onNetworkQuality(TRTCQualityInfo localQuality, TRTCQualityInfo[] remoteQuality, uint remoteQualityCount)
        {
            VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE, (int)localQuality.quality);
            
            if (remoteQuality != null)
            {
                for (int i = 0; i < remoteQuality.Length; i++)
                {
                    int type = LivePlayerTencentBase._parseUidType(remoteQuality[i].userId);
                    if (type == 0)
                    {
                        VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE, (int)remoteQuality[i].quality);
                    }
                }
            }
        }

        public void onStatistics(TRTCStatistics statis) 
        {
        }
        
        public void onSpeedTestResult(TRTCSpeedTestResult result) 
        {
            UnityEngine.Debug.LogFormat("OnSpeedTestResult {0}", result);
        }

        /// <summary>
        /// Hides every video surface and rebuilds the main one so that nothing stale stays on
        /// screen after the link drops. MainVideo and SubVideo must already exist, while SelfVideo
        /// may be null, which the ?. allows.
        /// </summary>
        public void onConnectionLost() 
        {
            UnityEngine.Debug.LogFormat("OnConnectionLost");
            MainVideo.SetEnable(false);
            AddNewVideoSurface();
            VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_MAIN_SCREEN, false);
            SubVideo.SetEnable(false);
            SelfVideo?.SetEnable(false);
            SetStudentsVideo(false);
        }

        /// <summary>
        /// Reconnection progress is only logged; these handlers do not re-enable the surfaces that
        /// onConnectionLost hid.
        /// </summary>
        public void onTryToReconnect() 
        {
            UnityEngine.Debug.LogFormat("OnTryToReconnect");
        }

        public void onConnectionRecovery() 
        {
            UnityEngine.Debug.LogFormat("OnConnectionRecovery");
        }

        public void onCameraDidReady() 
        {
            UnityEngine.Debug.LogFormat("OnCameraDidReady");
        }

        public void onMicDidReady() 
        {
            UnityEngine.Debug.LogFormat("OnMicDidReady");
        }

        public void onAudioRouteChanged(TRTCAudioRoute newRoute, TRTCAudioRoute oldRoute) 
        {
            UnityEngine.Debug.LogFormat("OnAudioRouteChanged {0} -> {1}", oldRoute, newRoute);
        }
        
        public virtual void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
        }

        /// <summary>
        /// CurSelectDevice indexes used here are 0 for speaker, 1 for camera and 2 for microphone.
        /// Removing the selected device clears that selection. After any change of that type, the
        /// list is re-read and the work flag set to whether at least one device remains, and then a
        /// device update is broadcast.
        /// </summary>
        public void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state)
        {
            UnityEngine.Debug.LogFormat("onDeviceChange {0} {1} {2}", deviceId, type, state);
            if(type == TRTCDeviceType.TXMediaDeviceTypeMic) 
            {
                if (state == TRTCDeviceState.TXMediaDeviceStateRemove) 
                {
                    if(LivePlayerManager.Instance.CurSelectDevice[2] == deviceId)
                        LivePlayerManager.Instance.CurSelectDevice[2] = string.Empty;
                }
                DeviceInfo[] devices = GetMicDevice();
                if(devices.Length == 0)
                    LivePlayerManager.Instance.SelfStudentData.AudioWork = false; 
                else
                    LivePlayerManager.Instance.SelfStudentData.AudioWork = true;
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_DEVICE);
            }
            else if (type == TRTCDeviceType.TXMediaDeviceTypeSpeaker) 
            {
                if (state == TRTCDeviceState.TXMediaDeviceStateRemove) 
                {
                    if(LivePlayerManager.Instance.CurSelectDevice[0] == deviceId)
                        LivePlayerManager.Instance.CurSelectDevice[0] = string.Empty;
                }
                DeviceInfo[] devices = GetSoundDevice();
                if(devices.Length == 0)
                    LivePlayerManager.Instance.SelfStudentData.SoundWork = false; 
                else
                    LivePlayerManager.Instance.SelfStudentData.SoundWork = true;
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_DEVICE);
            }
            else if (type == TRTCDeviceType.TXMediaDeviceTypeCamera) 
            {
                if (state == TRTCDeviceState.TXMediaDeviceStateRemove) 
                {
                    if(LivePlayerManager.Instance.CurSelectDevice[1] == deviceId)
                        LivePlayerManager.Instance.CurSelectDevice[1] = string.Empty;
                }
                DeviceInfo[] devices = GetVideoDevice();
                if(devices.Length == 0)
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = false; 
                else
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = true;
                VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_UPDATE_DEVICE);
            }
        }

        public void onAudioDeviceCaptureVolumeChanged(int volume, bool muted)
        {
        }

        public void onAudioDevicePlayoutVolumeChanged(int volume, bool muted)
        {
        }

        public void onTestMicVolume(int volume)
        {
            // Test levels are multiplied by 2.55 and truncated by the int cast before being
            // broadcast, so 50 becomes 127.
            VeryFacade.Instance.SendNotification(LiveRoomNotify.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME, (int)(volume * 2.55));
        }

        public void onTestSpeakerVolume(int volume)
        {
            UnityEngine.Debug.LogFormat("OnTestSpeakerVolume {0}", volume);
        }

        /// <summary>
        /// Custom command and SEI payloads are not parsed; only their ids, sequence numbers and
        /// sizes are logged.
        /// </summary>
        public void onRecvCustomCmdMsg(string userId, int cmdID, int seq, byte[] message, int messageSize)
        {
            UnityEngine.Debug.LogFormat("OnRecvCustomCmdMsg {0} {1} {2}", userId, cmdID, seq);
        }

        public void onMissCustomCmdMsg(string userId, int cmdID, int errCode, int missed)
        {
            UnityEngine.Debug.LogFormat("OnMissCustomCmdMsg {0} {1} {2} {3}", userId, cmdID, errCode, missed);
        }

        public void onRecvSEIMsg(string userId, byte[] message, uint msgSize)
        {
            UnityEngine.Debug.LogFormat("OnRecvSEIMsg {0} {1}", userId, msgSize);
        }

        /// <summary>
        /// The publishing, transcoding and CDN callbacks only log their codes and messages;
        /// extraInfo is never logged.
        /// </summary>
        public void onStartPublishing(int errCode, string errMsg)
        {
            UnityEngine.Debug.LogFormat("OnStartPublishing {0} {1}", errCode, errMsg);
        }
        
        public void onStopPublishing(int errCode, string errMsg)
        {
            UnityEngine.Debug.LogFormat("OnStopPublishing {0} {1}", errCode, errMsg);
        }

        public void onSetMixTranscodingConfig(int errCode, string errMsg)
        {
            UnityEngine.Debug.LogFormat("OnSetMixTranscodingConfig {0} {1}", errCode, errMsg);
        }

        public void onStartPublishMediaStream(string taskID, int code, string message, string extraInfo) {
            UnityEngine.Debug.LogFormat("OnStartPublishMediaStream {0} {1} {2}", taskID, code, message);
        }
        public void onUpdatePublishMediaStream(string taskID, int code, string message, string extraInfo) {
            UnityEngine.Debug.LogFormat("OnUpdatePublishMediaStream {0} {1} {2}", taskID, code, message);
        }
        public void onStopPublishMediaStream(string taskID, int code, string message, string extraInfo) {
            UnityEngine.Debug.LogFormat("OnStopPublishMediaStream {0} {1} {2}", taskID, code, message);
        }
        
        public void onCdnStreamStateChanged(string cdnURL, int status, int code, string message, string extraInfo) {
            UnityEngine.Debug.LogFormat("OnCdnStreamStateChanged {0} {1} {2}", cdnURL, status, code);
        }
        
        /// <summary>
        /// Screen-capture lifecycle events are only logged here.
        /// </summary>
        public void onScreenCaptureStarted() {
            UnityEngine.Debug.LogFormat("OnScreenCaptureStarted");
        }
        
        public void onScreenCapturePaused(int reason) {
            UnityEngine.Debug.LogFormat("OnScreenCapturePaused {0}", reason);
        }
        
        public void onScreenCaptureResumed(int reason) {
            UnityEngine.Debug.LogFormat("OnScreenCaptureResumed {0}", reason);
        }
        
        public void onScreenCaptureStoped(int reason) {
            UnityEngine.Debug.LogFormat("OnScreenCaptureStoped {0}", reason);
        }
        
        /// <summary>
        /// Snapshot data is received and discarded.
        /// </summary>
        public void onSnapshotComplete(string userId, TRTCVideoStreamType type, byte[] data, uint length, uint width, uint height, TRTCVideoPixelFormat format) 
        {
       
        }
    }
}
