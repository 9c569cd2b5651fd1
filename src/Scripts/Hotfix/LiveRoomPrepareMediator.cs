/*
 * Runs the device check screen shown before a live lesson, where the student can test the speaker,
 * camera and microphone, preview their own video, and then enter the class. OnCreate looks up
 * widgets and attaches every click handler once. OnRegister takes the LiveClassInfo, waits for the
 * server's user config, starts the RTC engine through LivePlayerManager, begins the camera preview
 * and mic test, and then requests lesson data. OnRemove destroys the video surface, stops the
 * toast timer and increments m_register_seq so that a request still pending in OnRegister is
 * dropped. The three _update*State methods turn device flags into button pages, and
 * HandleNotification keeps them and the mic level bar current.
 */
using System;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using FairyGUI;
using UnityEngine;
using Agora.Rtc;
using VeryFS.Framework.App;
using DeviceInfo = VeryFS.Framework.App.DeviceInfo;
using LitJson;
using Cysharp.Threading.Tasks;
using VeryFS.Utilities.Async;
using MsgBoxType = VeryFS.Framework.Runtime.MsgBoxType;

namespace Scripts.Hotfix
{
    [View("LiveRoomPrepare.Main")]
    public class LiveRoomPrepareMediator : VeryMediator
    {
        /// <summary>
        /// Looked up in OnCreate and used for the user id, tracking events and server requests.
        /// </summary>
        protected AppProxy mProxy;

        /// <summary>
        /// False until OnRegister's user-config request returns, or until that request is skipped
        /// for a finished lesson. The enter button refuses to proceed while it is false, and
        /// OnRemove resets it.
        /// </summary>
        private bool m_is_request_end = false;

        private LiveClassInfo m_live_info;
        private Controller m_ctrl_no_mic;
        private GImage m_mic_sound;
        private GComponent m_toast_tips;
        private GTextField m_text_toast;
        /// <summary>
        /// Created in OnRegister, or lazily in HandleNotification. OnRemove disables it, destroys
        /// it and sets it back to null.
        /// </summary>
        private RtcVideoSurface m_video;
        /// <summary>
        /// Captured once in OnCreate. The toggle handlers and the state refresh methods read the
        /// device flags and mute flags from it.
        /// </summary>
        private LiveStudentData m_self_data;
        /// <summary>
        /// Counts pending hide timers. Because _showToastTips cancels the old timer and removes its
        /// share before adding one, the count stays at 0 or 1.
        /// </summary>
        private int m_toast_count = 0;
        /// <summary>
        /// OnRemove increments this. OnRegister takes a snapshot before awaiting, so a response
        /// that arrives after removal is ignored.
        /// </summary>
        private int m_register_seq = 0;
        /// <summary>
        /// Time.time of the last accepted enter click. A value of 0 means there has been none since
        /// the last OnRemove.
        /// </summary>
        private float m_enter_time;
        private FSTimer m_toast_timer;
        public override string MediatorName { get { return "LiveRoomPrepareMediator"; } }

        /// <summary>
        /// Runs the one-time setup. The widgets it stores, such as m_ctrl_no_mic, m_mic_sound and
        /// the toast parts, are read later by OnRegister and by the handlers.
        /// </summary>
        public override void OnCreate()
        {
            m_self_data = LivePlayerManager.Instance.SelfStudentData;
            HotLog.LogTrack(MediatorName, "OnCreate");
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            GLoader bg = ViewComponent.GetChild("bgLoader").asLoader;

            // Low-memory devices load the lighter background texture.
            if (DeviceInfo.LowMemoryDevice)
                bg.url = "texture/background/13_low.png";
            else
                bg.url = "texture/background/13.png";

            m_ctrl_no_mic = ViewComponent.GetController("noMic");

            GButton back = ViewComponent.GetChild("btn_back").asButton;
            // Stops the local preview and mic test first, then tears down the engine with
            // UnitAgora, then navigates back.
            back.onClick.Add(() =>
            {
                _unInit();
                LivePlayerManager.Instance.UnitAgora();
                VeryFacade.Instance.NavigateBack();
            });

            m_toast_tips = ViewComponent.GetChild("toastTips").asCom;
            m_toast_tips.visible = false;
            m_text_toast = m_toast_tips.GetChild("title").asTextField;

            // Each device button has two hit areas. "bg" toggles the device, and "popup" opens
            // PopupLiveRoomDevice with a type index (0 for sound, 1 for camera, 2 for mic) and the
            // button itself.
            GGraph btnSound = (ViewComponent.GetChild("btnSound").asButton as GComponent).GetChild("bg").asGraph;
            btnSound.onClick.Add(() =>
            {
                // With no speaker device, the click only shows a toast and changes nothing.
                if (!m_self_data.SoundWork)
                {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }
                // CurSound 0 means the speaker is off, and turning it on sets 100. The button page
                // is refreshed before the new volume is sent to the engine.
                if (LivePlayerManager.Instance.CurSound == 0)
                {
                    LivePlayerManager.Instance.CurSound = 100;
                    _showToastTips("扬声器开启");
                }
                else
                {
                    LivePlayerManager.Instance.CurSound = 0;
                    _showToastTips("扬声器关闭");
                }
                _updateSoundState();
                LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
            });
            btnSound = (ViewComponent.GetChild("btnSound").asButton as GComponent).GetChild("popup").asGraph;
            btnSound.onClick.Add(() =>
            {
                if (!m_self_data.SoundWork)
                {
                    _showToastTips("没有找到扬声器设备！");
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 0, ViewComponent.GetChild("btnSound").asButton }, false);
            });

            GGraph btnCamera = (ViewComponent.GetChild("btnCamera").asButton as GComponent).GetChild("bg").asGraph;
            btnCamera.onClick.Add(() =>
            {
                // With no working camera, the click shows the missing-device toast and records a
                // "no_permissions" camera click event instead of toggling.
                if (!m_self_data.VideoWork)
                {
                    _cameraJump();

                    JsonData json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "device_detection_page";
                    json["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_camera_click", json);
                    return;
                }
                // Big-class small-group lessons refuse the toggle. OnRegister has already forced
                // video and audio unmuted for them.
                if(m_live_info.isBigClassSmallGroup)
                {
                    _showToastTips("当前直播不能关闭摄像头");
                    return;
                }

                // Flips the mute flag and refreshes the button page first. Then it stops or starts
                // the preview; turning the camera on binds the surface to the local user with
                // SetForUser before enabling it.
                m_self_data.VideoMute = !m_self_data.VideoMute;
                _updateVideoState();
                if (m_self_data.VideoMute)
                {
                    LivePlayerManager.Instance.StopPreview();
                    m_video.SetEnable(false);
                    _showToastTips("摄像头关闭");
                }
                else
                {
                    LivePlayerManager.Instance.StartPreview();
                    m_video.SetForUser();
                    m_video.SetEnable(true);
                    _showToastTips("摄像头开启");
                }

                {
                    // Records the camera click with the status the toggle has just produced.
                    JsonData json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "device_detection_page";
                    json["status"] = m_self_data.VideoMute ? "close" : "open";
                    mProxy.TrackSensorsEvent("u3d_live_camera_click", json);
                }
            });
            btnCamera = (ViewComponent.GetChild("btnCamera").asButton as GComponent).GetChild("popup").asGraph;
            btnCamera.onClick.Add(() =>
            {
                if (!m_self_data.VideoWork)
                {
                    _cameraJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 1, ViewComponent.GetChild("btnCamera").asButton }, false);
            });

            GGraph btnMic = (ViewComponent.GetChild("btnMic").asButton as GComponent).GetChild("bg").asGraph;
            btnMic.onClick.Add(() =>
            {
                // Follows the same pattern as the camera button: a missing mic leads to a toast
                // and a "no_permissions" event.
                if (!m_self_data.AudioWork)
                {
                    _micJump();
                    JsonData json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "device_detection_page";
                    json["status"] = "no_permissions";
                    mProxy.TrackSensorsEvent("u3d_live_mic_click", json);
                    return;
                }
                if (m_live_info.isBigClassSmallGroup)
                {
                    _showToastTips("当前直播不能关闭麦克风");
                    return;
                }

                // Muting stops the recording device test and empties the level bar. Unmuting
                // restarts the test, which feeds the level notifications again.
                m_self_data.AudioMute = !m_self_data.AudioMute;
                _updateMicState();
                if (m_self_data.AudioMute)
                {
                    LivePlayerManager.Instance.StopRecordingDeviceTest();
                    _showToastTips("麦克风关闭");
                    m_mic_sound.fillAmount = 0;
                }
                else
                {
                    LivePlayerManager.Instance.StartRecordingDeviceTest();
                    _showToastTips("麦克风开启");
                }

                {
                    // Records the mic click with the new open or close status.
                    JsonData json = new JsonData();
                    json["liveId"] = m_live_info.liveId;
                    json["uid"] = mProxy.UserId;
                    json["live_type"] = "stove_class_live";
                    json["page"] = "device_detection_page";
                    json["status"] = m_self_data.AudioMute ? "close" : "open";
                    mProxy.TrackSensorsEvent("u3d_live_mic_click", json);
                }
            });
            btnMic = (ViewComponent.GetChild("btnMic").asButton as GComponent).GetChild("popup").asGraph;
            btnMic.onClick.Add(() =>
            {
                if (!m_self_data.AudioWork)
                {
                    _micJump();
                    return;
                }
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { 2, ViewComponent.GetChild("btnMic").asButton }, false);
            });

            // Level bar whose fillAmount is set from EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME. It is reset
            // to 0 whenever the mic stops or devices change.
            m_mic_sound = (ViewComponent.GetChild("btnMic").asButton as GComponent).GetChild("sound").asImage;
            m_mic_sound.fillAmount = 0;

            GButton enter = ViewComponent.GetChild("btn_enter").asButton;
            enter.onClick.Add(() =>
            {
                // Clicks within 12 seconds of an accepted enter do nothing. For example, an enter
                // accepted at Time.time 30 ignores a click at 35 (5 < 12) but lets a click at 43
                // through. Since m_enter_time starts at 0, the first click is never blocked.
                if (Time.time - m_enter_time < 12 && m_enter_time > 0)
                {
                }
                else
                {
                    // Entry is refused with a toast until the user-config request has finished.
                    if (!m_is_request_end)
                    {
                        _showToastTips("正在直播请求数据，请稍后");
                        return;
                    }
                    // The time is recorded before the routing below, so even an unsupported lesson
                    // type blocks retries for 12 seconds. Local devices and the engine are stopped
                    // before leaving.
                    m_enter_time = Time.time;
                    _unInit();
                    LivePlayerManager.Instance.UnitAgora();


                    // On low-memory iPhones the resolution factor is set to 1f before entering the
                    // room.
                    if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                        Utils.SetResolution(1f);

                    Debug.Log("btn_enter");
                    // Stores the class info and entry time on the proxy for the screen that
                    // follows.
                    mProxy.CurLiveClassInfo = m_live_info;
                    mProxy.EnterLiveTime = Time.realtimeSinceStartup;
                    // Morton lessons enter through a notification, and pre-small-class lessons
                    // open LiveRoomSpecial. Any other type logs an error and shows a message box
                    // while staying on this screen.
                    if (m_live_info.isMortonLive)
                    {
                        Facade.SendNotificationImmediately("CMD_LIVE_COURSE_ENTER_LIVE_COURSE", m_live_info);
                    }
                    else if (m_live_info.isPreSmallClassLive)
                    {
                        Facade.NavigateView("LiveRoomSpecial.Main", m_live_info);
                    }
                    else
                    {
                        Debug.LogError(string.Format("不支持的直播类型: {0}. bType: {1}.", m_live_info.liveType, m_live_info.btype));
                        UIModule.MsgBox("错误", string.Format("不支持的直播类型: {0}. bType: {1}.", m_live_info.liveType, m_live_info.btype));
                    }
                }
            });
        }

        /// <summary>
        /// Is async void, so callers do not wait for it. Everything after the await runs only if
        /// the view was not removed in the meantime and the request returned no error.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            int camera_select = 0;
            int mic_select = 0;
            if (args != null && args.Length > 0)
            {
                m_live_info = args[0] as LiveClassInfo;
                ViewComponent.GetChild("title").asTextField.text = m_live_info.liveName;
                Debug.LogFormat("isBigClassLive {0} isBigClassSmallGroup {1}", m_live_info.isBigClassLive, m_live_info.isBigClassSmallGroup);
                // Page 1 of the noMic controller is used only for big-class lessons that are not
                // small-group; everything else uses page 0. Small-group lessons also force audio
                // and video unmuted.
                if (m_live_info.isBigClassLive)
                {
                    if (m_live_info.isBigClassSmallGroup)
                    {
                        LivePlayerManager.Instance.SelfStudentData.AudioMute = false;
                        LivePlayerManager.Instance.SelfStudentData.VideoMute = false;
                        m_ctrl_no_mic.selectedIndex = 0;
                    }
                    else
                    {
                        m_ctrl_no_mic.selectedIndex = 1;
                    }
                }
                else
                {
                    m_ctrl_no_mic.selectedIndex = 0;
                }
            }
            // Falls back to the proxy's default head icon when the child avatar is null or empty.
            ViewComponent.GetChild("icon").asLoader.url = !string.IsNullOrEmpty(mProxy.UserInfo.childAvatar) ? mProxy.UserInfo.childAvatar : mProxy.DefaultHeadIcon;

            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // The null-conditional passes null courseInfo on to CheckLiveRelatedUnitData when
            // m_live_info is null.
            lessonProxy.CheckLiveRelatedUnitData(m_live_info?.courseInfo);

            int camera_self_select = 0;
            int mic_self_select = 0;
            m_is_request_end = false;
            // Unfinished lessons wait for the server's user config. Finished lessons skip the
            // request and set the RTC type to Agora.
            if (m_live_info.status != eLiveStatus.Finish)
            {
                int register_seq = m_register_seq;
                string errorInfo = await mProxy.RequestLiveRoomUserConfig(m_live_info.liveId, m_live_info.group);
                // For example, with a snapshot of 3, an OnRemove during the await raises
                // m_register_seq to 4. The comparison then fails and the rest of the setup is
                // skipped.
                if (register_seq != m_register_seq)
                    return;
                m_is_request_end = true;
                // On an error string, the method waits for the OK message box to close and then
                // navigates back without starting any device.
                if (!string.IsNullOrEmpty(errorInfo))
                {
                    await UIModule.MsgBox("错误", errorInfo, VeryFS.Framework.Runtime.MsgBoxType.OK, "networkError");
                    this.Facade.NavigateBack();
                    return;
                }
            }
            else
            {
                m_is_request_end = true;
                LivePlayerManager.Instance.StudentRtcType = eStudentRtcType.eStudentRtcType_Agora;
            }

            GLoader screen = ViewComponent.GetChildByPath("screen.screen2").asLoader;
            // For the Tencent RTC type, the loader scales to match width.
            if(LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
            {
                screen.fill = FillType.ScaleMatchWidth;
            }
            // The surface is bound to the loader before the engine starts. CheckDeviceWork runs
            // before the VideoWork and AudioWork flags below are read.
            m_video = LivePlayerManager.Instance.CreateVideoSurface();
            m_video.SetFGUILoader(screen);
            if (m_live_info.isBigClassLive)
                LivePlayerManager.Instance.InitAgora(eLivePlayerType.eLivePlayerTypeBigClass, eStudentRtcType.eStudentRtcType_None);
            else
                LivePlayerManager.Instance.InitAgora(eLivePlayerType.eLivePlayerTypeSpecial, eStudentRtcType.eStudentRtcType_None);
            LivePlayerManager.Instance.CheckDeviceWork(true);
            // The preview starts only when a camera works and is not muted.
            if (LivePlayerManager.Instance.SelfStudentData.VideoWork && !LivePlayerManager.Instance.SelfStudentData.VideoMute)
            {
                Debug.Log("StartPreview1");
                LivePlayerManager.Instance.EnableVideo();
                LivePlayerManager.Instance.StartPreview();
                m_video.SetForUser();
                m_video.SetEnable(true);
            }
            // The mic test also requires noMic page 0, so big-class lessons that are not
            // small-group never start it here.
            if (LivePlayerManager.Instance.SelfStudentData.AudioWork && !LivePlayerManager.Instance.SelfStudentData.AudioMute && m_ctrl_no_mic.selectedIndex == 0)
            {
                Debug.Log("StartRecordingDeviceTest");
                LivePlayerManager.Instance.StartRecordingDeviceTest();
            }
            // Refreshes all three buttons, pushes the current volume to the engine and empties the
            // level bar.
            _updateSoundState();
            LivePlayerManager.Instance.AdjustVolume(LivePlayerManager.Instance.CurSound);
            _updateMicState();
            _updateVideoState();
            m_mic_sound.fillAmount = 0;

            if (camera_select > 0)
            {
                JsonData json0 = new JsonData();
                json0["liveId"] = m_live_info.liveId;
                json0["uid"] = mProxy.UserId;
                json0["pop_type"] = "camera";
                json0["pop_source"] = "automatic_show";
                json0["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_show", json0);

                JsonData json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["uid"] = mProxy.UserId;
                json["pop_type"] = "camera";
                json["button_name"] = camera_select == 1 ? "agree" : "disagree";
                json["pop_source"] = "automatic_show";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_click", json);
            }

            if (mic_select > 0)
            {
                JsonData json0 = new JsonData();
                json0["liveId"] = m_live_info.liveId;
                json0["uid"] = mProxy.UserId;
                json0["pop_type"] = "mic";
                json0["pop_source"] = "automatic_show";
                json0["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_show", json0);

                JsonData json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["uid"] = mProxy.UserId;
                json["pop_type"] = "mic";
                json["button_name"] = mic_select == 1 ? "agree" : "disagree";
                json["pop_source"] = "automatic_show";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_click", json);
            }

            if (camera_self_select > 0)
            {
                JsonData json0 = new JsonData();
                json0["liveId"] = m_live_info.liveId;
                json0["uid"] = mProxy.UserId;
                json0["pop_type"] = "camera_tips";
                json0["pop_source"] = "automatic_show";
                json0["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_show", json0);

                JsonData json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["uid"] = mProxy.UserId;
                json["pop_type"] = "camera_tips";
                json["button_name"] = camera_self_select == 1 ? "set_up" : "cancel";
                json["pop_source"] = "automatic_show";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_click", json);
            }

            if (mic_self_select > 0)
            {
                JsonData json0 = new JsonData();
                json0["liveId"] = m_live_info.liveId;
                json0["uid"] = mProxy.UserId;
                json0["pop_type"] = "mic_tips";
                json0["pop_source"] = "automatic_show";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_show", json0);

                JsonData json = new JsonData();
                json["liveId"] = m_live_info.liveId;
                json["uid"] = mProxy.UserId;
                json["pop_type"] = "mic_tips";
                json["button_name"] = mic_self_select == 1 ? "set_up" : "cancel";
                json["pop_source"] = "automatic_show";
                json["live_type"] = "stove_class_live";
                mProxy.TrackSensorsEvent("u3d_live_tooltipbox_permissions_click", json);
            }

            // Lesson question data is requested only when courseInfo is present.
            var courseInfo = m_live_info.courseInfo;
            if (courseInfo != null)
            {
                this.mProxy.RequestLiveQuestionData(
                    mProxy.UserId, "live",
                    courseInfo.unitId,
                    courseInfo.subject,
                    courseInfo.templateId,
                    courseInfo.classId,
                    courseInfo.courseLevel,
                    courseInfo.unitSequence,
                    (int)m_live_info.btype,
                    courseInfo.courseCategoryId);
            }
            // Sticker config is requested only for lessons that are not finished.
            if (m_live_info.status != eLiveStatus.Finish) {
                mProxy.RequestLiveStickerConfig();
            }
        }

        /// <summary>
        /// Resets the per-visit state. It does not stop the preview or the engine; the back and
        /// enter handlers do that through _unInit and UnitAgora.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            m_enter_time = 0;
            m_is_request_end = false;
            m_register_seq++;
            if (m_video != null)
            {
                m_video.SetEnable(false);
                m_video.Destroy();
                m_video = null;
            }
            // Cancels the hide timer. The existing callback returns early when canceled, so the
            // count and the visibility are reset here directly.
            if (m_toast_timer != null)
                m_toast_timer.Cancel();
            m_toast_timer = null;
            m_toast_tips.visible = false;
            m_toast_count = 0;

            // Clears the loader's texture so the next visit does not show the last frame.
            GLoader screen = ViewComponent.GetChildByPath("screen.screen2").asLoader;
            screen.texture = null;
        }

        /// <summary>
        /// Stops only the devices flagged as working: the preview for the camera and the recording
        /// test for the mic.
        /// </summary>
        private void _unInit()
        {
            if (LivePlayerManager.Instance.SelfStudentData.VideoWork)
                LivePlayerManager.Instance.StopPreview();
            if (LivePlayerManager.Instance.SelfStudentData.AudioWork)
                LivePlayerManager.Instance.StopRecordingDeviceTest();
        }

        /// <summary>
        /// Maps camera state to controller pages: 3 when there is no device, 2 when muted, 0 when
        /// on.
        /// </summary>
        private void _updateVideoState()
        {
            Controller ctrl = (ViewComponent.GetChild("btnCamera").asButton as GComponent).GetController("state");
            if (!m_self_data.VideoWork)
            {
                ctrl.selectedIndex = 3;
            }
            else if (m_self_data.VideoMute)
            {
                ctrl.selectedIndex = 2;
            }
            else
            {
                ctrl.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Uses the same pages as the camera button, with CurSound 0 counting as muted.
        /// </summary>
        private void _updateSoundState()
        {
            Controller ctrl = (ViewComponent.GetChild("btnSound").asButton as GComponent).GetController("state");
            if (!m_self_data.SoundWork)
            {
                ctrl.selectedIndex = 3;
            }
            else if (LivePlayerManager.Instance.CurSound == 0)
                ctrl.selectedIndex = 2;
            else
                ctrl.selectedIndex = 0;
        }

        /// <summary>
        /// Uses the same pages, driven by AudioWork and AudioMute.
        /// </summary>
        private void _updateMicState()
        {
            Controller ctrl = (ViewComponent.GetChild("btnMic").asButton as GComponent).GetController("state");
            if (!m_self_data.AudioWork)
            {
                ctrl.selectedIndex = 3;
            }
            else if (m_self_data.AudioMute)
            {
                ctrl.selectedIndex = 2;
            }
            else
            {
                ctrl.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Currently only shows the missing-camera toast.
        /// </summary>
        private async void _cameraJump()
        {
            _showToastTips("没有找到摄像头设备！");
        }

        private async void _micJump()
        {
            _showToastTips("没有找到麦克风设备！");
        }

        /// <summary>
        /// For example, a first call raises the count from 0 to 1 and starts timer A. A second call
        /// within 2000 cancels A, lowers the count to 0 and then raises it to 1 with timer B. When
        /// B fires, the count drops to 0 and the toast hides.
        /// </summary>
        private void _showToastTips(string _tips)
        {
            m_text_toast.text = _tips;
            m_toast_tips.visible = true;
            // The previous timer is cancelled and its share of the count removed, so only the
            // newest timer lowers the count to 0 and hides the toast.
            if (this.m_toast_timer != null)
            {
                this.m_toast_timer.Cancel();
                this.m_toast_count--;
            }
            this.m_toast_count++;
            this.m_toast_timer = null;
            m_toast_timer = FSTimer.Create(2000, canceled =>
            {
                // Cancel runs the callback at once; that timer's share is removed above.
                if (canceled) return;
                this.m_toast_count--;
                this.m_toast_timer = null;
                if (this.m_toast_count > 0) return;
                this.m_toast_tips.visible = false;
                this.m_toast_count = 0;
            });
        }


        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        /// <summary>
        /// These four events are the ones HandleNotification switches on.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LIVE_ROOM_UPDATE_DEVICE",
            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",
            "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME",
            "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME",
        };

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                // A device change refreshes the camera and mic buttons and empties the level bar.
                // The speaker button has its own event.
                case "EVENT_LIVE_ROOM_UPDATE_DEVICE":
                    _updateVideoState();
                    _updateMicState();
                    m_mic_sound.fillAmount = 0;
                    break;
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    // Body must be a boxed bool; any other type throws InvalidCastException on
                    // unboxing.
                    bool has_video = (bool)notification.Body;
                    // Creates and binds a surface if none exists, for example when the event
                    // arrives before OnRegister or after OnRemove.
                    if (m_video == null)
                    {
                        GLoader screen = ViewComponent.GetChildByPath("screen.screen2").asLoader;
                        m_video = LivePlayerManager.Instance.CreateVideoSurface();
                        m_video.SetFGUILoader(screen);
                    }
                    if (has_video)
                    {
                        m_video.SetForUser();
                        m_video.SetEnable(true);
                    }
                    else
                    {
                        m_video.SetEnable(false);
                    }
                    break;
                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                    int mic_volume = (int)notification.Body;
                    // The volume is scaled by 255: 255 gives a full bar, and 128 gives about
                    // 0.502.
                    m_mic_sound.fillAmount = mic_volume / 255f;
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME":
                    _updateSoundState();
                    break;
            }
        }
    }
}
