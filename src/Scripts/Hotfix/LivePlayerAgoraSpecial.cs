/*
 * Wraps an Agora IRtcEngineEx as an ILivePlayer for a live classroom. Init creates and configures
 * the engine and registers the nested UserEventHandler, and many of the public methods return
 * early while Inited is false. Engine callbacks pass through UserEventHandler, which sorts each
 * remote uid into teacher or student by its leading decimal digit. It binds or unbinds the
 * FairyGUI-backed video surfaces held by the player, updates LivePlayerManager state and report
 * figures, and broadcasts VeryFacade notifications. A second connection, kept in SubLiveRoomRc,
 * can publish the camera apart from the main channel. UnInit removes the sticker effect, leaves
 * both channels and disposes the engine.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Agora.Rtc;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The callbacks that touch MainVideo, SubVideo and MainLoader dereference them directly. The
    /// expected order is therefore Init, then SetVideoSurface and SetStudentVideoSurface, then a
    /// join; ExitLiveRoom tears the surfaces down and UnInit releases the engine.
    /// </summary>
    public class LivePlayerAgoraSpecial : ILivePlayer
    {
        /// <summary>
        /// The same effect id is used to add the sticker in SetVideoEffectObj and to remove it
        /// there and in UnInit, so every removal targets the effect that AddOrUpdateVideoEffect
        /// installed.
        /// </summary>
        private const uint VIDEO_EFFECT_STICKER = 8;
        /// <summary>
        /// Return code from AddOrUpdateVideoEffect that SetVideoEffectObj maps to the hint asking
        /// the user to switch the camera on.
        /// </summary>
        private const int VIDEO_EFFECT_OPEN_CAMERA_FAILED = -1;
        /// <summary>
        /// Also assigned locally when no effect object could be created, so that case shows the
        /// same unsupported-device hint as an engine result with this code.
        /// </summary>
        private const int VIDEO_EFFECT_UNSUPPORTED = -4;

        #region private
        /// <summary>
        /// Created by Init and set to null by UnInit. Methods without an Inited check dereference
        /// it directly, so they must not run before Init.
        /// </summary>
        private IRtcEngineEx m_rtcEngine;
        /// <summary>
        /// Component on the main loader's GameObject; AddNewVideoSurface replaces it with a new
        /// component, so holders of the old reference must reread MainVideo.
        /// </summary>
        private VideoSurface m_main_video;
        private VideoSurface m_sub_video;
        /// <summary>
        /// Stays null until SetStudentVideoSurface receives a non-null self loader, which is why
        /// callers reach it through null-conditional calls.
        /// </summary>
        private VideoSurface m_self_video;
        private GLoader m_main_loader;
        /// <summary>
        /// Parallel to m_students_loader, so slot i renders into loader i. It is rebuilt by
        /// SetStudentVideoSurface and emptied by ExitLiveRoom, and callbacks index it by a
        /// student's position on the current page.
        /// </summary>
        private List<RtcVideoSurface> m_student_videos = new List<RtcVideoSurface>();
        private List<GLoader> m_students_loader;

        /// <summary>
        /// Kept so ExitLiveRoom can clear the self loader's texture after destroying the self
        /// surface.
        /// </summary>
        private GLoader m_self_loader;

        /// <summary>
        /// Created lazily on the first non-empty sticker request and kept until UnInit destroys it;
        /// clearing the sticker only removes the effect from this object.
        /// </summary>
        private IVideoEffectObject m_video_effect_obj = null;
        #endregion
        public VideoSurface MainVideo
        {
            get { return m_main_video; }
        }
        public GLoader MainLoader
        {
            get { return m_main_loader; }
        }
        public VideoSurface SubVideo
        {
            get { return m_sub_video; }
        }
        public VideoSurface SelfVideo
        {
            get { return m_self_video; }
        }
        public List<RtcVideoSurface> StudentVideos
        {
            get { return m_student_videos; }
        }
        /// <summary>
        /// True only after Initialize returned 0 and the handler was registered; UnInit and any
        /// Init failure set it back to false.
        /// </summary>
        public bool Inited { get; set; }
        /// <summary>
        /// Local uid on a channel whose id starts with rc, recorded in OnJoinChannelSuccess.
        /// OnUserMuteAudio compares against it to spot the local student's own mute changes.
        /// </summary>
        public uint SelfUid;

        /// <summary>
        /// Secondary connection while it is joined, null otherwise. JoinLiveRoomSub and
        /// LeaveLiveRoomSub pair on it, and UnInit leaves it if it is still set.
        /// </summary>
        public RtcConnection SubLiveRoomRc;
        /// <summary>
        /// One instance handles callbacks for the main and the secondary connection. Most handlers
        /// first drop events from channels starting with sc, then route by the uid classes from
        /// _parseUidType and _parseUid.
        /// </summary>
        internal class UserEventHandler : IRtcEngineEventHandler{
            private readonly LivePlayerAgoraSpecial player;

            internal UserEventHandler(LivePlayerAgoraSpecial _player)
            {
                player = _player;
            }

            public override void OnError(int err, string msg)
            {
                // Codes 1011 and 1012 clear AudioWork and code 1501 clears VideoWork. Each then
                // asks the UI to refresh device state; every other code is only logged.
                if (err == 1011 || err == 1012)
                {
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} 录音设备不可用",err);
                    //fix:如果是在ipad上避免提示
                    if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                        return;

                    LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }else if (err == 1501)
                {
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} 摄像头设备不可用",err);
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                else
                {
                    Debug.LogErrorFormat("LivePlayerAgora OnError {0} {1}", err, msg);
                }
            }

            /// <summary>
            /// Camera and record-audio permission errors clear the same work flags as the device
            /// errors in OnError. Other permission types go straight to the base handler.
            /// </summary>
            public override void OnPermissionError(PERMISSION_TYPE permissionType)
            {
                if (permissionType == PERMISSION_TYPE.CAMERA)
                {
                    Debug.LogError("LivePlayerAgora OnPermissionError 摄像头权限不可用");
                    LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }else if (permissionType == PERMISSION_TYPE.RECORD_AUDIO)
                {
                    Debug.LogError("LivePlayerAgora OnPermissionError 麦克风权限不可用");
                    LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                base.OnPermissionError(permissionType);
            }
            /// <summary>
            /// Routes by channel-id prefix. For an rc channel the local uid is stored in SelfUid
            /// and registered through OnStudentJoined, for an sc channel it goes to
            /// OnStudentJoinedSub, and any other prefix is only logged.
            /// </summary>
            public override void OnJoinChannelSuccess(RtcConnection connection, int elapsed)
            {
                Debug.LogFormat("OnJoinChannelSuccess {0} {1}", connection.channelId, connection.localUid);
                if (connection.channelId.StartsWith("rc"))
                {
                    player.SelfUid = connection.localUid;
                    LivePlayerManager.Instance.OnStudentJoined(connection.channelId, connection.localUid);
                }else if (connection.channelId.StartsWith("sc"))
                {
                    LivePlayerManager.Instance.OnStudentJoinedSub(connection.channelId, connection.localUid);
                }
            }

            /// <summary>
            /// Reads only the first decimal digit of the uid and masks it with 0x64. Of that mask
            /// only the bit worth 4 can overlap a single digit, so leading digits 4 to 7 give 4 and
            /// digits 0 to 3, 8 and 9 give 0. Example: uid 2xxx gives 2 &amp; 0x64 = 0, which every
            /// caller treats as teacher type; uid 5xxx gives 4, a student. uid 0 becomes "0" and
            /// also gives 0.
            /// </summary>
            private int _parseUidType(uint _id)
            {
                string str = _id.ToString();
                string n_str = str.Substring(0, 1);
                int n = int.Parse(n_str);
                n = n & 0x64;
                return n;
            }

            /// <summary>
            /// Masks the same leading digit with 0xB, which keeps the bits worth 1, 2 and 8. Digits
            /// 1 and 5 give 1, digits 2 and 6 give 2, digits 3 and 7 give 3, digits 0 and 4 give 0,
            /// and 8 and 9 pass through unchanged. For teacher-type uids (leading 0 to 3, 8 or 9)
            /// the result therefore equals the digit itself.
            /// </summary>
            private int _parseUid(uint _id)
            {
                string str = _id.ToString();
                string n_str = str.Substring(0, 1);
                int n = int.Parse(n_str);
                n = n & 0xB;
                return n;
            }

            /// <summary>
            /// Every teacher-type uid sends the teacher-state notification with 0. Only sub-type 1
            /// then reaches OnTeacherJoined and sub-type 2 reaches OnTeacherScreenCaptureJoined;
            /// other sub-types stop after the notification, and any non-teacher uid is reported as
            /// a joining student.
            /// </summary>
            public override void OnUserJoined(RtcConnection connection, uint uid, int elapsed)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;

                int type_id = _parseUidType(uid);
                if (type_id == 0)
                {
                    Debug.LogFormat("老师 Remote user joined {0} {1} {2}", connection, uid, _parseUid(uid));
                    var puid = _parseUid(uid);
                    // State 0 is sent on join; OnUserOffline sends 1 for the same notification.
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_STATE", 0);
                    if (puid == 1)
                    {
                        LivePlayerManager.Instance.OnTeacherJoined(connection.channelId, uid);
                    }else if (puid == 2)
                    {
                        LivePlayerManager.Instance.OnTeacherScreenCaptureJoined(uid);
                    }
                }else
                {
                    LivePlayerManager.Instance.OnStudentJoined(connection.channelId, uid);
                }
            }

            /// <summary>
            /// Only the quit and dropped reasons count as leaving; any other offline reason leaves
            /// the UI unchanged.
            /// </summary>
            public override void OnUserOffline(RtcConnection connection, uint uid, USER_OFFLINE_REASON_TYPE reason)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;
                    
                if (reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_QUIT || reason == USER_OFFLINE_REASON_TYPE.USER_OFFLINE_DROPPED)
                {
                    var type_id = _parseUidType(uid);
                    if (type_id == 0)
                    {
                        Debug.LogFormat("老师 OnUserOffline {0} {1} {2}", connection, uid, reason);
                        // Any teacher-type uid going offline clears both the main and the sub
                        // video, whatever its sub-type. The main surface is replaced through
                        // AddNewVideoSurface, which also clears the main loader's url.
                        player.MainVideo.SetEnable(false);
                        player.AddNewVideoSurface();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);
                        player.SubVideo.SetEnable(false);
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_STATE", 1);
                    }else
                    {
                        LivePlayerManager.Instance.OnStudentOffline(uid);
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE", uid);
                    }
                }
            }

            /// <summary>
            /// Only the stopped and capturing states send a notification; every other local state,
            /// including failures, goes only to the base handler.
            /// </summary>
            public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_REASON errorCode)
            {
                if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
                base.OnLocalVideoStateChanged(source, state, errorCode);
            }

            public override void OnRemoteVideoStateChanged(RtcConnection connection, uint remoteUid, REMOTE_VIDEO_STATE state, REMOTE_VIDEO_STATE_REASON reason, int elapsed)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;
                    
                // Besides a fresh start, a return to decoding after network recovery, congestion
                // or a remote unmute re-binds the surface, so video shows again after a stall.
                if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason==REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY) || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason==REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_CONGESTION)
                    || (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING && reason==REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_REMOTE_UNMUTED))
                {
                    // Teacher sub-types 2 and 3 drive the main screen and sub-type 1 drives the
                    // sub view. Each gets PRIORITY_HIGH, so the engine favours these streams over
                    // student streams.
                    var type_id = _parseUidType(remoteUid);
                    if (type_id == 0)
                    {
                        Debug.LogFormat("老师VideoStateStarting {0} {1} {2} {3}", connection, remoteUid, state, reason);
                        var puid = _parseUid(remoteUid);
                        if (puid == 2 || puid == 3)
                        {
                            player.MainVideo.SetForUser(remoteUid,connection.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                            player.MainVideo.SetEnable(true);
                            player.m_rtcEngine.SetRemoteUserPriority(remoteUid,PRIORITY_TYPE.PRIORITY_HIGH);
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN",true);
                        }else if (puid == 1)
                        {
                            player.SubVideo.SetForUser(remoteUid, connection.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                            player.SubVideo.SetEnable(true);
                            player.m_rtcEngine.SetRemoteUserPriority(remoteUid,PRIORITY_TYPE.PRIORITY_HIGH);
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA",true);
                        }
                    }else
                    {
                        // Student path: the UI is notified first, and then the student's page
                        // slot, if one exists, is bound to the stream.
                        VeryFacade.Instance.SendNotification("EVENT_STUDENT_CAMERA_PLAY",new object[] { remoteUid,
                            connection.channelId });
                        // A student whose page index is not below the slot count gets no surface,
                        // but VideoMute is still updated below.
                        int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(remoteUid);
                        if (index < player.StudentVideos.Count)
                        {
                            var video = player.StudentVideos[index];
                            // If the slot was last bound to another uid, AddNewStudentVideoSurface
                            // rebuilds it first. The local variable must then be reread, because
                            // the list entry was replaced and the old object destroyed.
                            if (video.Uid != remoteUid)
                            {
                                player.AddNewStudentVideoSurface(index);
                                video = player.StudentVideos[index];
                            }

                            video.SetForUser(remoteUid,connection.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                            video.SetEnable(true);
                        }

                        // VideoMute is cleared whenever the student is known to LivePlayerManager,
                        // whether or not a slot shows them.
                        LiveStudentData data = LivePlayerManager.Instance.GetStudentDataBySdkId(remoteUid);
                        if (data != null)
                            data.VideoMute = false;
                    }
                }else if (state == REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED)
                {
                    var type_id = _parseUidType(remoteUid);
                    if (type_id == 0)
                    {
                        Debug.LogFormat("老师VideoStateStopped {0} {1} {2} {3}", connection, remoteUid, state, reason);
                        var puid = _parseUid(remoteUid);
                        if (puid == 2 || puid == 3)
                        {
                            // Same reset as the teacher-offline case: the main surface is disabled
                            // and replaced, so the next starting stream binds on a new component.
                            player.MainVideo.SetEnable(false);
                            player.AddNewVideoSurface();
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);
                        }else if (puid == 1)
                        {
                            player.SubVideo.SetEnable(false);
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_CAMERA",false);
                        }
                    }else
                    {
                        VeryFacade.Instance.SendNotification("EVENT_STUDENT_CAMERA_STOP",remoteUid);
                        int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(remoteUid);
                        // Disables whichever surface occupies the slot; the uid bound to it is not
                        // compared here.
                        if (index < player.StudentVideos.Count)
                        {
                            var video = player.StudentVideos[index];
                            video.SetEnable(false);
                        }

                        LiveStudentData data = LivePlayerManager.Instance.GetStudentDataBySdkId(remoteUid);
                        if (data != null)
                            data.VideoMute = true;
                    }
                }
            }

            /// <summary>
            /// Only a teacher uid of sub-type 1 reports mic state; other teacher sub-types are only
            /// logged. Student mutes update LiveStudentData and are broadcast.
            /// </summary>
            public override void OnUserMuteAudio(RtcConnection connection, uint remoteUid, bool muted)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;

                var type_id = _parseUidType(remoteUid);
                if (type_id == 0)
                {
                    Debug.LogFormat("老师 OnUserMuteAudio {0} {1}", muted, remoteUid);
                    if (_parseUid(remoteUid)==1)
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_TEACHER_MIC_STATE", muted);
                }else
                {
                    LiveStudentData stu_data = LivePlayerManager.Instance.GetStudentDataBySdkId(remoteUid);
                    if (stu_data != null)
                    {
                        Debug.LogFormat("学生 OnUserMuteAudio {0} {1} {2}", remoteUid, stu_data.Name, muted);
                        stu_data.AudioMute = muted;
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT", stu_data);
                        // When the muted uid is this client's own SelfUid, a general state refresh
                        // is also sent, because the local student's controls depend on it.
                        if (player.SelfUid == remoteUid)
                        {
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STATE");
                        }
                    }
                }
                base.OnUserMuteAudio(connection, remoteUid, muted);
            }

            /// <summary>
            /// Arrives every 800 ms, as set by EnableAudioVolumeIndication in the join methods.
            /// When the connection's localUid is 0, totalVolume is forwarded as the local mic
            /// level. Otherwise the speakers array is scanned, where uid 0 marks the local user.
            /// </summary>
            public override void OnAudioVolumeIndication(RtcConnection connection, AudioVolumeInfo[] speakers, uint speakerNumber, int totalVolume)
            {
                if (connection.localUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME",totalVolume);
                }else
                {
                    if (speakers != null)
                    {
                        for (int i = 0; i < speakers.Length; i++)
                        {
                            if (speakers[i].uid == 0)
                            {
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", totalVolume);
                                // Each qualifying callback adds 0.8 s, one indication period, when
                                // the level is at least 51 and the local student is neither muted
                                // nor locked. Example: ten loud callbacks in a row add 8 s to
                                // SpeakTime, and also to DragSpeakTime while IsShowInDrag is set.
                                // Nothing accrues while LiveReport is null.
                                if (totalVolume >= 51 && !LivePlayerManager.Instance.SelfStudentData.AudioMute
                                    && !LivePlayerManager.Instance.SelfStudentData.AudioLock)
                                {
                                    if (LivePlayerManager.Instance.LiveReport != null)
                                    {
                                        LivePlayerManager.Instance.LiveReport.SpeakTime += 0.8f;
                                        if(LivePlayerManager.Instance.SelfStudentData.IsShowInDrag)
                                            LivePlayerManager.Instance.LiveReport.DragSpeakTime += 0.8f;
                                    }
                                }
                            }else
                            {
                                int type_id = _parseUidType(speakers[i].uid);
                                // Teacher volumes are not forwarded. A student volume is forwarded
                                // only when that student's page index falls within the slot count.
                                if (type_id != 0)
                                {
                                    int index = LivePlayerManager.Instance.GetStudentInCurPageIndex(speakers[i].uid);
                                    if (index < player.StudentVideos.Count)
                                    {
                                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME", speakers[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Channels starting with sc or test are ignored. For any other channel every surface,
            /// including the self view and all student slots, is switched off and the main surface
            /// rebuilt; SelfVideo may still be null, hence the null-conditional call.
            /// </summary>
            public override void OnConnectionLost(RtcConnection connection)
            {
                if (connection.channelId.StartsWith("sc") || connection.channelId.StartsWith("test"))
                    return;
                    
                Debug.LogFormat("OnConnectionLost {0}", connection);
                player.MainVideo.SetEnable(false);
                player.AddNewVideoSurface();
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_MAIN_SCREEN", false);
                player.SubVideo.SetEnable(false);
                player.SelfVideo?.SetEnable(false);
                player.SetStudentsVideo(false);
                base.OnConnectionLost(connection);
            }

            /// <summary>
            /// remoteUid 0 is this client, and its downlink quality rxQuality is sent. For a
            /// teacher-type uid the uplink quality txQuality is sent instead, and student qualities
            /// are dropped.
            /// </summary>
            public override void OnNetworkQuality(RtcConnection connection, uint remoteUid, int txQuality, int rxQuality)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;
                    
                if (remoteUid == 0)
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE", rxQuality);
                }else
                {
                    int type_id = _parseUidType(remoteUid);
                    if (type_id == 0)
                    {
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_TEACHER_NET_STATE", txQuality);
                    }
                }
                base.OnNetworkQuality(connection, remoteUid, txQuality, rxQuality);
            }

            /// <summary>
            /// CurSelectDevice slot 2 holds the chosen recording device and slot 0 the playout
            /// device; slot 1 holds the camera, handled in OnVideoDeviceStateChanged. A disabled,
            /// missing or unplugged device is cleared from its slot only if it was the selected
            /// one.
            /// </summary>
            public override void OnAudioDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnAudioDeviceStateChanged {0} {1}", deviceType, deviceState);
                if (deviceType == MEDIA_DEVICE_TYPE.AUDIO_RECORDING_DEVICE)
                {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED)
                    {
                        if(LivePlayerManager.Instance.CurSelectDevice[2] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[2] = string.Empty;
                    }

                    // Whatever the new state, the flag is recomputed from a fresh enumeration:
                    // true while at least one recording device remains, false when the list is
                    // empty.
                    var devices = player.GetMicDevice();
                    if(devices.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.AudioWork = false;
                    else
                        LivePlayerManager.Instance.SelfStudentData.AudioWork = true;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }else if (deviceType == MEDIA_DEVICE_TYPE.AUDIO_PLAYOUT_DEVICE)
                {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED)
                    {
                        if(LivePlayerManager.Instance.CurSelectDevice[0] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[0] = string.Empty;
                    }
                    // Same recount for playout devices, driving SoundWork instead of AudioWork.
                    var devices = player.GetSoundDevice();
                    if(devices.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.SoundWork = false;
                    else
                        LivePlayerManager.Instance.SelfStudentData.SoundWork = true;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                base.OnAudioDeviceStateChanged(deviceId, deviceType, deviceState);
            }

            public override void OnVideoDeviceStateChanged(string deviceId, MEDIA_DEVICE_TYPE deviceType, MEDIA_DEVICE_STATE_TYPE deviceState)
            {
                Debug.LogFormat("OnVideoDeviceStateChanged {0} {1}", deviceType, deviceState);
                // Unlike the audio handler, a camera reported ACTIVE becomes the selected device
                // at once, replacing any earlier choice in slot 1.
                if (deviceType == MEDIA_DEVICE_TYPE.VIDEO_CAPTURE_DEVICE)
                {
                    if (deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_DISABLED ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_NOT_PRESENT ||
                        deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_UNPLUGGED)
                    {
                        if(LivePlayerManager.Instance.CurSelectDevice[1] == deviceId)
                            LivePlayerManager.Instance.CurSelectDevice[1] = string.Empty;
                    }else if(deviceState == MEDIA_DEVICE_STATE_TYPE.MEDIA_DEVICE_STATE_ACTIVE)
                    {
                        LivePlayerManager.Instance.CurSelectDevice[1] = deviceId;
                    }
                    var devices = player.GetVideoDevice();
                    if(devices.Length == 0)
                        LivePlayerManager.Instance.SelfStudentData.VideoWork = false;
                    else
                        LivePlayerManager.Instance.SelfStudentData.VideoWork = true;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_DEVICE");
                }
                base.OnVideoDeviceStateChanged(deviceId, deviceType, deviceState);
            }

            /// <summary>
            /// totalFrozenTime arrives in milliseconds and is stored in seconds, so 2500 becomes
            /// 2.5. Each report overwrites the stored value rather than adding to it, and zero
            /// values are skipped, so a student with no freeze gets no dictionary entry.
            /// </summary>
            public override void OnRemoteAudioStats(RtcConnection connection, RemoteAudioStats stats)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;

                int type_id = _parseUidType(stats.uid);
                // The teacher figure is a single field, so stats from several teacher-type uids
                // overwrite one another.
                if (type_id == 0)
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport!=null)
                        LivePlayerManager.Instance.LiveReport.TeacherAudioTotalFrozenTime = stats.totalFrozenTime/1000f;
                }else
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport!=null)
                    {
                        Dictionary<uint, float> dic = LivePlayerManager.Instance.LiveReport.StudentAudioTotalFrozenTime;
                        if (dic.ContainsKey(stats.uid))
                        {
                            dic[stats.uid] = stats.totalFrozenTime/1000f;
                        }
                        else
                        {
                            dic.Add(stats.uid,stats.totalFrozenTime/1000f);
                        }
                    }
                }
                base.OnRemoteAudioStats(connection, stats);
            }

            /// <summary>
            /// Same conversion and storage as OnRemoteAudioStats, written to the video freeze
            /// fields.
            /// </summary>
            public override void OnRemoteVideoStats(RtcConnection connection, RemoteVideoStats stats)
            {
                if (connection.channelId.StartsWith("sc"))
                    return;
                    
                int type_id = _parseUidType(stats.uid);
                if (type_id == 0)
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport!=null)
                        LivePlayerManager.Instance.LiveReport.TeacherVideoTotalFrozenTime = stats.totalFrozenTime/1000f;
                }else
                {
                    if (stats.totalFrozenTime > 0 && LivePlayerManager.Instance.LiveReport!=null)
                    {
                        Dictionary<uint, float> dic = LivePlayerManager.Instance.LiveReport.StudentVideoTotalFrozenTime;
                        if (dic.ContainsKey(stats.uid))
                        {
                            dic[stats.uid] = stats.totalFrozenTime/1000f;
                        }
                        else
                        {
                            dic.Add(stats.uid,stats.totalFrozenTime/1000f);
                        }
                    }
                }
                base.OnRemoteVideoStats(connection, stats);
            }
        }
        /// <summary>
        /// Runs once: a call while Inited is true returns at once. If Initialize fails or anything
        /// throws, Inited stays false and the guarded methods remain no-ops. The event handler and
        /// platform parameters are applied only after Initialize succeeds.
        /// </summary>
        public void Init()
        {
            if (Inited) return;
            try
            {
                m_rtcEngine = RtcEngine.CreateAgoraRtcEngineEx();
                // The context uses the live-broadcasting profile and the default audio scenario;
                // JoinLiveRoom later switches the scenario to chatroom.
                RtcEngineContext context = new RtcEngineContext((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetAgoraAppId(), 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING, "",AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT);
                var ret_init = m_rtcEngine.Initialize(context);
                if (ret_init != 0)
                {
                    Debug.LogErrorFormat("LivePlayerAgora Init Error {0}", ret_init);
                    Inited = false;
                    return;
                }
                var handler = new UserEventHandler(this);
                m_rtcEngine.InitEventHandler(handler);
                // On iPhone players two audio-session parameters are passed as JSON strings right
                // after initialisation, before any channel is joined.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                    m_rtcEngine.SetParameters("{\"che.audio.auto_restore_category\":true}");
                }
                // The hardware-encoder parameter is set only when AppProxy reports it enabled;
                // otherwise the engine keeps its own default.
                if ((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).IsLiveHardwareEncode())
                    m_rtcEngine.SetParameters("{\"engine.video.enable_hw_encoder\":true}");
                Inited = true;
                Debug.Log("LivePlayerAgoraSpecial Init Success");
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgoraSpecial Init Error {0}",e.ToString());
                Inited = false;
            }
        }

        /// <summary>
        /// Tears down in dependency order. The sticker effect goes first while the engine still
        /// exists, then the secondary connection if set, then the main channel and surfaces via
        /// ExitLiveRoom, and only then Dispose. Inited is cleared at the end, so Init can build a
        /// new engine later.
        /// </summary>
        public void UnInit()
        {
            if (!Inited) return;

            if (m_video_effect_obj != null)
            {
                m_video_effect_obj.RemoveVideoEffect(VIDEO_EFFECT_STICKER);
                m_rtcEngine.DestroyVideoEffectObject(m_video_effect_obj);
                m_video_effect_obj = null;
            }

            if (SubLiveRoomRc != null)
                LeaveLiveRoomSub(SubLiveRoomRc);
            ExitLiveRoom();
            m_rtcEngine.Dispose(false);
            m_rtcEngine = null;
            Inited = false;
        }

        /// <summary>
        /// Forwards each key to SetParameters, using the overload that matches the JsonData kind.
        /// IsInt is tested before IsLong and IsDouble last, and objects or arrays match no branch
        /// and are skipped. An exception stops the remaining keys and is only logged.
        /// </summary>
        public void SetUserConfig(LiveRoomUserConfig _config)
        {
            if (!Inited) return;

            try
            {
                foreach (var kv in _config.UserConfig)
                {
                    JsonData json_data = kv.Value;
                    if (json_data.IsBoolean)
                        m_rtcEngine.SetParameters(kv.Key,(bool)json_data);
                    else if (json_data.IsInt)
                        m_rtcEngine.SetParameters(kv.Key,(int)json_data);
                    else if (json_data.IsLong)
                        m_rtcEngine.SetParameters(kv.Key,(long)json_data);
                    else if (json_data.IsString)
                        m_rtcEngine.SetParameters(kv.Key,(string)json_data);
                    else if (json_data.IsDouble)
                        m_rtcEngine.SetParameters(kv.Key,(double)json_data);
                }
            }catch(Exception e)
            {
                Debug.LogErrorFormat("LivePlayerAgoraSpecial LiveRoomUserConfig Error {0}",e.ToString());
            }
        }
        /// <summary>
        /// Reuses a VideoSurface already on each loader's GameObject or adds one. The size-change
        /// handler is subscribed only when the main component is added here, so a reused component
        /// keeps whatever subscription it already had.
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
            m_main_video.SetFGUILoader(_main);
            m_main_loader = _main;
            m_sub_video = _sub.displayObject.gameObject.GetComponent<VideoSurface>();
            if (m_sub_video == null) m_sub_video = _sub.displayObject.gameObject.AddComponent<VideoSurface>();
            m_sub_video.SetFGUILoader(_sub);
        }

        /// <summary>
        /// Reloads the loader's NTexture from its own native texture and assigns it back to the
        /// loader, so the loader takes on the new dimensions after the video size changes.
        /// </summary>
        private void _onMainVideoSizeChange(int _width,int _height)
        {
            if (m_main_loader != null && m_main_loader.texture != null)
            {
                m_main_loader.texture.Reload(m_main_loader.texture.nativeTexture,null);
                m_main_loader.texture = m_main_loader.texture;
            }
        }

        /// <summary>
        /// A null self loader leaves the self surface as it was. Student slots are
        /// RtcAgoraVideoSurface objects, not components, and the list is rebuilt with one surface
        /// per loader, so slot i always pairs with _students[i].
        /// </summary>
        public void SetStudentVideoSurface(GLoader _self, List<GLoader> _students)
        {
            if (!Inited) return;

            if (_self != null)
            {
                m_self_loader = _self;
                m_self_video = m_self_loader.displayObject.gameObject.GetComponent<VideoSurface>();
                if (m_self_video == null) m_self_video = m_self_loader.displayObject.gameObject.AddComponent<VideoSurface>();
                m_self_video.SetFGUILoader(m_self_loader);
            }

            m_students_loader = _students;
            m_student_videos.Clear();
            for (int i = 0; i < _students.Count; i++)
            {
                var surface = new RtcAgoraVideoSurface();
                surface.SetFGUILoader(_students[i]);
                m_student_videos.Add(surface);
            }
        }

        /// <summary>
        /// Swaps the main VideoSurface for a new component on the same GameObject. Unity defers the
        /// destroy to the end of the frame, the loader url is cleared, and the new component
        /// receives the size handler and the loader. m_main_loader must already be set by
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
        /// <summary>
        /// Student counterpart of AddNewVideoSurface. _index must be valid in both m_student_videos
        /// and m_students_loader, which SetStudentVideoSurface keeps the same length.
        /// </summary>
        public void AddNewStudentVideoSurface(int _index)
        {
            m_student_videos[_index].Destroy();
            var loader = m_students_loader[_index];
            loader.url = string.Empty;
            m_student_videos[_index] = new RtcAgoraVideoSurface();
            m_student_videos[_index].SetFGUILoader(loader);
        }
        
        /// <summary>
        /// Binds slot _index to a remote uid and shows it, with no Inited check; the slot must
        /// already exist.
        /// </summary>
        public void SetStudentForUser(int _index, uint _uid,string _channel)
        {
            m_student_videos[_index].SetForUser(_uid, _channel, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
            m_student_videos[_index].SetEnable(true);
        }

        /// <summary>
        /// Shows or hides every student slot without changing which uid each one is bound to.
        /// </summary>
        public void SetStudentsVideo(bool _enable)
        {
            for (int i = 0; i < m_student_videos.Count; i++)
            {
                m_student_videos[i].SetEnable(_enable);
            }
        }

        /// <summary>
        /// Configures the engine before joining: chatroom audio scenario, 320x180 encoder size,
        /// video enabled, and volume indications every 800 ms with smoothing 3. It then joins as
        /// broadcaster with automatic audio and video subscription, and success arrives later
        /// through OnJoinChannelSuccess.
        /// </summary>
        public void JoinLiveRoom(string _channelId, uint _id)
        {
            if (!Inited) return;
            m_rtcEngine.SetAudioScenario(AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_CHATROOM);
            var config = new VideoEncoderConfiguration();
            config.dimensions = new VideoDimensions() {height = 180, width = 320};
            m_rtcEngine.SetVideoEncoderConfiguration(config);
            m_rtcEngine.EnableVideo();
            m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);
            ChannelMediaOptions options = new ChannelMediaOptions();
            options.autoSubscribeAudio.SetValue(true);
            options.autoSubscribeVideo.SetValue(true);
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoom {0} {1}", _channelId, _id);
            m_rtcEngine.JoinChannel("", _channelId, _id, options);
        }

        /// <summary>
        /// Leaves the channel, disables video, then disables and destroys every surface. The size
        /// handler is unsubscribed before the main component is destroyed. Student loaders are
        /// indexed in step with m_student_videos, and once the list is emptied
        /// SetStudentVideoSurface must run again before student streams can bind.
        /// </summary>
        public void ExitLiveRoom()
        {
            if (!Inited) return;
            m_rtcEngine.LeaveChannel();
            m_rtcEngine.DisableVideo();
            m_main_video?.SetEnable(false);
            m_sub_video?.SetEnable(false);
            if (m_main_video != null)
                m_main_video.OnTextureSizeModify -= _onMainVideoSizeChange;
            UnityEngine.Object.Destroy(m_main_video);
            UnityEngine.Object.Destroy(m_sub_video);
            m_self_video?.SetEnable(false);
            UnityEngine.Object.Destroy(m_self_video);
            if (m_self_loader != null)
                m_self_loader.texture = null;
            for (int i = 0; i < m_student_videos.Count; i++)
            {
                m_student_videos[i].SetEnable(false);
                m_student_videos[i].Destroy();
                m_students_loader[i].texture = null;
            }

            m_student_videos.Clear();
        }

        /// <summary>
        /// Passes the level straight to the engine's playback signal volume; it affects what this
        /// client hears, not what it publishes.
        /// </summary>
        public void AdjustVolume(int _volume)
        {
            if (!Inited) return;
            m_rtcEngine.AdjustPlaybackSignalVolume(_volume);
        }

        /// <summary>
        /// Passes the level straight to the engine's recording signal volume, which scales what
        /// this client sends.
        /// </summary>
        public void AdjustRecordingVolume(int _volume)
        {
            if (!Inited) return;
            m_rtcEngine.AdjustRecordingSignalVolume(_volume);
        }
        
        /// <summary>
        /// Stops or resumes sending the local camera stream on the main connection only;
        /// MuteLocalVideoStreamSub covers the secondary connection.
        /// </summary>
        public void MuteLocalVideoStream(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.MuteLocalVideoStream(_mute);
            Debug.LogFormat("MuteLocalVideoStream {0}",_mute);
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
        /// The argument is passed through unchanged as the engine's enable flag, so true turns
        /// local audio capture on.
        /// </summary>
        public void EnableLocalAudio(bool _mute)
        {
            if (!Inited) return;
            m_rtcEngine.EnableLocalAudio(_mute);
        }

        /// <summary>
        /// As with EnableLocalAudio, true turns local video capture on.
        /// </summary>
        public void EnableLocalVideo(bool _mute)
        {
            if(!Inited) return;
            m_rtcEngine.EnableLocalVideo(_mute);
        }
        
        /// <summary>
        /// The device methods have no Inited check and need m_rtcEngine to exist. The device-state
        /// callbacks call these getters to recount devices.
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
        /// The engine's return code is only logged, so callers cannot tell whether the switch
        /// succeeded.
        /// </summary>
        public void SetVideoDevice(string _id)
        {
            int ret1 = m_rtcEngine.GetVideoDeviceManager().SetDevice(_id);
            Debug.LogFormat("SetVideoDevice {0} {1}",_id,ret1);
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

        /// <summary>
        /// The filter enum is cast to int for the engine call; there is no Inited check and the
        /// result is only logged.
        /// </summary>
        public void EnableInEarMonitoring(bool _enabled,EAR_MONITORING_FILTER_TYPE _type)
        {
            int ret =  m_rtcEngine.EnableInEarMonitoring(_enabled, (int) _type);
                    
            Debug.LogFormat("EnableInEarMonitoring {0}",ret);
        }

        public void SetClientRole(CLIENT_ROLE_TYPE _role)
        {
            if (!Inited) return;
            m_rtcEngine.SetClientRole(_role);
        }

        /// <summary>
        /// A lighter join than JoinLiveRoom: no scenario, encoder or EnableVideo call and no
        /// explicit auto-subscribe options. Only the broadcaster role and the same 800 ms volume
        /// indications are set.
        /// </summary>
        public void JoinSingleLiveRoom(string _channelId, uint _id)
        {
            if (!Inited) return;
            Debug.LogFormat("JoinSingleLiveRoom {0} {1}", _channelId, _id);
            m_rtcEngine.EnableAudioVolumeIndication(800, 3, false);
            ChannelMediaOptions options = new ChannelMediaOptions();
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            m_rtcEngine.JoinChannel("", _channelId, _id, options);
        }

        /// <summary>
        /// Leaves the channel only; unlike ExitLiveRoom it leaves video and all surfaces as they
        /// are.
        /// </summary>
        public void ExitSingleLiveRoom()
        {
            if (!Inited) return;
            m_rtcEngine.LeaveChannel();
        }

        /// <summary>
        /// Only one secondary connection is tracked, and passing the stored connection again does
        /// nothing. Camera publishing moves from the main connection to the secondary one, which
        /// publishes no microphone and subscribes to nothing, so remote media still arrives only on
        /// the main connection.
        /// </summary>
        public void JoinLiveRoomSub(RtcConnection _rc)
        {
            if (!Inited) return;
            if (SubLiveRoomRc == _rc) return;

            //用主的第一视频流和这个进房间
            ChannelMediaOptions optionsSelf = new ChannelMediaOptions();
            optionsSelf.publishCameraTrack.SetValue(false);
            m_rtcEngine.UpdateChannelMediaOptions(optionsSelf);

            SubLiveRoomRc = _rc;

            ChannelMediaOptions options = new ChannelMediaOptions();
            options.autoSubscribeAudio.SetValue(false);
            options.autoSubscribeVideo.SetValue(false);
            options.publishCameraTrack.SetValue(true);
            options.publishMicrophoneTrack.SetValue(false);
            options.clientRoleType.SetValue(CLIENT_ROLE_TYPE.CLIENT_ROLE_BROADCASTER);
            Debug.LogFormat("JoinLiveRoomSub {0} {1}", _rc.channelId, _rc.localUid);
            m_rtcEngine.JoinChannelEx("", _rc, options);
        }

        /// <summary>
        /// Mirror of JoinLiveRoomSub and ignored unless _rc is the stored connection. Camera
        /// publishing is switched off on the secondary connection and back on for the main one
        /// before leaving. The field is cleared first, so a repeated call returns early.
        /// </summary>
        public void LeaveLiveRoomSub(RtcConnection _rc)
        {
            if (!Inited) return;
            if (SubLiveRoomRc != _rc) return;
            ChannelMediaOptions options = new ChannelMediaOptions();
            options.publishCameraTrack.SetValue(false);
            m_rtcEngine.UpdateChannelMediaOptionsEx(options, SubLiveRoomRc);
            //更新第一条线路的视频渠道流
            ChannelMediaOptions optionsSelf = new ChannelMediaOptions();
            optionsSelf.publishCameraTrack.SetValue(true);
            m_rtcEngine.UpdateChannelMediaOptions(optionsSelf);
            SubLiveRoomRc = null;
            Debug.LogFormat("LeaveLiveRoomSub {0} {1}", _rc.channelId, _rc.localUid);
            m_rtcEngine.LeaveChannelEx(_rc);
        }

        /// <summary>
        /// Acts only on the secondary connection and does nothing while none is joined; the
        /// engine's return code is logged.
        /// </summary>
        public void MuteLocalVideoStreamSub(bool _mute)
        {
            if (SubLiveRoomRc == null) return;
            
            int ret = m_rtcEngine.MuteLocalVideoStreamEx(_mute,SubLiveRoomRc);
            Debug.LogFormat("MuteLocalVideoStreamSub {0} {1} {2} {3}",_mute,SubLiveRoomRc.channelId,SubLiveRoomRc.localUid,ret);
        }

        /// <summary>
        /// An empty or null name removes the sticker but keeps the effect object for later use. A
        /// non-empty name adds or updates the sticker, creating the effect object on first use. Any
        /// non-zero result shows a hint to the user.
        /// </summary>
        public void SetVideoEffectObj(string _name)
        {
            if (!Inited) return;

            if (string.IsNullOrEmpty(_name))
            {
                if (m_video_effect_obj == null) return;
                m_video_effect_obj.RemoveVideoEffect(VIDEO_EFFECT_STICKER);
                Debug.LogFormat("RemoveVideoEffect {0}", _name);
            }
            else
            {
                // The effect object is created only once the sticker archive check passes. Until
                // then the user sees a wait hint and the request is dropped, so it must be
                // repeated after the download.
                if (m_video_effect_obj == null)
                {
                    if ((VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).CheckStickerZip())
                    {
                        var dir_name = (VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetStickerResName();
                        if(string.IsNullOrEmpty(dir_name))
                        {
                            Debug.Log("CreateVideoEffectObject error dir IsNullOrEmpty");
                            return;
                        }
                        // The material directory is built as persistentDataPath/live/<resource
                        // name>/sticker_material, with the resource name from AppProxy.
                        var dir = UnityEngine.Application.persistentDataPath + "/live/" + dir_name + "/sticker_material";
                        Debug.LogFormat("CreateVideoEffectObject {0}", dir);
                        m_video_effect_obj = m_rtcEngine.CreateVideoEffectObject(dir, MEDIA_SOURCE_TYPE.PRIMARY_CAMERA_SOURCE);
                    }else
                    {
                        VeryFacade.Instance.ShowHint("正在下载贴纸资源请耐心等待", true);
                        Debug.LogFormat("Wait Download VideoEffectObject");
                        return;
                    }
                }
                int ret;
                // A null object here means creation failed, which is reported as the unsupported
                // code without calling the engine.
                if (m_video_effect_obj == null)
                    ret = VIDEO_EFFECT_UNSUPPORTED;
                else
                    ret = m_video_effect_obj.AddOrUpdateVideoEffect(VIDEO_EFFECT_STICKER,_name);
                if(ret != 0)
                {
                    if(ret == VIDEO_EFFECT_OPEN_CAMERA_FAILED)
                        VeryFacade.Instance.ShowHint("设置贴纸效果失败 请开启摄像头", true);
                    else if(ret == VIDEO_EFFECT_UNSUPPORTED)
                        VeryFacade.Instance.ShowHint("设置贴纸效果失败,设备不支持", true);
                    else
                        VeryFacade.Instance.ShowHint(string.Format("设置贴纸效果失败错误码{0}",ret), true);
                }
                Debug.LogFormat("SetVideoEffectObj {0} ret {1}", _name,ret);
            }
        }

        /// <summary>
        /// uid 0 binds the self surface to the local camera, as Agora uses 0 for the local user.
        /// Does nothing while no self loader has been set.
        /// </summary>
        public void SetSelfVideoEnabled(bool _enabled)
        {
            if (SelfVideo == null) return;
            if (_enabled)
            {
                    SelfVideo.SetForUser(0,"");
                    SelfVideo.SetEnable(true);
            }
            else
            {
                SelfVideo.SetEnable(false);
            }
        }

        /// <summary>
        /// Creates an engine media player and hands it to _player.Player, wiring events to a
        /// LivePlayerAgoraReplay.MpkEventHandler under _name. On failure _player is left untouched
        /// and null is returned.
        /// </summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            var mp = m_rtcEngine.CreateMediaPlayer();
            if (mp == null)
            {
                Debug.LogErrorFormat("CreateAgoraMediaPlayer failed!");
                return null;
            }
            Debug.LogFormat("LivePlayerAgoraSpecial CreateAgoraMediaPlayer {0} {1} succeeded!", _player,_name);
            _player.Player = mp;
            var handle = new LivePlayerAgoraReplay.MpkEventHandler(_player, _name);
            mp.InitEventHandler(handle);
            return mp;
        }

        /// <summary>
        /// The player is released through the engine first and then disposed; it must not be used
        /// after this call.
        /// </summary>
        public void DestroyAgoraMediaPlayer(IMediaPlayer _player)
        {
            m_rtcEngine.DestroyMediaPlayer(_player);
            _player.Dispose();
            Debug.LogFormat("LivePlayerAgoraSpecial DestroyAgoraMediaPlayer succeeded!");
        }
    }
}
