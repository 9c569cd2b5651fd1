/*
 * Receive-only Tencent TRTC player for the large-class mode. Init registers this object as a
 * callback on the shared TRTC engine. JoinLiveRoom sets up volume evaluation, the encoder and
 * stream reception, then enters the room as audience. The TRTC callbacks turn teacher and media
 * events into LivePlayerManager calls and facade notifications. Remote users are told apart by
 * _parseUidType, and only type 0 is handled as the teacher. Automatic stream reception is off, so
 * the teacher's audio and video arrive only after onRemoteUserEnterRoom unmutes them, and
 * JoinLiveRoom and ExitLiveRoom do nothing until Init has succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using Cysharp.Threading.Tasks;
using Agora.Rtc;
using trtc;
using MVC = VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LivePlayerTencentBigClass : LivePlayerTencentBase
    {
        public override void Init()
        {
            // Once Inited is true, further calls return at once; a failed attempt leaves Inited
            // false, so a later call tries again.
            if (Inited) return;
            try
            {
                Debug.Log("LivePlayerTencentBigClass Init");
                
                m_proxy = MVC.VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
                m_rtcEngine = ITRTCCloud.getTRTCShareInstance();
                // Registers this instance on the shared engine so the on... overrides below
                // receive its events; base.Init runs only after the engine and callback are set.
                m_rtcEngine.addCallback(this);
                base.Init();
                // Inited becomes true only after every step above returned without throwing.
                Inited = true;
                Debug.Log("LivePlayerTencentBigClass Init Success");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerTencentBigClass Init Error {0}", new object[] { e.ToString() });
                // Exceptions from the proxy lookup, the engine or base.Init are only logged, so
                // callers learn of failure through Inited, not through a throw.
                Inited = false;
            }
        }

        /// <summary>
        /// 设置 视频渲染对象
        /// </summary>
        /// <param name="_self"></param>
        /// <param name="_students"></param>
        public override void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
            
        }

        /// <summary>
        /// 添加新的视频渲染对象在该位置上
        /// </summary>
        /// <param name="_index"></param>
        public override void AddNewStudentVideoSurface(int _index)
        {
            
        }
        public override void SetStudentForUser(int _index, uint _uid, string _channel)
        {
            
        }
       

        /// <summary>
        /// 进入RTC视频会话
        /// </summary>
        /// <param name="_channelId">频道Id</param>
        /// <param name="_id">用户Id</param>
        public override void JoinLiveRoom(string _channelId, uint _id)
        {
            // Does nothing before a successful Init.
            if (!Inited) return;

            TRTCAudioVolumeEvaluateParams audioParams = new TRTCAudioVolumeEvaluateParams();
            // Volume reports arrive every 800 ms, and onUserVoiceVolume adds 0.8 of speaking time
            // per qualifying report to match.
            audioParams.interval = 800;
            audioParams.enableVadDetection = false;
            m_rtcEngine.enableAudioVolumeEvaluation(true, audioParams);
           
            TRTCParams trtcParams = new TRTCParams();
            // RtcAppKey must be a decimal number that fits in a uint; otherwise uint.Parse throws
            // out of this method before the room is entered.
            trtcParams.sdkAppId = uint.Parse(m_proxy.RtcAppKey);
            trtcParams.userId = _id.ToString();
            trtcParams.userSig = m_proxy.RtcToken;
            trtcParams.strRoomId = _channelId;
            // Audience role, so this client only receives; the Special player joins as anchor
            // instead.
            trtcParams.role = TRTCRoleType.TRTCRoleAudience;
            
            TRTCVideoEncParam TRTCVideoEncParamData = new TRTCVideoEncParam();
            TRTCVideoEncParamData.videoResolution = TRTCVideoResolution.TRTCVideoResolution_320_180;   // 分辨率 320 * 180
            TRTCVideoEncParamData.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;     // 横屏 如果是竖屏 Landscape->Portrait
            TRTCVideoEncParamData.videoFps = 15;    // 帧率 15
            TRTCVideoEncParamData.videoBitrate = 400;   // 码率 400kbps
            m_rtcEngine.setVideoEncoderParam (ref TRTCVideoEncParamData);
            
            //如果 isAutoRecv == false，那么 muteRemoteVideoStream / muteRemoteAudioStream 将失效
            m_rtcEngine.setDefaultStreamRecvMode(false, false);

            // On iPhone only, private audio-session settings are passed as JSON before enterRoom
            // is called.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_rtcEngine.callExperimentalAPI("{\"api\":\"setPrivateConfig\",\"params\":{\"configs\":[{\"key\":\"Liteav.Audio.iOS.disable.releasing.audio.focus.on.release.audio.unit\",\"default\":\"0\",\"value\":\"1\"},{\"key\":\"Liteav.Audio.iOS.disable.audio.session.category.option.default.to.speaker\",\"default\":\"0\",\"value\":\"1\"},{\"key\":\"Liteav.Audio.iOS.disable.restore.audio.session.category.on.stop\",\"default\":\"0\",\"value\":\"2\"}]}}");
            }

            m_rtcEngine.enterRoom(ref trtcParams, TRTCAppScene.TRTCAppSceneLIVE);
            // This latency-level request is sent only after enterRoom has been requested; the
            // Special player never sends it.
            m_rtcEngine.callExperimentalAPI("{\"api\":\"setAudienceLatencyLevel\",\"params\":{\"latencyLevel\":2}}");

            UnityEngine.Debug.LogFormat("JoinLiveRoom {0} {1}",
      _channelId , _id);
        }

        public override void ExitLiveRoom()
        {
            // Does nothing before Init. MainVideo and SubVideo may be null, so every surface call
            // below is null-conditional, and each surface is disabled before it is destroyed.
            if (!Inited) return;
            m_rtcEngine.exitRoom();
            
            MainVideo?.SetEnable(false);
            SubVideo?.SetEnable(false);
            
            MainVideo?.Destroy();
            SubVideo?.Destroy();
        }

        /// 加入频道成功回调
        /// - result > 0: 入房消耗的时间，单位毫秒
        /// - result < 0: 入房失败，错误码
        public override void onEnterRoom(int result)
        {
            UnityEngine.Debug.LogFormat("OnJoinChannelSuccess {0}" , result);

            // SelfUid is copied from the manager before the result check, so it is set even when
            // entering failed.
            SelfUid = LivePlayerManager.Instance.SelfStudentData.Uid;
            // A negative result is an error code, and only success reaches the manager.
            if (result < 0) return;
            LivePlayerManager.Instance.OnJoinChannelSuccess();
        }

        /// 远端用户成功加入当前频道的回调
        public override void onRemoteUserEnterRoom(string userId)
        {
            // Only uid type 0 is handled, as the teacher; any other remote user entering is
            // ignored by this player.
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 Remote user joined {0}" , userId);
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 0);
                uint id = uint.Parse(userId);
                // JoinLiveRoom turned auto-receive off, so the teacher's streams are received only
                // after these explicit unmutes.
                MuteRemoteVideoStream(id, false);
                MuteRemoteAudioStream(id, false);
                LivePlayerManager.Instance.OnTeacherJoined(m_proxy.CurLiveClassInfo.liveId , id);

                // The screen-share id is the teacher id with its first digit replaced by 2; for
                // example, "1000123" gives 2000123. A non-numeric id makes uint.Parse throw.
                ScreenCaptureId = uint.Parse("2" + userId.Substring(1));
                UnityEngine.Debug.LogFormat("老师 screenCaptureId {0}" , ScreenCaptureId);
                LivePlayerManager.Instance.OnTeacherScreenCaptureJoined(ScreenCaptureId);

                // The teacher is marked muted, and the UI is told so, until onUserAudioAvailable
                // reports audio.
                LivePlayerManager.Instance.TeacherData.AudioMute = true;
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_MIC_STATE, true);
            }
        }

        /// 对方离开当前频道回调
        public override void onRemoteUserLeaveRoom(string userId, int reason)
        {
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 OnUserOffline {0}" , userId);

                // MainVideo and SubVideo are used without null checks here, so both must exist
                // when the teacher leaves. The main surface is disabled and AddNewVideoSurface is
                // called before the main screen is reported off.
                MainVideo.SetEnable(false);
                AddNewVideoSurface();
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MAIN_SCREEN, false);

                SubVideo.SetEnable(false);
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 1);
            }
            else
            {
                // Among non-teacher users, only a _parseStudentUid result of 4 is handled. It is
                // reported to AppProxy and sent as an MP4-offline notification carrying the
                // numeric id.
                if (LivePlayerTencentBase._parseStudentUid(userId) == 4)
                {
                    UnityEngine.Debug.LogFormat("素材 OnUserOffline {0} {1}" , userId , reason);
                    uint id = uint.Parse(userId);
                    (MVC.VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy).OnMp4Offline(id);
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MP4_OFFLINE , id);
                }
            }
        }

        /// 远端用户视频是否可用的回调
        /// `userId`:Indicates the ID of the user whose 视频流 had changed.
        public override void onUserVideoAvailable(string userId, bool available)
        {
            // Only the teacher's camera is acted on. When it becomes available, SubVideo is bound
            // to the teacher's id in the current live channel before it is enabled.
            if (available)
            {
                var uid_type = LivePlayerTencentBase._parseUidType(userId);
                if (uid_type == 0)
                {
                    UnityEngine.Debug.LogFormat("老师VideoStateStarting {0}" , userId);
                    SubVideo.SetForUser(uint.Parse(userId), m_proxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                    SubVideo.SetEnable(true);
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_CAMERA, true);
                }
            }
            else
            {
                var uid_type = LivePlayerTencentBase._parseUidType(userId);
                if (uid_type == 0)
                {
                    UnityEngine.Debug.LogFormat("老师VideoStateStopped {0}" , userId);
                    SubVideo.SetEnable(false);
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_CAMERA, false);
                }
            }
        }

        /// 是否有用户启用音频上行功能。
        public override void onUserAudioAvailable(string userId, bool available)
        {
            // available is inverted into the mute flag: audio present means AudioMute is false,
            // and the notification carries the same inverted value.
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 OnUserMuteAudio {0} {1}" , available , userId);
                LivePlayerManager.Instance.TeacherData.AudioMute = !available;
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_MIC_STATE, !available);
            }
        }

        public override void onUserVoiceVolume(trtc.TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            // A null array is ignored, and the loop runs over Length rather than userVolumesCount.
            if (userVolumes != null) {
                for (int i = 0; i < userVolumes.Length; i ++) {
                    // An empty userId marks the local user's entry; remote entries are not handled
                    // by this player.
                    if (string.IsNullOrEmpty(userVolumes[i].userId)) {
                        // Volume is multiplied by 2.55 and truncated; for example, 51 becomes 130.
                        MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME, (int)(userVolumes[i].volume * 2.55));

                        // Speaking time counts only while the local volume is at least 51 and the
                        // student is neither muted nor locked.
                        if (userVolumes[i].volume >= 51 && !LivePlayerManager.Instance.SelfStudentData.AudioMute && !LivePlayerManager.Instance.SelfStudentData.AudioLock)
                        {
                            // 本地采集时，发送过来的就是整数,线下测试有时候总和超过了100，这里做下切换
                            if (LivePlayerManager.Instance.LiveReport != null)
                            {
                                // Each qualifying 800 ms report adds 0.8, so ten reports in a row
                                // add 8 to SpeakTime. DragSpeakTime grows the same way, but only
                                // while IsShowInDrag is set.
                                LivePlayerManager.Instance.LiveReport.SpeakTime += 0.8f;
                                if(LivePlayerManager.Instance.SelfStudentData.IsShowInDrag) LivePlayerManager.Instance.LiveReport.DragSpeakTime += 0.8f;
                            }
                        }
                    }
                }
            }
        }
    }
}
