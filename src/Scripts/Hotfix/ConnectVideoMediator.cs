/*
 * Runs one student-side video call with the teacher. A ringing panel loops a call sound until the
 * student answers, refuses, or 66 seconds pass. Answering fetches an app id and token from the web
 * API and joins an RTC channel; a join-success notification then swaps in the in-call panel with
 * its timer, camera, mic, volume and network indicators. PureMVC notifications from the live-room
 * layer drive device, video and teacher state through HandleNotification, and status changes are
 * sent back to the teacher as IM CMD messages. OnCreate wires the buttons once, OnRegister resets
 * per-call state and subscribes, and OnRemove unsubscribes and tears down the engine and video
 * surfaces.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using LitJson;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using Scripts.Application.Models;
using Agora.Rtc;
using DeviceInfo = Agora.Rtc.DeviceInfo;
using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds the mediator to the view key "ConnectVideo.Morton", the same key _hideAndRemove
    /// retrieves to remove the mediators when a call ends.
    /// </summary>
    [View("ConnectVideo.Morton")]
    public class ConnectVideoMediator : VeryMediator
    {
        /// <summary>
        /// Returned by ListNotificationInterests: a case in HandleNotification runs only for names
        /// in this array, so adding a case there without adding its name here has no effect.
        /// </summary>
        static readonly string[] notificationInterests =
        {
            "view_communicate_lose",
            "EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS",
            "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE",
            "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME",
            "EVT_EXIT_CLASSROOM",
            "APP_SHUTDOWN",
            "EVT_HIDE_POPUP_LOADING",
            "EVENT_MORTONG_SHUT_DOWN",
            "EVENT_LIVE_ROOM_TEACHER_LEAVE",
            "EVENT_LIVE_ROOM_TEACHER_JOIN",
            "APP_STATE_PAUSE",
            "TECH_KEY_ENTER",
            "EVENT_ENTER_SCRATCH_EXAM",
            "EVT_BRING_CLOUD_VIEW_TO_FRONT",
            "EVT_PYTHON_SOFT_IDE_WEB_LOADED",
            "EVT_PYTHON_SOFT_CLASSVIEW_INITED",
            "EVT_VIDEO_PLAYED",
            "EVENT_LIVE_ROOM_MIC_ERROR",
            "EVENT_LIVE_ROOM_VIDEO_ERROR",
            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",
            "EVENT_LIVE_ROOM_CAMERA",
            "EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE",
            "EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR",
            "EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR"
        };

        Proxies.CourseProxy m_courseProxy;
        /// <summary>
        /// Source of the user id, class info, connect channel name and analytics tracking; most
        /// call paths read from it.
        /// </summary>
        AppProxy m_proxy;

        GComponent m_main_view;
        /// <summary>
        /// Ringing panel with the answer and refuse buttons; visible from OnRegister until the
        /// student answers or the call ends.
        /// </summary>
        GComponent m_call_com;
        /// <summary>
        /// In-call panel; hidden until _onJoinSuccess, and its visibility is what the screenshot
        /// check in _onUpdate tests.
        /// </summary>
        GComponent m_calling_com;
        GTextField m_text_time;
        GImage m_img_volume;
        /// <summary>
        /// Network indicator: index 0 for net types 1 or 2, 1 for type 3, and 2 for any other type.
        /// </summary>
        Controller m_net_controller;
        /// <summary>
        /// Camera indicator as set by _updateVideoState: 0 normal, 1 muted by the student, 2 no
        /// working camera.
        /// </summary>
        Controller m_camera_controller;
        /// <summary>
        /// Mic indicator: 0 when a mic works, 1 when none is detected or a mic error arrives.
        /// </summary>
        Controller m_mic_controller;

        /// <summary>
        /// RTC engine wrapper, null until an answer succeeds and _joinChanel creates it; OnRemove
        /// uninitializes it and sets it back to null.
        /// </summary>
        LivePlayerAgoraAudioAndVideo m_agora = null;

        GLoader m_loader_mine_camera;
        /// <summary>
        /// Video surfaces are attached to the loaders' game objects on the first video-state
        /// notification and destroyed in OnRemove.
        /// </summary>
        VideoSurface m_mine_camera = null;
        GLoader m_loader_teacher_camera;
        VideoSurface m_teacher_camera = null;
        /// <summary>
        /// Teacher connection stored on EVENT_LIVE_ROOM_TEACHER_JOIN and read when the teacher
        /// camera turns on, so that join has to arrive first.
        /// </summary>
        RtcConnection m_teacher_rc;

        /// <summary>
        /// Device list popup (index 1 open, 0 closed) and the arrow state on btnChange; every open
        /// or close sets both together.
        /// </summary>
        Controller m_device_controller;
        Controller m_device_up_controller;
        GComponent m_device_com;
        /// <summary>
        /// Makes the 10-second screenshot notification fire once per call; OnRegister resets it.
        /// </summary>
        bool hasGeneScreenShotCaptured = false;

        /// <summary>
        /// Looping ring tone; stopped and nulled on answer, refuse, hide and removal so it never
        /// keeps ringing after the panel goes away.
        /// </summary>
        ISoundInstance m_call_sound = null;

        /// <summary>
        /// VideoWork and AudioWork mean a device was detected and has not reported an error;
        /// VideoMute is the student's own camera toggle.
        /// </summary>
        LiveStudentData m_student_data = new LiveStudentData();

        /// <summary>
        /// Time of the last accepted camera-button click, for the two-second debounce.
        /// </summary>
        float m_click_time = 0;
        /// <summary>
        /// In-call start time that the timer text and the 10-second screenshot are measured from;
        /// set in _onJoinSuccess.
        /// </summary>
        float m_begin_time = 0;
        /// <summary>
        /// When ringing began; _onUpdate hangs up once more than 66 seconds pass with the ringing
        /// panel still visible.
        /// </summary>
        float m_show_time = 0;
        /// <summary>
        /// Throttles the body of _onUpdate to at most once per second.
        /// </summary>
        float m_last_update_time = 0;
        /// <summary>
        /// Last time the lag hint was shown, so net type -1 shows it at most once every 60 seconds.
        /// </summary>
        float m_net_tips_time = 0;
        float m_last_check_pos_time = 0;

        /// <summary>
        /// Parallel lists: entry i of the names and entry i of the ids describe the same camera, as
        /// filled by _updateCameraDevices.
        /// </summary>
        List<string> m_devices = new List<string>();
        List<string> m_deviceIds = new List<string>();

        /// <summary>
        /// Id of the selected camera, empty when none is known; set by device-change notifications
        /// and by clicks in the device list.
        /// </summary>
        string m_cur_device = "";

        /// <summary>
        /// Time of the last accepted camera switch, for the two-second switch throttle.
        /// </summary>
        float m_device_change_time = 0;

        public override string MediatorName => "ConnectVideoMediator";

        /// <summary>
        /// Runs once per view to look up child components and wire handlers; per-call state is
        /// reset in OnRegister rather than here.
        /// </summary>
        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            m_proxy =Facade.RetrieveProxy("AppProxy") as AppProxy;
            m_courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

            m_main_view = ViewComponent;

            m_call_com = m_main_view.GetChild("call").asCom;
            // Answering hides the ringing panel and stops the tone right away, but the in-call
            // panel appears only after the token request succeeds and the join-success
            // notification arrives.
            m_call_com.GetChild("btn_agree").asButton.onClick.Add(() =>
            {

                // While a recording is in progress the answer is refused with a hint, and the
                // panel keeps ringing.
                if (m_proxy.IsRQRecording)
                {
                    Facade.ShowHint("请先完成录音再接听");
                    return;
                }

                m_call_com.visible = false;
                m_call_sound?.Stop();
                m_call_sound = null;
                _getConnectMicphoneData();
            });
            // Refusing while ringing sends status 4 to the teacher, removes the view and tracks a
            // reject with contact status "1"; the in-call hang-up tracks "0" instead.
            m_call_com.GetChild("btn_refuse").asButton.onClick.Add(() =>
            {
                Facade.ShowHint("已挂断");
                EventManager.FireEvent("link.sceneStatus", "never");
                AudioModule.PlaySound("audio/refuse_call.mp3", AudioChannel.UI);
                ConnectMicphoneMediator.HandleAudioAndVideoConflict(UserConnectMicphoneState.Refuse);
                // The CMD send is async and not awaited, so it is only started here and finishes
                // after the view has already been removed.
                _sendConnectMicphoneCmdMsg(4);
                _hideAndRemove();
                LitJson.JsonData json = new LitJson.JsonData();
                json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                json["context_contactStatus"] = "1";
                json["context_class_id"] = IMHelper.Instance.ClassId;
                json["context_failReason"] = "4";
                json["context_phoneType"] = "video";
                m_proxy.TrackSensorsEvent("u3d_class_assist_reject", json);
            });

            m_calling_com = m_main_view.GetChild("calling").asCom;
            m_device_com = m_main_view.GetChild("device").asCom;
            m_calling_com.visible = false;
            m_text_time = m_calling_com.GetChild("time").asTextField;
            // In-call hang-up first closes any open message box, then asks for confirmation; only
            // a result of 1 goes on to hang up.
            m_calling_com.GetChild("btnRefuse").asButton.onClick.Add(async() =>{
                UIMsgBox.WindowInstance?.Hide();
                var ret = await UIModule.MsgBox("提示", "确认挂断当前通话", MsgBoxType.MBYesNo);
                if (ret == 1)
                {
                    Facade.ShowHint("已挂断");
                    AudioModule.PlaySound("audio/refuse_call.mp3", AudioChannel.UI);
                    ConnectMicphoneMediator.HandleAudioAndVideoConflict(UserConnectMicphoneState.Refuse);
                    _sendConnectMicphoneCmdMsg(4);
                    _hideAndRemove();
                    LitJson.JsonData json = new LitJson.JsonData();
                    json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                    json["context_contactStatus"] = "0";
                    json["context_class_id"] = IMHelper.Instance.ClassId;
                    json["context_failReason"] = "4";
                    json["context_phoneType"] = "video";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_reject", json);
                }
            });

            // These loaders host the local and teacher video; VideoSurface components are attached
            // to their display objects later, in HandleNotification.
            m_loader_mine_camera = m_calling_com.GetChildByPath("mine.screen.screen2").asLoader;
            m_loader_teacher_camera = m_calling_com.GetChildByPath("teacher.screen2").asLoader;
            m_net_controller = m_calling_com.GetController("netState");
            m_camera_controller = m_calling_com.GetController("cameraState");
            m_mic_controller = m_calling_com.GetChild("mine").asCom.GetController("micState");
            m_device_controller = m_main_view.GetController("showDevice");

            m_device_up_controller = m_calling_com.GetChild("btnChange").asButton.GetController("up");
            m_img_volume = m_calling_com.GetChildByPath("mine.volume").asImage;
            // Mic volume fill starts empty and is later set to the reported volume divided by 255.
            m_img_volume.fillAmount = 0;

            // Set replaces any earlier handler. The two-second debounce updates m_click_time only
            // on accepted clicks: clicks at 10.0 and 11.5 reject the second, and a click at 12.1
            // is accepted.
            m_calling_com.GetChild("btnCamera").asLoader.onClick.Set(() => {

                if (Time.realtimeSinceStartup - m_click_time < 2)
                {
                    Facade.ShowHint("不要快速点击哦~");
                    return;
                }

                m_click_time = Time.realtimeSinceStartup;

                // With no working camera the click only shows the no-camera hint and leaves the
                // mute flag unchanged.
                if (!m_student_data.VideoWork)
                {
                    _cameraJump();
                    return;
                }

                // Toggling mute updates the indicator and then the engine preview and stream,
                // which relies on m_agora already existing.
                m_student_data.VideoMute = !m_student_data.VideoMute;
                _updateVideoState();
                _updateVideoEnabled();
            });

            // Tapping the background closes the device list and resets the arrow.
            m_main_view.GetChild("bgClick").onClick.Set(() => {
                m_device_controller.selectedIndex = 0;
                m_device_up_controller.selectedIndex = 0;
            });

            // Opening the list rebuilds it from the engine's current devices each time, so plugged
            // or unplugged cameras appear.
            m_calling_com.GetChild("btnChange").asButton.onClick.Set(() => {
                if (!m_student_data.VideoWork)
                {
                    _cameraJump();
                    return;
                }

                m_device_controller.selectedIndex = 1;
                m_device_up_controller.selectedIndex = 1;
                _updateCameraDevices();
            });

            // Preloads the hang-up sound so the refuse handlers can play it without waiting.
            AudioModule.LoadSound("audio/refuse_call.mp3");
        }

        /// <summary>
        /// Runs for each incoming call. The ringing panel is shown and m_show_time set before the
        /// await, so the timeout counts from display. After the sound loads, the tone plays only if
        /// the panel is still visible, because the student may have answered or the call ended
        /// during the load.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            UnityEngine.Debug.Log("ConnectVideoMediator OnRegister");
            hasGeneScreenShotCaptured = false;
            m_call_com.visible = true;
            m_show_time = Time.realtimeSinceStartup;
            Facade.SendNotification("EVENT_BEGIN_CONNECTMICROPHONE");

            // Static flag that _getConnectMicphoneData checks after its await; OnRemove clears it,
            // so a reply arriving after the call ended is dropped.
            IDEProxy.IsConnectMicphone = true;
            IDEProxy.OnConnectVideoEnter?.Invoke();

            m_calling_com.visible = false;
            if (m_proxy._classInfo!= null)
            {
                // Avatar loaders are set only for a non-empty URL, while the teacher name is set
                // whenever class info exists.
                if (!string.IsNullOrEmpty(m_proxy._classInfo.teacherAvatarUrl))
                {
                    m_call_com.GetChildByPath("mask.icon").asLoader.url = m_proxy._classInfo.teacherAvatarUrl;
                    m_calling_com.GetChild("icon").asLoader.url = m_proxy._classInfo.teacherAvatarUrl;
                }
                m_call_com.GetChild("name").asTextField.text = m_proxy._classInfo.teacherNickName;
            }

            // Falls back to the default head icon when the child avatar is empty.
            m_calling_com.GetChildByPath("mine.icon").asLoader.url = !string.IsNullOrEmpty(m_proxy.UserInfo.childAvatar) ? m_proxy.UserInfo.childAvatar : m_proxy.DefaultHeadIcon;

            m_device_controller.selectedIndex = 0;
            m_device_up_controller.selectedIndex = 0;

            // Matching unsubscribe is in OnRemove; without it the timer and timeout would keep
            // running on a removed view.
            AppModule.onUpdate += _onUpdate;

            await AudioModule.LoadSound("audio/call_student.mp3");
            // Stops a tone left from an earlier play before possibly starting a new looping one.
            m_call_sound?.Stop();
            if (m_call_com.visible)
            {
                EventManager.FireEvent("link.sceneStatus", "played");
                EventManager.FireEvent("link.unitStatus", "played");
                ConnectMicphoneMediator.HandleAudioAndVideoConflict(UserConnectMicphoneState.Call);
                m_call_sound = AudioModule.PlaySound("audio/call_student.mp3", AudioChannel.UI);
                m_call_sound.Loop = true;
            }

            LitJson.JsonData classJson = new LitJson.JsonData();
            classJson["context_channel"] = m_proxy.ConnectMicphoneChannelName;
            classJson["context_authorizeResult"] = "0";
            classJson["context_phoneType"] = "video";
            classJson["context_class_id"] = IMHelper.Instance.ClassId;
            m_proxy.TrackSensorsEvent("u3d_class_assist_calling", classJson);

            // Paired with the unsubscribe in OnRemove; keeps the call view above popups while it
            // is on stage.
            UIPopup.OnPopupShow += HandlePopupShow;
            m_main_view.GetController("mobile").selectedIndex = 0;

            m_call_com.draggable = true;
            // Drag bounds use the root size at register time, so both panels stay inside the
            // screen as it was when the call arrived.
            m_call_com.dragBounds = new Rect(0, 0, GRoot.inst.width, GRoot.inst.height);
            m_calling_com.draggable = true;
            m_calling_com.dragBounds= new Rect(0, 0, GRoot.inst.width, GRoot.inst.height);

            UnityEngine.Debug.Log("ConnectVideoMediator OnRegister End");
        }

        /// <summary>
        /// When a popup shows and this view sits directly under GRoot, moves it to the top child
        /// index. Popups whose name contains "MsgBoxOk" are excluded, so those boxes can cover the
        /// call. After RemoveFromStage the parent check fails and nothing moves.
        /// </summary>
        void HandlePopupShow(UIPopup popup, bool isShow)
        {
            if (isShow && m_main_view.parent == GRoot.inst)            
            {
                if (popup.Name.Contains("MsgBoxOk"))
                    return;
                GRoot.inst.SetChildIndex(m_main_view, GRoot.inst.numChildren - 1);
            }
        }

        /// <summary>
        /// Undoes OnRegister and the call: unsubscribes, uninitializes the engine, stops the tone,
        /// destroys video surfaces and clears the connect flag and channel name.
        /// </summary>
        public override void OnRemove()
        {
            UnityEngine.Debug.Log("ConnectVideoMediator OnRemove");
            // Restores visibility in case EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR hid the view, so the
            // next call starts visible.
            ViewComponent.visible = true;
            m_proxy.IsConnectFromQueue = false;
            Facade.SendNotification("EVENT_END_CONNECTMICROPHONE");
            m_proxy.ConnectMicphoneChannelName = string.Empty;
            m_call_com.visible = false;
            m_calling_com.visible = false;
            AppModule.onUpdate -= _onUpdate;
            UIPopup.OnPopupShow -= HandlePopupShow;
            if (m_agora != null)
                m_agora.UnInit();
            m_agora = null;
            m_call_sound?.Stop();
            m_call_sound = null;
            ConnectMicphoneMediator.HandleAudioAndVideoConflict(UserConnectMicphoneState.None);
            m_student_data.VideoMute = false;

            // Each surface is disabled before its component is destroyed; Destroy removes only the
            // component, not the loader's game object.
            if (m_mine_camera != null)
            {
                m_mine_camera.SetEnable(false);
                UnityEngine.Object.Destroy(m_mine_camera);
                m_mine_camera = null;
            }

            if (m_teacher_camera != null)
            {
                m_teacher_camera.SetEnable(false);
                UnityEngine.Object.Destroy(m_teacher_camera);
                m_teacher_camera = null;
            }
            // On WebGL the audio system is reset after the call ends.
            if (UnityEngine.Application.platform == RuntimePlatform.WebGLPlayer)
            {
                AudioModule.ReSetFmodAudio();
            }
            IDEProxy.IsConnectMicphone = false;
            IDEProxy.OnConnectVideoLeave?.Invoke();
        }

        /// <summary>
        /// Called every frame, but the body runs at most once per second. Elapsed seconds are
        /// formatted as hours, minutes and seconds: 3725 gives 3725/3600=1, 3725%3600/60=2,
        /// 3725%60=5, shown as 01:02:05.
        /// </summary>
        void _onUpdate()
        {
            if (Time.realtimeSinceStartup - m_last_update_time >= 1)
            {
                m_last_update_time = Time.realtimeSinceStartup;

                int time = (int)(Time.realtimeSinceStartup - m_begin_time);
                m_text_time.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time / 3600, time % 3600 / 60, time % 60);
                
                // Ringing timeout: hangs up once more than 66 seconds have passed since OnRegister
                // and the ringing panel is still visible.
                if (Time.realtimeSinceStartup - m_show_time > 66 && m_call_com.visible)
                {
                    Facade.ShowHint("接听超时，已挂断！");
                    _hideAndRemove();
                }
               
                // Sends one screenshot notification per call, once the in-call panel is visible
                // and at least 10 seconds have passed since join success.
                if (m_calling_com.visible && !hasGeneScreenShotCaptured)
                {
                    if (time >= 10)
                    {
                        Log.Info("ConnectVideoMediator 10s capture screen");
                        hasGeneScreenShotCaptured = true;
                        Facade.SendNotification("EVT_GENE_SCREENSHOT", "learning_class_assist_reject");
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the channel credentials after the student answers. Success joins the channel and
        /// tracks an answer with state "0". A non-zero error code sends status 5 and removes the
        /// view, and an exception does the same and also tracks state "1". The shared WebAPI
        /// instance's errorCode and requestedData are read right after the await, before any other
        /// request can replace them.
        /// </summary>
        async void _getConnectMicphoneData()
        {
            try
            {
                int camera_select = 0;
                int mic_select = 0;
                int camera_self_select = 0;
                int mic_self_select = 0;
                WebAPI api = WebAPI.Instance;

                await api.GetConnectMicphoneData(m_proxy.UserId, m_proxy.ConnectMicphoneChannelName,"video");
                // The call may have ended while the request was pending; OnRemove clears this
                // flag, so the reply is ignored instead of joining a dead call.
                if (!IDEProxy.IsConnectMicphone)
                {
                    UnityEngine.Debug.Log("ConnectVideoMediator _getConnectMicphoneData IsConnectMicphone false return");
                    return;
                }

                if (api.errorCode == 0)
                {
                    JsonData data = api.requestedData["data"];

                    string appId = data.ReadString("appId");
                    string token = data.ReadString("token");

                    _joinChanel(appId, token);

                    LitJson.JsonData json = new LitJson.JsonData();
                    json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                    json["context_state"] = "0";
                    json["context_class_id"] = IMHelper.Instance.ClassId;
                    json["context_phoneType"] = "video";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_answer", json);
                }
                else
                {
                    _sendConnectMicphoneCmdMsg(5);
                    _hideAndRemove();

                    Debug.LogErrorFormat("GetConnectMicphoneData errorCode: {0}  {1}", api.errorCode, api.errorMsg);
                }

                if (mic_select > 0 || camera_select > 0)
                {
                    LitJson.JsonData json = new LitJson.JsonData();
                    json["context_popupType"] = "0";
                    json["context_class_id"] = IMHelper.Instance.ClassId;
                    json["context_phoneType"] = "video";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_authority", json);

                    LitJson.JsonData json1 = new LitJson.JsonData();
                    json1["context_popupType"] = "0";
                    json1["context_class_id"] = IMHelper.Instance.ClassId;
                    json1["context_authorizeResult"] = mic_select == 1 ? "0": "1";
                    json1["context_phoneType"] = "video";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_authorityClick", json1);
                }

            }
            catch (System.Exception e)
            {
                _sendConnectMicphoneCmdMsg(5);
                _hideAndRemove();

                LitJson.JsonData json = new LitJson.JsonData();
                json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                json["context_state"] = "1";
                json["context_class_id"] = IMHelper.Instance.ClassId;
                json["context_phoneType"] = "video";
                m_proxy.TrackSensorsEvent("u3d_class_assist_answer", json);

                Debug.LogErrorFormat("GetConnectMicphoneData exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Fire-and-forget CMD telling the teacher how the call ended. Statuses used here are 4 for
        /// a refusal or hang-up, 5 for a failed credential fetch, and 9 for shutdown. The sender is
        /// prefix:userId and the receiver teacher:teacherId. Failures, including an exception from
        /// missing class info, are only logged.
        /// </summary>
        async void _sendConnectMicphoneCmdMsg(int _status)
        {
            try
            {
                WebAPI api = WebAPI.Instance;

                ClassInfo classInfo = m_proxy._classInfo;

                JsonData json = new JsonData();
                // Unix milliseconds serve as the message id.
                json["messageId"] = TimeSource.UnixTimeMilliseconds();
                json["contentType"] = "CMD";
                JsonData sub = new JsonData();
                sub["type"] = "view_communicate_lose";
                sub["status"] = _status;
                sub["errorCode"] = 0;
                json["cmdMsg"] = sub;

                await api.SendCmdMessage(string.Format(
                    "{0}:{1}",
                    GlobalSettings.IMReveiverPrefix,
                    m_proxy.UserId
                ), new string[] { string.Format("teacher:{0}", classInfo.teacherId) }, json);

                if (api.errorCode == 0)
                {

                }
                else
                {
                    Debug.LogErrorFormat("_sendConnectMicphoneCmdMsg errorCode: {0}  {1}", api.errorCode, api.errorMsg);

                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("_sendConnectMicphoneCmdMsg exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Fire-and-forget CMD reporting mic and camera presence as 1 or 0 to the teacher. It is
        /// sent after each device check and on device errors.
        /// </summary>
        async void _sendDeviceCmdMsg(bool _mic,bool _camera)
        {
            try
            {
                WebAPI api = WebAPI.Instance;

                ClassInfo classInfo = m_proxy._classInfo;

                JsonData json = new JsonData();
                json["messageId"] = TimeSource.UnixTimeMilliseconds();
                json["contentType"] = "CMD";
                JsonData sub = new JsonData();
                sub["type"] = "view_communicate_medias";
                sub["hasMicrophone"] = _mic ? 1 : 0;
                sub["hasCamera"] = _camera ? 1 : 0;
                json["cmdMsg"] = sub;

                await api.SendCmdMessage(string.Format(
                    "{0}:{1}",
                    GlobalSettings.IMReveiverPrefix,
                    m_proxy.UserId
                ), new string[] { string.Format("teacher:{0}", classInfo.teacherId) }, json);

                if (api.errorCode == 0)
                {

                }
                else
                {
                    Debug.LogErrorFormat("_sendDeviceCmdMsg errorCode: {0}  {1}", api.errorCode, api.errorMsg);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("_sendDeviceCmdMsg exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Reuses an existing engine wrapper, initializes it with the app id and joins with the
        /// token, channel name and user id. Devices are checked right away, before join success
        /// arrives, so the indicators and the teacher report are current when the in-call panel
        /// appears.
        /// </summary>
        void _joinChanel(string _app_id, string _tokon)
        {
            Debug.LogFormat("_app_id:{0}", _app_id);
            if(m_agora== null)
            m_agora = new LivePlayerAgoraAudioAndVideo();
            m_agora.MineUserId = m_proxy.UserId;
            m_agora.Init(_app_id);
            m_agora.JoinLiveRoom(_tokon, m_proxy.ConnectMicphoneChannelName, (uint)m_proxy.UserId);

            _checkDeviceWork();
        }

        /// <summary>
        /// Handles EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS. It resets the timer base, shows the
        /// in-call panel where the ringing panel was dragged to, and applies the current mute flag
        /// to the engine.
        /// </summary>
        void _onJoinSuccess()
        {
            m_begin_time = Time.realtimeSinceStartup;
            m_text_time.text = "00:00:00";
            m_calling_com.visible = true;
            m_calling_com.position = m_call_com.position;

            ConnectMicphoneMediator.HandleAudioAndVideoConflict(UserConnectMicphoneState.Calling);


            _updateVideoEnabled();
        }

        /// <summary>
        /// Teacher left: sends an immediate close notification for teacher screen share before
        /// removing the call view.
        /// </summary>
        public void _onUserOffline()
        {
            Facade.ShowHint("通话已结束");
            VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[]{
                "close", 0U, ""});
            _hideAndRemove();
        }

        /// <summary>
        /// The common exit used by refusal, hang-up, timeout, errors, teacher leave and shutdown.
        /// It stops the tone, takes the view off stage and removes the mediators registered for the
        /// view key.
        /// </summary>
        void _hideAndRemove()
        {
            m_call_sound?.Stop();
            m_call_sound = null;
            ViewComponent.RemoveFromStage();
            var view = Facade.RetrieveView("ConnectVideo.Morton");
            view.RemoveMediators();
        }

        /// <summary>
        /// VideoWork is checked first, so a missing camera shows index 2 even when VideoMute is
        /// set.
        /// </summary>
        void _updateVideoState()
        {
            if (!m_student_data.VideoWork)
            {
                //相机不工作
                m_camera_controller.selectedIndex = 2;
            }
            else if (m_student_data.VideoMute)
            {
                //相机工作，屏蔽视频
                m_camera_controller.selectedIndex = 1;
            }
            else
            {
                //相机工作，正常
                m_camera_controller.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Muting stops the preview, mutes the outgoing stream and announces the local video as
        /// off; unmuting does the opposite. The announcement is a notification this mediator also
        /// listens for, which is what enables or disables its own video surface. It relies on
        /// m_agora being non-null.
        /// </summary>
        void _updateVideoEnabled()
        {
            if (m_student_data.VideoMute)
            {
                m_agora.StopPreview();
                m_agora.MuteLocalVideoStream(true);

                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
            }
            else
            {
                m_agora.StartPreview();
                m_agora.MuteLocalVideoStream(false);
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",true );
            }
        }

        /// <summary>
        /// Only AudioWork decides the mic indicator; there is no mic mute state here.
        /// </summary>
        void _updateMicState()
        {
            if (!m_student_data.AudioWork)
            {
                //麦不工作
                m_mic_controller.selectedIndex = 1;
            }
            else 
            {
                //麦工作
                m_mic_controller.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Device detection: an empty camera or mic list marks that device as not working, and any
        /// exception from the engine marks both as not working. Then both indicators are refreshed
        /// and the result is reported to the teacher. It does nothing before the engine exists.
        /// </summary>
        void _checkDeviceWork()
        {
            if (m_agora == null)
                return;

            try
            {
                DeviceInfo[] min_source = m_agora.GetVideoDevice();
                Debug.LogFormat("VideoDevice count {0}", min_source.Length);
                if (min_source.Length == 0)
                    m_student_data.VideoWork = false;
                else
                    m_student_data.VideoWork = true;

                DeviceInfo[] min_source2 = m_agora.GetMicDevice();
                Debug.LogFormat("MicDevice count {0}", min_source2.Length);
                if (min_source2.Length == 0)
                    m_student_data.AudioWork = false;
                else
                    m_student_data.AudioWork = true;
            }
            catch
            {
                m_student_data.VideoWork = false;
                m_student_data.AudioWork = false;
            }

            _updateVideoState();
            _updateMicState();
            _sendDeviceCmdMsg(m_student_data.AudioWork, m_student_data.VideoWork);
        }

        /// <summary>
        /// Returns the shared static array rather than a copy.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Switch over the interest list; a listed name with no case here is ignored.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                // The loss reported by the other side removes the view and tracks a reject with
                // failure reason "1"; unlike local hang-ups, no CMD is sent back.
                case "view_communicate_lose":
                    _hideAndRemove();
                    LitJson.JsonData json = new LitJson.JsonData();
                    json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                    json["context_contactStatus"] = "0";
                    json["context_class_id"] = IMHelper.Instance.ClassId;
                    json["context_failReason"] = "1";
                    json["context_phoneType"] = "video";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_reject", json);
                    break;
                case "EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS":
                    _onJoinSuccess();
                    break;
                case "EVENT_LIVE_ROOM_TEACHER_JOIN":
                    // Kept for EVENT_LIVE_ROOM_CAMERA, which binds the teacher surface to this
                    // connection's uid and channel.
                    m_teacher_rc = notification.Body as RtcConnection;
                    break;
                case "EVENT_LIVE_ROOM_TEACHER_LEAVE":
                    _onUserOffline();
                    break;
                // Both shutdown notifications send status 9 before removing the view.
                case "EVENT_MORTONG_SHUT_DOWN":
                    _sendConnectMicphoneCmdMsg(9);
                    _hideAndRemove();
                    break;
                case "APP_SHUTDOWN":
                    _sendConnectMicphoneCmdMsg(9);
                    _hideAndRemove();
                    break;
                // Pausing sets playback volume to 0. Resuming restores it to 100 and re-runs
                // device detection, which also re-sends the device report. Without an engine the
                // notification is ignored.
                case "APP_STATE_PAUSE":
                    bool pause = (bool)notification.Body;
                    if (m_agora == null)
                        return;
                    if (pause)
                    {
                        m_agora.AdjustVolume(0);
                    }
                    else
                    {
                        m_agora.AdjustVolume(100);
                        _checkDeviceWork();
                    }
                    break;
                // These events can bring other views forward, so the call view is moved back to
                // the front.
                case "EVT_HIDE_POPUP_LOADING":
                case "TECH_KEY_ENTER":
                case "EVENT_ENTER_SCRATCH_EXAM":
                case "EVT_BRING_CLOUD_VIEW_TO_FRONT":
                case "EVT_PYTHON_SOFT_CLASSVIEW_INITED":
                    GRoot.inst.BringToFront(ViewComponent);
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE":
                    // Example mapping: type 2 shows index 0 and type 3 index 1. Type -1 shows
                    // index 2 plus the lag hint at most once per 60 seconds: a hint at 30s, then
                    // -1 at 100s (70 > 60) shows again, but -1 at 120s (20 later) does not.
                    int type = (int)notification.Body;
                    if (type == 1 || type == 2)
                    {
                        m_net_controller.selectedIndex = 0;
                    }
                    else if (type == 3)
                    {
                        m_net_controller.selectedIndex = 1;
                    }
                    else
                    {
                        m_net_controller.selectedIndex = 2;

                        if (type == -1)
                        {
                            if (Time.realtimeSinceStartup - m_net_tips_time > 60)
                            {
                                m_net_tips_time = Time.realtimeSinceStartup;
                                Facade.ShowHint("网络卡顿");
                            }
                        }
                    }


                    break;
                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                    // The body is read as a 0–255 level, so 128 fills about 0.502 of the bar.
                    int micVolume = (int)notification.Body;
                    m_img_volume.fillAmount = (float)micVolume / 255;
                    break;
                case "EVT_PYTHON_SOFT_IDE_WEB_LOADED":
                    GRoot.inst.BringToFront(ViewComponent);
                    break;
                case "EVT_VIDEO_PLAYED":
                    ConnectMicphoneMediator.HandleVideoConflict(0.7f, false);
                    break;

                case "EVENT_LIVE_ROOM_MIC_ERROR":
                    m_student_data.AudioWork = false;
                    _updateMicState();
                    _sendDeviceCmdMsg(m_student_data.AudioWork, m_student_data.VideoWork);
                    break;
                case "EVENT_LIVE_ROOM_VIDEO_ERROR":
                    m_student_data.VideoWork = false;
                    _updateVideoState();
                    _sendDeviceCmdMsg(m_student_data.AudioWork, m_student_data.VideoWork);
                    break;
                // Gets or adds a VideoSurface on the loader's game object once and binds it to the
                // loader. Later notifications only turn it on or off; uid 0 with an empty channel
                // selects the local camera.
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    bool state = (bool)notification.Body;
                    if (m_mine_camera == null)
                    {
                        m_mine_camera = m_loader_mine_camera.displayObject.gameObject.GetComponent<VideoSurface>();
                        if (m_mine_camera == null)
                            m_mine_camera = m_loader_mine_camera.displayObject.gameObject.AddComponent<VideoSurface>();
                        m_mine_camera.SetFGUILoader(m_loader_mine_camera);
                    }
                    
                    if (state)
                    {
                        m_mine_camera.SetForUser(0, "");
                        m_mine_camera.SetEnable(true);
                    }
                    else
                        m_mine_camera.SetEnable(false);
                    break;
                // Same lazy setup for the teacher surface, shown as a remote source through the
                // connection stored on teacher join.
                case "EVENT_LIVE_ROOM_CAMERA":
                    bool state1 = (bool)notification.Body;
                    if (m_teacher_camera == null)
                    {
                        m_teacher_camera = m_loader_teacher_camera.displayObject.gameObject.GetComponent<VideoSurface>();
                        if (m_teacher_camera == null)
                            m_teacher_camera = m_loader_teacher_camera.displayObject.gameObject.AddComponent<VideoSurface>();
                        m_teacher_camera.SetFGUILoader(m_loader_teacher_camera);
                    }

                    if (state1)
                    {
                        m_teacher_camera.SetForUser(m_teacher_rc.localUid, m_teacher_rc.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                        m_teacher_camera.SetEnable(true);
                    }
                    else
                        m_teacher_camera.SetEnable(false);
                    break;
                case "EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE":
                    // The body is an object array of a bool that tells whether the device was
                    // added and the device id string.
                    object[] array = notification.Body as object[];
                    bool active = (bool)array[0];
                    string device = (string)array[1];
                    if (active)
                    {
                        m_cur_device = device;
                    }
                    else if (m_cur_device == device)
                    {
                        m_cur_device = string.Empty;
                        if (m_mine_camera != null)
                        {
                            m_mine_camera.SetEnable(false);
                        }
                    }
                    // Any device change closes the list and recounts cameras through the engine to
                    // update the camera indicator.
                    m_device_controller.selectedIndex = 0;
                    m_device_up_controller.selectedIndex = 0;

                    DeviceInfo[] min_source = m_agora.GetVideoDevice();
                    if (min_source.Length == 0)
                        m_student_data.VideoWork = false;
                    else
                        m_student_data.VideoWork = true;
                    _updateVideoState();
                    break;
                case "EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR":
                    ViewComponent.visible = false;
                    break;
                // The view is shown again only if the share-screen popup is not registered or not
                // currently showing, so it stays hidden behind an active share.
                case "EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR":
                    var view = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                    if (view == null)
                    {
                        ViewComponent.visible = true;
                    }
                    else
                    {
                        UIPopup popup = view.Object as UIPopup;
                        var popupWindow = popup?.Component as PopupWindow;
                        if (popupWindow == null || !popupWindow.isShowing)
                        {
                            ViewComponent.visible = true;
                        }
                    }
                    break;


            }

        }

        /// <summary>
        /// Shows the no-camera hint for the camera and device-list buttons when no camera works.
        /// </summary>
        async void _cameraJump()
        {
            Facade.ShowHint("没有找到摄像头设备！");
        }

        /// <summary>
        /// Rebuilds the device lists from the engine. With cameras present and nothing selected,
        /// the first id becomes current. The panel height is 13 plus 45 per row, capped at four
        /// rows: 3 cameras give 148, and 6 give 193.
        /// </summary>
        void _updateCameraDevices()
        {
            string titleInsideCamera = string.Empty;
            m_devices.Clear();
            m_deviceIds.Clear();
            DeviceInfo[] min_source = m_agora.GetVideoDevice();

            titleInsideCamera = "系统内置摄像头";
            if (min_source.Length == 0)
            {
            }
            else
            {
                for (int i = 0; i < min_source.Length; i++)
                {
                    m_devices.Add(min_source[i].deviceName);
                    m_deviceIds.Add(min_source[i].deviceId);
                }
                string curMicphone = m_cur_device;
                if (string.IsNullOrEmpty(curMicphone))
                    m_cur_device = m_deviceIds[0];
            }
            _updateDeviceName();

            int count = Mathf.Min(m_devices.Count, 4);
            int height = 13 + count * 45;
            m_device_com.height = height;
        }

        /// <summary>
        /// Fills the four fixed buttons btn0..btn3; cameras beyond the fourth are not listed, and
        /// unused buttons are hidden. Click handlers compare against curSelect as it was when the
        /// list was built, ignore the selected camera, throttle switches to one per two seconds,
        /// switch the engine device and close the list.
        /// </summary>
        void _updateDeviceName()
        {
            string curSelect = m_cur_device;
            for (int i = 0; i < 4; i++)
            {
                GButton btn = m_device_com.GetChild("btn" + i).asButton;
                if (i < m_deviceIds.Count)
                {
                    if (curSelect == m_deviceIds[i])
                        btn.GetController("state").selectedIndex = 1;
                    else
                        btn.GetController("state").selectedIndex = 0;
                    btn.text = m_devices[i];
                    btn.visible = true;
                    // Copies the loop index so each click handler keeps its own button's index
                    // rather than the final loop value.
                    int index = i;
                    // Set replaces the previous handler, so rebuilding the list does not stack
                    // handlers on the same button.
                    btn.onClick.Set(() =>
                    {
                        if (curSelect == m_deviceIds[index])
                            return;

                        if (Time.realtimeSinceStartup - m_device_change_time < 2)
                        {
                            Facade.ShowHint("摄像头设备切换太快了");
                            return;
                        }
                        m_device_change_time = Time.realtimeSinceStartup;
  
                        m_cur_device = m_deviceIds[index];
                        m_agora.SetVideoDevice(m_cur_device);
                        m_device_controller.selectedIndex = 0;
                        m_device_up_controller.selectedIndex = 0;
                    });
                }
                else
                {
                    btn.visible = false;
                }
            }
        }
    }
}
