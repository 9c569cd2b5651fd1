/*
 * Tencent TRTC player for the special mode, where the local client joins as anchor and every
 * remote stream is received automatically. Init registers this object on the shared engine.
 * SetStudentVideoSurface then builds one RtcTencentVideoSurface per student GLoader, index-aligned
 * in m_student_videos, which AddNewStudentVideoSurface and SetStudentForUser address by index. The
 * TRTC callbacks treat uid type 0 as the teacher and any other remote user as a student. They
 * update LivePlayerManager data, the current page's student surfaces and facade notifications.
 * ExitLiveRoom tears down every surface and empties the student list, so the surfaces must be set
 * again before the next room.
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
    public class LivePlayerTencentSpecial : LivePlayerTencentBase
    {
        public override void Init()
        {
            // After a successful Init, repeat calls return at once; a failed attempt leaves Inited
            // false, so the next call tries again.
            if (Inited) return;
            try
            {
                Debug.Log("LivePlayerTencentSpecial Init");
                
                m_proxy = MVC.VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
                m_rtcEngine = ITRTCCloud.getTRTCShareInstance();
                // This object receives the shared engine's callbacks; base.Init runs only after
                // the engine and callback are set.
                m_rtcEngine.addCallback(this);
                base.Init();
                Inited = true;
                Debug.Log("LivePlayerTencentSpecial Init Success");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerTencentSpecial Init Error {0}", new object[] { e.ToString() });
                // Exceptions are only logged, so callers find out about failure through Inited.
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
            // Surfaces are built only after Init has succeeded.
            if (!Inited) return;
            // A null _self keeps any previously set self loader and surface.
            if(_self != null)
            {
                m_self_loader = _self;
                m_self_video = new RtcTencentVideoSurface();
                m_self_video.SetFGUILoader(m_self_loader);
            }
            // The student list is rebuilt from scratch with one surface per loader in the same
            // order, so slot i of m_student_videos renders into _students[i]. _students must not
            // be null.
            m_students_loader = _students;
            m_student_videos.Clear();
            for (var i = 0; i < _students.Count; i ++)
            {
                RtcTencentVideoSurface view = new RtcTencentVideoSurface();
                view.SetFGUILoader(_students[i]);
                m_student_videos.Add(view);
            }
        }

        /// <summary>
        /// 添加新的视频渲染对象在该位置上
        /// </summary>
        /// <param name="_index"></param>
        public override void AddNewStudentVideoSurface(int _index)
        {
            // _index must be a valid slot in both lists. That holds only after
            // SetStudentVideoSurface and before ExitLiveRoom clears them. The old surface is
            // destroyed and the loader url cleared before a fresh surface takes over the same
            // loader.
            m_student_videos[_index].Destroy();
            GLoader _student = m_students_loader[_index];
            _student.url = string.Empty;

            m_student_videos[_index] = new RtcTencentVideoSurface();
            m_student_videos[_index].SetFGUILoader(_student);
        }
        public override void SetStudentForUser(int _index, uint _uid, string _channel)
        {
            // Binds the existing slot to the remote user in _channel and shows it; the slot must
            // already exist.
            m_student_videos[_index].SetForUser(_uid, _channel, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
            m_student_videos[_index].SetEnable(true);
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
            // Reports every 800 ms pair with the 0.8 that onUserVoiceVolume adds per qualifying
            // report.
            audioParams.interval = 800;
            audioParams.enableVadDetection = false;
            m_rtcEngine.enableAudioVolumeEvaluation(true, audioParams);
           
            TRTCParams trtcParams = new TRTCParams();
            // RtcAppKey must parse as a uint, or uint.Parse throws before enterRoom is reached.
            trtcParams.sdkAppId = uint.Parse(m_proxy.RtcAppKey);
            trtcParams.userId = _id.ToString();
            trtcParams.userSig = m_proxy.RtcToken;
            trtcParams.strRoomId = _channelId;
            trtcParams.role = TRTCRoleType.TRTCRoleAnchor; // 采用视频编码的方式进行视频数据采集，需要设置 TRTCParams.role 为 anchor，但不需要调用 startLocalVideo 打开摄像头采集（参考文档）
            
            UnityEngine.Debug.LogFormat("RtcAppKey {0}",
                m_proxy.RtcAppKey);

            TRTCVideoEncParam TRTCVideoEncParamData = new TRTCVideoEncParam();
            TRTCVideoEncParamData.videoResolution = TRTCVideoResolution.TRTCVideoResolution_320_180;   // 分辨率 320 * 180
            TRTCVideoEncParamData.resMode = TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape;     // 横屏 如果是竖屏 Landscape->Portrait
            TRTCVideoEncParamData.videoFps = 15;    // 帧率 15
            TRTCVideoEncParamData.videoBitrate = 400;   // 码率 400kbps
            m_rtcEngine.setVideoEncoderParam (ref TRTCVideoEncParamData);
            
            //如果 isAutoRecv == false，那么 muteRemoteVideoStream / muteRemoteAudioStream 将失效
            m_rtcEngine.setDefaultStreamRecvMode(true, true);

            // On iPhone only, private audio-session settings are passed as JSON before the room is
            // entered.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_rtcEngine.callExperimentalAPI("{\"api\":\"setPrivateConfig\",\"params\":{\"configs\":[{\"key\":\"Liteav.Audio.iOS.disable.releasing.audio.focus.on.release.audio.unit\",\"default\":\"0\",\"value\":\"1\"},{\"key\":\"Liteav.Audio.iOS.disable.audio.session.category.option.default.to.speaker\",\"default\":\"0\",\"value\":\"1\"},{\"key\":\"Liteav.Audio.iOS.disable.restore.audio.session.category.on.stop\",\"default\":\"0\",\"value\":\"2\"}]}}");
            }
            // Unlike the big-class player, no latency-level request follows enterRoom.
            m_rtcEngine.enterRoom(ref trtcParams, TRTCAppScene.TRTCAppSceneLIVE);

            UnityEngine.Debug.LogFormat("JoinLiveRoom {0} {1}",
      _channelId , _id);
        }

        public override void ExitLiveRoom()
        {
            // Nothing to undo before Init. The three main surfaces may be null, so their calls are
            // null-conditional.
            if (!Inited) return;
            m_rtcEngine.exitRoom();
            
            MainVideo?.SetEnable(false);
            SubVideo?.SetEnable(false);
            SelfVideo?.SetEnable(false);
            
            MainVideo?.Destroy();
            SubVideo?.Destroy();
            SelfVideo?.Destroy();
            // Every student surface is disabled and destroyed, then the list is emptied.
            // Index-based calls then fail until SetStudentVideoSurface runs again.
            for (int i = 0; i < m_student_videos.Count; i ++)
            {
                m_student_videos[i].SetEnable(false);
                m_student_videos[i].Destroy();
            }
            m_student_videos.Clear();
        }

        /// 加入频道成功回调
        /// - result > 0: 入房消耗的时间，单位毫秒
        /// - result < 0: 入房失败，错误码
        public override void onEnterRoom(int result)
        {
            UnityEngine.Debug.LogFormat("OnJoinChannelSuccess {0}" , result);
            // Failure codes are negative and return before SelfUid is set, so on failure SelfUid
            // keeps its earlier value.
            if (result < 0) return;

            SelfUid = LivePlayerManager.Instance.SelfStudentData.Uid;
            // The local student is reported as joined under the current live id.
            LivePlayerManager.Instance.OnStudentJoined(LivePlayerManager.Instance.CurLiveClassInfo.liveId , SelfUid);
        }

        /// <summary>远端用户成功加入当前频道的回调以及离开当前频道回调
        /// </summary>
        public override void onRemoteUserEnterRoom(string userId)
        {
            // uid type 0 is handled as the teacher; any other remote user is reported to the
            // manager as a student joining, with its numeric id.
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 Remote user joined {0}" , userId);
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 0);
                uint id = uint.Parse(userId);
                LivePlayerManager.Instance.OnTeacherJoined(m_proxy.CurLiveClassInfo.liveId , id);

                // The screen-share id swaps the first digit of the teacher id for 2; for example,
                // "1000123" gives 2000123.
                ScreenCaptureId = uint.Parse("2" + userId.Substring(1));
                UnityEngine.Debug.LogFormat("老师 screenCaptureId {0}" , ScreenCaptureId);
                LivePlayerManager.Instance.OnTeacherScreenCaptureJoined(ScreenCaptureId);

                // The teacher starts as muted until onUserAudioAvailable says otherwise; unlike
                // the big-class player, no mic-state notification is sent here.
                LivePlayerManager.Instance.TeacherData.AudioMute = true;
            }
            else
            {
                // userId must be numeric, or uint.Parse throws inside the callback.
                uint id = uint.Parse(userId);
                LivePlayerManager.Instance.OnStudentJoined(m_proxy.CurLiveClassInfo.liveId , id);
            }
        }
        public override void onRemoteUserLeaveRoom(string userId, int reason) 
        {
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 OnUserOffline {0}" , userId);

                // MainVideo and SubVideo are used without null checks, so both must exist when the
                // teacher leaves.
                MainVideo.SetEnable(false);
                AddNewVideoSurface();
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_MAIN_SCREEN, false);

                SubVideo.SetEnable(false);
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_STATE, 1);
            }
            else
            {
                // A student leaving is reported both to the manager and as a notification carrying
                // its id.
                uint id = uint.Parse(userId);
                LivePlayerManager.Instance.OnStudentOffline(id);
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE, id);
            }
        }

        /// 远端用户视频是否可用的回调
        /// `userId`:Indicates the ID of the user whose 视频流 had changed.
        public override void onUserVideoAvailable(string userId, bool available)
        {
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
                else
                {
                    uint id = uint.Parse(userId);
                    // The camera-play notification is sent for every student, including one not on
                    // the current page.
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_STUDENT_CAMERA_PLAY, new object[]{id, m_proxy.CurLiveClassInfo.liveId});

                    // A surface is touched only when the student's page index falls inside the
                    // current list of student surfaces.
                    var index = LivePlayerManager.Instance.GetStudentInCurPageIndex(id);
                    if (index < StudentVideos.Count)
                    {
                        var view = StudentVideos[index];
                        // A slot bound to another user is replaced first. view is then read again,
                        // because the old reference points at the destroyed surface.
                        if (view.Uid != id)
                        {
                            AddNewStudentVideoSurface(index);
                            view = StudentVideos[index];
                        }
                        view.SetForUser(id, m_proxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE); 
                        view.SetEnable(true);
                    }
                    // When the manager knows this id, the student's VideoMute flag follows
                    // availability.
                    LiveStudentData student = LivePlayerManager.Instance.GetStudentDataBySdkId(id);
                    if (student != null)
                    {
                        student.VideoMute = false;
                    }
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
                else
                {
                    uint id = uint.Parse(userId);
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_STUDENT_CAMERA_STOP, id);

                    // When video stops, the page slot is only disabled, not destroyed or replaced.
                    var index = LivePlayerManager.Instance.GetStudentInCurPageIndex(id);
                    if (index < StudentVideos.Count)
                    {
                        var view = StudentVideos[index];
                        view.SetEnable(false);
                    }

                    LiveStudentData student = LivePlayerManager.Instance.GetStudentDataBySdkId(id);
                    if (student != null)
                    {
                        student.VideoMute = true;
                    }
                }
            }
        }

        /// 是否有用户启用音频上行功能。
        public override void onUserAudioAvailable(string userId, bool available)
        {
            int uid_type = LivePlayerTencentBase._parseUidType(userId);
            if (uid_type == 0)
            {
                UnityEngine.Debug.LogFormat("老师 OnUserMuteAudio {0} {1}" , !available , userId);
                // available is inverted into AudioMute for the teacher here and for students
                // below.
                LivePlayerManager.Instance.TeacherData.AudioMute = !available;
                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_TEACHER_MIC_STATE, !available);
            }
            else
            {
                uint id = uint.Parse(userId);

                // Students the manager does not know by this id are skipped, and no notification
                // is sent for them.
                LiveStudentData student = LivePlayerManager.Instance.GetStudentDataBySdkId(id);
                if (student != null)
                {
                    UnityEngine.Debug.LogFormat("学生 OnUserMuteAudio {0} {1} {2}" , id, student.Name, !available);

                    student.AudioMute = !available;
                    MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_UPDATE_STUDENT, student);
                }
            }
        }

        public override void onUserVoiceVolume(trtc.TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            // A null array is ignored, and iteration uses Length rather than userVolumesCount.
            if (userVolumes != null) {
                for (int i = 0; i < userVolumes.Length; i ++) {
                    if (string.IsNullOrEmpty(userVolumes[i].userId)) {
                        // Local volume is multiplied by 2.55 and truncated; for example, 51, the
                        // speaking threshold below, becomes 130.
                        MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME, (int)(userVolumes[i].volume * 2.55));

                        // Same speaking-time rule as the big class: at least 51 local volume, not
                        // muted or locked, 0.8 s per 800 ms callback.
                        if (userVolumes[i].volume >= 51 && !LivePlayerManager.Instance.SelfStudentData.AudioMute && !LivePlayerManager.Instance.SelfStudentData.AudioLock)
                        {
                            // 本地采集时，发送过来的就是整数,线下测试有时候总和超过了100，这里做下切换
                            if (LivePlayerManager.Instance.LiveReport != null)
                            {
                                // Ten qualifying reports in a row add 8 to SpeakTime.
                                LivePlayerManager.Instance.LiveReport.SpeakTime += 0.8f;
                                if(LivePlayerManager.Instance.SelfStudentData.IsShowInDrag) LivePlayerManager.Instance.LiveReport.DragSpeakTime += 0.8f;
                            }
                        }
                    } else {
                        int uid_type = LivePlayerTencentBase._parseUidType(userVolumes[i].userId);
                        // Teacher volume is ignored; a student's volume is forwarded only when
                        // that student is on the current page.
                        if (uid_type == 0)
                        {
                        }
                        else
                        {
                            uint id = uint.Parse(userVolumes[i].userId);
                            var index = LivePlayerManager.Instance.GetStudentInCurPageIndex(id);
                            if (index < StudentVideos.Count)
                            {
                                // The entry reuses the Agora volume type: the student id, the same
                                // 2.55 scaling (50 becomes 127) and zeros for the other two
                                // fields.
                                Agora.Rtc.AudioVolumeInfo audioVolumeInfo = new Agora.Rtc.AudioVolumeInfo(id, (uint)(userVolumes[i].volume * 2.55), 0, 0);
                                MVC.VeryFacade.Instance.SendNotification(LivePlayerManager.EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME, audioVolumeInfo);
                            }
                        }
                    }
                }
            }
        }
    }
}
