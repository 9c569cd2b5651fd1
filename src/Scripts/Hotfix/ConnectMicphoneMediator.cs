/*
 * Runs the in-class voice call popup. It shows an incoming-call panel with answer and refuse
 * buttons, then a draggable in-call panel with a timer, network and microphone indicators and
 * volume bars, which can collapse into left or right edge tabs. OnCreate wires the widgets,
 * OnRegister shows the ringing panel and starts the per-frame _onUpdate, and answering fetches an
 * app id and token and joins the audio channel through LivePlayerAgoraAudio. A join-success
 * notification then switches to the in-call panel. Refusal, hang-up, timeout, request errors and
 * close notifications all end in _hideAndRemove, and OnRemove undoes the registration work. Static
 * helpers keep the dragged panel off the IDE web rectangles and pause or scale course video and
 * app sound channels according to the shared call state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FairyGUI;
using PureMVC.Interfaces;
using Agora.Rtc;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Application.Models;
using ScratchIDE.Proxy;
using LitJson;
using Scripts.Hotfix.Proxies;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    [VeryFS.Framework.Runtime.MVC.ViewAttribute("ConnectMicphone.Morton", 0)]
    public partial class ConnectMicphoneMediator : VeryFS.Framework.Runtime.MVC.VeryMediator
    {
        public override string MediatorName => "ConnectMicphoneMediator";

        private CourseProxy m_courseProxy;
        private AppProxy m_proxy;
        /// <summary>
        /// Volume fill images of the in-call panel, the left tab and the right tab, added in that
        /// order in OnCreate, so one mic volume notification updates all three.
        /// </summary>
        private List<GImage> m_img_volumes = new List<GImage>();

        private GComponent m_main_view;
        /// <summary>
        /// m_call_com is the ringing panel and m_calling_com the in-call panel; _onUpdate reads
        /// their visibility for the answer timeout, the edge collapse and the screenshot.
        /// </summary>
        private GComponent m_call_com;
        private GComponent m_calling_com;
        private GTextField m_text_time;
        /// <summary>
        /// Collapsed edge tabs that replace the in-call panel when it is released within 46 units
        /// of the left or right screen edge.
        /// </summary>
        private GComponent m_com_left;
        private GComponent m_com_right;
        /// <summary>
        /// net_state takes index 0 to 2 from the network quality notification; mic_state takes 0
        /// with a microphone and 1 without one.
        /// </summary>
        private Controller m_net_controller;
        private Controller m_mic_controller;

        /// <summary>
        /// Handle of the looping ring; stopped and cleared on answer, in _hideAndRemove and in
        /// OnRemove.
        /// </summary>
        ISoundInstance m_call_sound = null;

        /// <summary>
        /// Set when an edge tab is tapped. While it is set, _onUpdate collapses the panel back into
        /// a tab if the panel still sits near an edge two seconds later. A drag or a release clears
        /// it.
        /// </summary>
        bool m_check_pos = false;
        /// <summary>
        /// Offset from the touch point to the panel's top-left in UI units, taken at touch begin so
        /// the grabbed spot stays under the finger while dragging.
        /// </summary>
        Vector2 offsetPos = Vector2.zero;

        /// <summary>
        /// Starts true, so the first registration shows the normal mic state; _joinChanel sets it
        /// from the device list.
        /// </summary>
        private bool m_hasMicDevice = true;
        private LivePlayerAgoraAudio m_agora;
        /// <summary>
        /// Where the in-call panel appears after a join for non-code questions; OnRemove stores the
        /// panel's last position here.
        /// </summary>
        private Vector3 m_calling_init_pos;

        /// <summary>
        /// Volume and volume scale applied to course video and sound channels during a call; for
        /// example, a channel at 0.8 drops to 0.56.
        /// </summary>
        public const float VolumeScaleFactory = 0.7f;
        private CodeQuestionTemplate _codeQuestionTemplate;
        /// <summary>
        /// Cleared in OnRegister when a PopupMiniGameMediator exists, which makes CaptureWebView do
        /// nothing for that call.
        /// </summary>
        private bool canCaptureWebView = true;

        /// <summary>
        /// Keeps the ten-second screenshot notification to one per registration.
        /// </summary>
        private bool hasGeneScreenShotCaptured;

        public override void OnCreate()
        {
            // Wires child widgets and their handlers. Visibility and per-call state are set in
            // OnRegister.
            ViewComponent.MakeFullScreen();

            m_proxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            m_courseProxy = Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;


            m_main_view = ViewComponent;


            m_call_com = m_main_view.GetChild("call").asCom;
            (m_call_com.GetChild("agree").asGraph).onClick.Add(() =>
            {
                // Answering is refused while the app proxy reports a recording. The ringing panel
                // stays and keeps ringing.
                if (m_proxy.IsRQRecording)
                {
                    Facade.ShowHint("请先完成录音再接听", false);
                    return;
                }

                // Hiding the ringing panel also stops the 66-second timeout in _onUpdate. If
                // OnRegister is still awaiting, it also keeps OnRegister from starting the ring.
                m_call_com.visible = false;
                if (m_call_sound != null)
                    m_call_sound.Stop();
                m_call_sound = null;
                // Ends the web view capture that OnRegister began, before the call credentials are
                // requested.
                CaptureWebView(false);
                _getConnectMicphoneData();

            });
            (m_call_com.GetChild("refuse").asGraph).onClick.Add(() =>
            {
                Facade.ShowHint("已挂断", false);
                AudioModule.PlaySound("audio/refuse_call.mp3", AudioChannel.Cartoon); 
                // Restores video and sound volumes through the Refuse state, then sends command
                // code 4 and removes the view.
                HandleAudioAndVideoConflict(UserConnectMicphoneState.Refuse);
                m_proxy.SendConnectMicphoneCmdMsg(4);
                _hideAndRemove();

                // Tracking for the refuse button. contactStatus is 1 here and 0 for the in-call
                // hang-up, and both use failReason 4.
                JsonData track_json = new JsonData();
                track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                track_json["context_contactStatus"] = "1";
                track_json["context_class_id"] = IMHelper.Instance.ClassId;
                track_json["context_failReason"] = "4";
                track_json["context_phoneType"] = "audio";
                m_proxy.TrackSensorsEvent("u3d_class_assist_reject", track_json);
            });

            m_calling_com = m_main_view.GetChild("calling").asCom;
            // Records the panel's designed position. callCreatePos is static and is filled only
            // while still zero, so it keeps the position from the first panel ever created.
            m_calling_init_pos = m_calling_com.position;
            if(callCreatePos == Vector2.zero)
                callCreatePos = m_calling_com.position;
            m_calling_com.visible = false;
            m_text_time = m_calling_com.GetChild("time").asTextField;
            (m_calling_com.GetChild("hangup").asButton).onClick.Add(() =>
            {
                Facade.ShowHint("已挂断", false);
                AudioModule.PlaySound("audio/refuse_call.mp3", AudioChannel.Cartoon);
                m_proxy.SendConnectMicphoneCmdMsg(4);
                _hideAndRemove();

                JsonData track_json = new JsonData();
                track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                track_json["context_contactStatus"] = "0";
                track_json["context_class_id"] = IMHelper.Instance.ClassId;
                track_json["context_failReason"] = "4";
                track_json["context_phoneType"] = "audio";
                m_proxy.TrackSensorsEvent("u3d_class_assist_reject", track_json);
            });

            m_com_left = m_main_view.GetChild("left").asCom;
            // Tapping a tab reopens the panel flush with that edge at the tab's height and arms
            // m_check_pos. Because x = 0 is below the 46 threshold, the panel collapses back after
            // two seconds unless it is dragged.
            m_com_left.onClick.Add(() =>
            {
                m_com_left.visible = false;
                m_calling_com.SetPosition(0, m_com_left.position.y, m_calling_com.position.z);
                m_calling_com.visible = true;
                m_check_pos = true;
                m_last_check_pos_time = Time.realtimeSinceStartup;
            });
            m_com_right = m_main_view.GetChild("right").asCom;
            m_com_right.onClick.Add(() =>
            {
                m_com_right.visible = false;
                // Right edge flush: x is root width minus panel width, for example 1920 - 300 =
                // 1620.
                m_calling_com.SetPosition(GRoot.inst.width - m_calling_com.width, m_com_right.position.y, m_calling_com.position.z);
                m_calling_com.visible = true;
                m_check_pos = true;
                m_last_check_pos_time = Time.realtimeSinceStartup;
            });
            m_calling_com.dragBounds = new Rect(0, 0, GRoot.inst.width, GRoot.inst.height);
            m_calling_com.onTouchBegin.Add(x =>
            {
                // Capturing the touch keeps move and end events coming to the panel even after the
                // finger leaves it.
                x.CaptureTouch();
                // Input positions are in screen pixels; dividing by contentScaleFactor gives UI
                // units comparable with xy.
                offsetPos = m_calling_com.xy - x.inputEvent.position / GRoot.contentScaleFactor;
            });

            m_calling_com.onTouchMove.Add(x =>
            {
                // Dragging cancels the delayed edge collapse that a tab tap armed.
                m_check_pos = false;

                Vector2 newPos = x.inputEvent.position / GRoot.contentScaleFactor + offsetPos;

                // UpdateObjectPosition clamps the panel to the screen and keeps it outside the
                // nearest IDE web rectangle.
                UpdateObjectPosition(m_calling_com, newPos, ideWebRects);
            });
            m_calling_com.onTouchEnd.Add(x =>
            {
                // On release within 46 units of an edge, the panel collapses into that side's tab
                // at the same height. With a root width of 1920 and a panel width of 300, any x
                // above 1574 collapses to the right.
                if (m_calling_com.position.x < 46)
                {
                    m_com_left.visible = true;

                    m_com_left.SetPosition(m_com_left.position.x, m_calling_com.position.y, m_com_left.position.z);
                    m_calling_com.visible = false;
                }
                else if (m_calling_com.position.x + m_calling_com.width > GRoot.inst.width - 46)
                {
                    m_com_right.visible = true;

                    m_com_right.SetPosition(m_com_right.position.x, m_calling_com.position.y, m_com_right.position.z);
                    m_calling_com.visible = false;
                }

                m_check_pos = false;
            });

            // Always shows the first state of the ringing panel's mobile controller.
            m_call_com.GetController("mobile").selectedIndex = 0;

            m_net_controller = m_calling_com.GetController("net_state");
            m_mic_controller = m_calling_com.GetController("mic_state");

            m_img_volumes.Add(m_calling_com.GetChild("sound").asImage);
            m_img_volumes.Add(m_com_left.GetChild("sound").asImage);
            m_img_volumes.Add(m_com_right.GetChild("sound").asImage);

            foreach (var item in m_img_volumes)
            {
                // Bars start empty until the first mic volume notification.
                item.fillAmount = 0;
            }

            // Preloads the hang-up sound that the refuse and hang-up handlers play.
            AudioModule.LoadSound("audio/refuse_call.mp3"); 
        }

        /// <summary>
        /// Obstacle rectangles passed to UpdateObjectPosition during drags; null or empty means
        /// plain screen clamping.
        /// </summary>
        private Rect[] ideWebRects { get; set; }

        public override async void OnRegister(object[] args)
        {
            Debug.Log("PopupConnectMicphoneMediator OnRegister");

            // Recomputed on every registration: the screenshot flag, and whether web capture is
            // allowed depending on a mini game popup.
            hasGeneScreenShotCaptured = false;
            var popupMiniGameMediator = Facade.HasMediator("PopupMiniGameMediator");
            canCaptureWebView = !popupMiniGameMediator;

            m_com_left.visible = false;
            m_com_right.visible = false;
            m_call_com.visible = true;

            // Start of the 66-second answer window that _onUpdate checks.
            m_show_time = Time.realtimeSinceStartup;


            Facade.SendNotification(ConstValue.EVENT_BEGIN_CONNECTMICROPHONE);

            // _getConnectMicphoneData tests this after its request returns. OnRemove clears it, so
            // a late response does not join a channel.
            IDEProxy.IsConnectMicphone = true;
            // OnRegister is async void, so taps and notifications can run during this await and
            // the sound load below, including answer and refuse.
            await CaptureWebView(true);

            m_calling_com.visible = false;

            // When _classInfo is null, the ringing panel keeps its default avatar and name.
            if (m_proxy._classInfo != null)
            {
                if (!string.IsNullOrEmpty(m_proxy._classInfo.teacherAvatarUrl))
                    m_call_com.GetChildByPath("mask.icon").asLoader.url = m_proxy._classInfo.teacherAvatarUrl;

                (m_call_com.GetChild("name").asTextField).text = m_proxy._classInfo.teacherNickName;
            }

            // Shows the mic state found on the last join, or the normal state before any join.
            m_mic_controller.selectedIndex = m_hasMicDevice ? 0 : 1;

            // Paired with the unsubscribe in OnRemove.
            AppModule.onUpdate += _onUpdate;

            await AudioModule.LoadSound("audio/call_student.mp3");
            if (m_call_sound != null)
                m_call_sound.Stop();

            // Rings only if the call is still unanswered after the awaits; answering or refusing
            // in the meantime hid this panel.
            if (m_call_com.visible)
            {
                EventManager.FireEvent("link.sceneStatus", "played");
                EventManager.FireEvent("link.unitStatus", "played");
                // The Call state pauses a playing course video before the ring starts.
                HandleAudioAndVideoConflict(UserConnectMicphoneState.Call);
                m_call_sound = AudioModule.PlaySound("audio/call_student.mp3", AudioChannel.Cartoon); 
                m_call_sound.Loop = true;
            }


            JsonData track_json = new JsonData(); 
            track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
            track_json["context_authorizeResult"] = "0";
            track_json["context_class_id"] = IMHelper.Instance.ClassId;
            track_json["context_phoneType"] = "audio";
            m_proxy.TrackSensorsEvent("u3d_class_assist_calling", track_json);

            // Keeps the call view above popups opened later; unsubscribed in OnRemove.
            UIPopup.OnPopupShow += HandlePopupShow;

            Debug.Log("Hello 麦克风");
        }

        private void HandlePopupShow(UIPopup popup, bool isShow)
        {
            // Acts only while the view is a direct child of GRoot; the last child index is drawn
            // on top of the new popup.
            if(isShow && m_main_view.parent == GRoot.inst)
            {
                GRoot.inst.SetChildIndex(m_main_view, GRoot.inst.numChildren - 1);
            }
        }

        public override void OnRemove()
        {
            Debug.Log("PopupConnectMicphoneMediator OnRemove");
            // Undoes any hiding done by EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR, so the next call starts
            // visible.
            m_main_view.visible = true;

            // iOS player only: resets the FMOD audio, as _onJoinSuccess also does after a join.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AudioModule.ReSetFmodAudio();
            }

            IDEProxy.IsConnectMicphone = false;
            // Cleared so the next call counts as unjoined in _hideAndRemove until its join
            // succeeds.
            m_joined = false;
            Facade.SendNotification(ConstValue.EVENT_END_CONNECTMICROPHONE);

            m_proxy.ConnectMicphoneChannelName = string.Empty;

            m_call_com.visible = false;
            m_calling_com.visible = false;
            m_com_left.visible = false;
            m_com_right.visible = false;

            AppModule.onUpdate -= _onUpdate;
            UIPopup.OnPopupShow -= HandlePopupShow;


            // Releases the audio engine. The instance itself is kept, and _joinChanel reuses it.
            if (m_agora != null)
                m_agora.UnInit();


            CaptureWebView(false);

            if (m_call_sound != null)
                m_call_sound.Stop();
            m_call_sound = null;

            // Remembers the panel's last spot, so the next non-code-question call reopens it
            // there.
            m_calling_init_pos = m_calling_com.position;


            // The None state returns video volumes and sound channels to full or pre-call levels.
            HandleAudioAndVideoConflict(UserConnectMicphoneState.None);
        }

        #region msg process

        /// <summary>
        /// m_begin_time is set on join success and is the base of the call timer; m_show_time is
        /// set in OnRegister and is the base of the answer timeout.
        /// </summary>
        float m_begin_time;
        float m_show_time;
        private float m_last_update_time = 0;
        private float m_last_check_pos_time = 0;
        private bool m_joined;

        void _onUpdate()
        {
            // Runs the body at most once per second of real time, independent of Time.timeScale.
            if (Time.realtimeSinceStartup - m_last_update_time >= 1.0f)
            {
                m_last_update_time = Time.realtimeSinceStartup;

                int seconds = (int)(Time.realtimeSinceStartup - m_begin_time);
                // Formats as hours, minutes and seconds; for example, 3725 seconds shows 01:02:05.
                m_text_time.text = $"{seconds / 3600:D2}:{(seconds % 3600) / 60:D2}:{seconds % 60:D2}";


                // The ringing panel is still shown more than 66 seconds after OnRegister, so the
                // unanswered call is ended.
                if ((Time.realtimeSinceStartup - m_show_time > 66) && m_call_com.visible)
                {
                    Facade.ShowHint("接听超时，已挂断！", false);
                    _hideAndRemove();
                }

                if (m_check_pos && m_calling_com.visible)
                {
                    // The edge check runs only after the panel has stayed put for two seconds
                    // following a tab tap.
                    if (Time.realtimeSinceStartup - m_last_check_pos_time >= 2.0f)
                    {
                        m_last_check_pos_time = Time.realtimeSinceStartup;
                        if (m_calling_com.position.x < 46)
                        {
                            m_com_left.visible = true;

                            m_com_left.SetPosition(m_com_left.position.x, m_calling_com.position.y, m_com_left.position.z);
                            m_calling_com.visible = false;

                            m_check_pos = false;
                        }
                        else if (m_calling_com.position.x + m_calling_com.width > GRoot.inst.width - 46)
                        {
                            m_com_right.visible = true;

                            m_com_right.SetPosition(m_com_right.position.x, m_calling_com.position.y, m_com_right.position.z);
                            m_calling_com.visible = false;

                            m_check_pos = false;
                        }
                    }
                }


                // seconds counts from m_begin_time, so this fires once, ten or more seconds into a
                // joined call while the in-call panel is visible.
                if(m_calling_com.visible && !hasGeneScreenShotCaptured && seconds >= 10)
                {
                    VeryFS.Framework.App.Log.Info("ConnectMicrophoneMediator 10s capture screen");
                    hasGeneScreenShotCaptured = true;
                    Facade.SendNotification(ConstValue.EVT_GENE_SCREENSHOT, "learning_class_assist_reject");
                }

            }
        }

        async FSTask CaptureWebView(bool capture)
        {
            // With a mini game popup present at register, both begin and end are skipped.
            if (!canCaptureWebView)
                return;
            // Begin is awaited; end returns at once. Both pass this mediator as the owner.
            if (capture)
                await UIUtil.BeginCaptureWebView(this, true, true);
            else
                UIUtil.EndCaptureWebView(this);
        }

        /// <summary>
        /// Exceptions from the request or the join are caught below, so this async void cannot
        /// throw to its caller.
        /// </summary>
        private async void _getConnectMicphoneData()
        {
            try
            {
                {
                    {
                        // Two tracking events are sent on answer, before the credential request.
                        JsonData track_json = new JsonData();
                        track_json["context_popupType"] = "0";
                        track_json["context_class_id"] = IMHelper.Instance.ClassId;
                        track_json["context_phoneType"] = "audio";
                        m_proxy.TrackSensorsEvent("u3d_class_assist_authority", track_json);
                    }
                    //点击“开启麦克风”后，神策上报
                    JsonData track_json1 = new JsonData();
                    track_json1["context_popupType"] = "0";
                    track_json1["context_class_id"] = IMHelper.Instance.ClassId;
                    track_json1["context_authorizeResult"] = "0";
                    track_json1["context_phoneType"] = "audio";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_authorityClick", track_json1);


                    WebAPI api = WebAPI.Instance;

                    // Requests the app id and token for this user and channel; the result is read
                    // from the shared WebAPI instance's fields.
                    await api.GetConnectMicphoneData(m_proxy.UserId, m_proxy.ConnectMicphoneChannelName, "onlineclass");

                    // The request can outlast the call, because OnRemove clears this flag;
                    // returning here avoids joining a channel after removal.
                    if (!IDEProxy.IsConnectMicphone)
                    {
                        Debug.Log("ConnectMicphoneMediator _getConnectMicphoneData IsConnectMicphone false return");
                        return;
                    }

                    if (api.errorCode == 0)
                    {
                        // A missing appId or token becomes an empty string and is still passed on
                        // to the engine.
                        var data = api.requestedData["data"];
                        string appId = data.ReadString("appId", "");
                        string token = data.ReadString("token", "");

                        // The join completes later; _onJoinSuccess runs when
                        // EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS arrives.
                        _joinChanel(appId, token);

                        JsonData track_json = new JsonData();
                        track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                        track_json["context_state"] = "0";
                        track_json["context_class_id"] = IMHelper.Instance.ClassId;
                        track_json["context_phoneType"] = "audio";
                        m_proxy.TrackSensorsEvent("u3d_class_assist_answer", track_json);
                    }
                    else
                    {
                        // A non-zero error code sends command code 5 and closes the view.
                        m_proxy.SendConnectMicphoneCmdMsg(5);

                        _hideAndRemove();

                        Debug.LogErrorFormat("GetConnectMicphoneData errorCode: {0}  {1}", api.errorCode,
                            api.errorMsg);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is handled like an error code, with answer tracking state 1 in
                // place of 0.
                m_proxy.SendConnectMicphoneCmdMsg(5);

                _hideAndRemove();

                JsonData track_json = new JsonData();
                track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                track_json["context_state"] = "1";
                track_json["context_class_id"] = IMHelper.Instance.ClassId;
                track_json["context_phoneType"] = "audio";
                m_proxy.TrackSensorsEvent("u3d_class_assist_answer", track_json);

                Debug.LogErrorFormat("GetConnectMicphoneData exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sends a CMD message of type view_communicate_lose with the given status from this user
        /// to the class teacher. Failures are only logged.
        /// </summary>
        private async void _sendConnectMicphoneCmdMsg(int _status)
        {
            try
            {
                WebAPI api = WebAPI.Instance;

                var classInfo = m_proxy._classInfo;

                JsonData json = new JsonData();
                // The current Unix time in milliseconds serves as the message id.
                json["messageId"] = TimeSource.UnixTimeMilliseconds();
                json["contentType"] = "CMD";
                JsonData sub = new JsonData();
                sub["type"] = "view_communicate_lose";
                sub["status"] = _status;
                sub["errorCode"] = 0;
                json["cmdMsg"] = sub;
                await api.SendCmdMessage($"{GlobalSettings.IMReveiverPrefix}:{m_proxy.UserId}",
                    new[] { $"teacher:{classInfo.teacherId}" }, json);

                if (api.errorCode == 0)
                {
                }
                else
                {
                    Debug.LogErrorFormat("_sendConnectMicphoneCmdMsg errorCode: {0}  {1}", api.errorCode, api.errorMsg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("_sendConnectMicphoneCmdMsg exception: {0}", e.ToString());
            }
        }

        private void _joinChanel(string _app_id, string _tokon)
        {
            Debug.LogFormat("_app_id:{0}", _app_id);

            // Created once per mediator and reused across calls; Init runs on every join with the
            // fetched app id.
            if (m_agora == null)
                m_agora = new LivePlayerAgoraAudio();
            m_agora.MineUserId = m_proxy.UserId;
            m_agora.Init(_app_id);

            var mic = m_agora.GetMicDevice();
            m_hasMicDevice = true;

            // A null or empty device list switches the mic indicator to index 1, but the join
            // still goes ahead.
            if (mic == null || mic.Length == 0)
            {
                m_hasMicDevice = false;
                m_mic_controller.selectedIndex = 1;
            }
            else
            {
                m_mic_controller.selectedIndex = 0;
            }

            // Joins with the token and this call's channel name, using the user id cast to uint as
            // the engine uid.
            m_agora.JoinLiveRoom(_tokon, m_proxy.ConnectMicphoneChannelName, (uint)m_proxy.UserId);
        }

        private void _onJoinSuccess()
        {
            // Marks the join so _hideAndRemove skips the never status, and restarts the timer base
            // for _onUpdate.
            m_joined = true;
            m_begin_time = Time.realtimeSinceStartup;

            m_text_time.text = "00:00:00";

            m_calling_com.visible = true;

            // For code questions, the panel goes to callCreatePos when set, otherwise it stays
            // where it is. Other questions use m_calling_init_pos.
            CodeQuestionTemplate template = m_courseProxy?.CurQuestion?.template as CodeQuestionTemplate;
            if (template != null)
            {
                if (callCreatePos != Vector2.zero)
                {
                    m_calling_com.position = callCreatePos;
                }
            }
            else
            {
                m_calling_com.position = m_calling_init_pos;
            }


            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AudioModule.ReSetFmodAudio();
            }

            // The Calling state scales video and sound channels to VolumeScaleFactory.
            HandleAudioAndVideoConflict(UserConnectMicphoneState.Calling);
        }

        public void _onUserOffline()
        {
            Facade.ShowHint("通话已结束", false);

            //关闭老师演示视频
            VeryFacade.Instance.SendNotificationImmediately("CMD_TEACHER_SHARE_SCREEN", new object[]{ "close", (uint)0, "" });

            _hideAndRemove();
        }

        private void _hideAndRemove()
        {
            // Reports a never status only when no join succeeded during this call.
            if (!m_joined)
                EventManager.FireEvent("link.sceneStatus", "never");
            if (m_call_sound != null)
                m_call_sound.Stop();
            m_call_sound = null;
            // Detaches the view from the stage, then removes the mediators registered for this
            // view.
            ViewComponent.RemoveFromStage();

            var view = Facade.RetrieveView("ConnectMicphone.Morton");
            view.RemoveMediators();
        }

        #endregion

        /// <summary>
        /// Static, so it is shared by every instance; it holds the in-call panel position from the
        /// first OnCreate.
        /// </summary>
        private static Vector2 callCreatePos = Vector2.zero;
        internal static Vector2 _calcPosition(Vector2 pos, float width, float height)
        {
            // Clamps x to 0 through root width minus half the panel width, and y to 0 through root
            // height minus panel height. With a 1920 root and a 200-wide panel, x = 1900 becomes
            // 1820, so half the panel may extend past the right edge.
            Vector2 new_pos = pos;

            if (pos.x <= 0)
                new_pos.x = 0;
            if (pos.x >= GRoot.inst.width - width / 2.0f)
                new_pos.x = GRoot.inst.width - width / 2.0f;

            if (pos.y <= 0)
                new_pos.y = 0;
            if (pos.y >= GRoot.inst.height - height)
                new_pos.y = GRoot.inst.height - height;

            return new_pos;
        }

        internal static void UpdateObjectPosition(GObject targetObj, Vector2 targetPos, Rect[] rectParams)
        {
            // The panel's rectangle at the proposed position, used only for the overlap test.
            Rect targetRect = new Rect(targetPos.x, targetPos.y, targetObj.width, targetObj.height);
            // The nearest rectangle is chosen by distance from the proposed top-left corner.
            int index = FindNearestRectIndex(targetPos, rectParams);
            if (index == -1)
            {
                targetObj.xy = _calcPosition(targetPos, targetObj.width, targetObj.height);
                return;
            }

            Rect rect = rectParams[index];
            // When the proposed spot does not overlap the nearest rectangle, plain clamping is
            // enough.
            if (!rect.Overlaps(targetRect))
            {
                targetObj.xy = _calcPosition(targetPos, targetObj.width, targetObj.height);
                return;
            }

            float xMin = rect.xMin;
            float xMax = rect.xMax;
            float yMin = rect.yMin;
            float yMax = rect.yMax;
            float newX = targetObj.x;
            float newY = targetObj.y;
            bool snapped = false;

            // The snap tests use the panel's current position from before this move. They check
            // whether its right edge touches the rect's left, or its left edge touches the rect's
            // right, within 0.05.
            bool snapX = false;
            // For example, with the panel at x = 400, width 300, and the rect's xMin = 700, this
            // snaps with newX = 400.
            if (Math.Abs(targetObj.x + targetObj.width - xMin) < 0.05f)
            {
                newX = rect.x - targetObj.width;
                snapX = true;
            }
            if (Math.Abs(targetObj.x - xMax) < 0.05f)
            {
                newX = rect.x + rect.width;
                snapX = true;
            }
            if (snapX)
            {
                // Keeps x pinned beside the rect and follows the finger vertically, limited to one
                // panel height above or below the rect.
                targetObj.SetXY(newX, Mathf.Clamp(targetPos.y, yMin - targetObj.height, yMax + targetObj.height));
                snapped = true;
            }

            bool snapY = false;
            if (Math.Abs(targetObj.y + targetObj.height - yMin) < 0.05f)
            {
                newY = rect.y - targetObj.height;
                snapY = true;
            }
            if (Math.Abs(targetObj.y - yMax) < 0.05f)
            {
                newY = rect.y + rect.height;
                snapY = true;
            }
            if (snapY)
            {
                // Pinned above or below the rect, x follows the finger and is limited to one panel
                // width past either side.
                targetObj.SetXY(Mathf.Clamp(targetPos.x, xMin - targetObj.width, xMax + targetObj.width), newY);
                snapped = true;
            }

            // Not touching any side: the side the panel is currently on decides the new x or y. If
            // no side test matches, the panel stays where it was, and it is then clamped.
            if (!snapped)
            {
                if (targetObj.x >= rect.x + rect.width - 0.05f)
                    newX = rect.x + rect.width;
                if (targetObj.x <= rect.x - targetObj.width - 0.05f)
                    newX = rect.x - targetObj.width;
                if (targetObj.y >= rect.y + rect.height - 0.05f)
                    newY = rect.y + rect.height;
                if (targetObj.y <= rect.y - targetObj.height - 0.05f)
                    newY = rect.y - targetObj.height;

                targetObj.xy = _calcPosition(new Vector2(newX, newY), targetObj.width, targetObj.height);
            }
        }

        internal static int FindNearestRectIndex(Vector2 point, Rect[] rects)
        {
            int nearest = -1;
            // Null or empty input yields -1, which sends UpdateObjectPosition to plain clamping.
            if (rects == null || rects.Length == 0)
                return nearest;

            float minDistance = float.MaxValue;
            // The strict comparison makes ties keep the earliest index; a point inside any rect
            // has distance 0.
            for (int i = 0; i < rects.Length; i++)
            {
                float distance = DistanceToRect(point, rects[i]);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearest = i;
                }
            }
            return nearest;
        }

        internal static float DistanceToRect(Vector2 point, Rect rect)
        {
            // Clamps the point into the rect to find its nearest point. For (0,0) and a rect at
            // (10,10) sized 5x5, this gives (10,10) and a distance of about 14.14.
            Vector2 closest = new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));
            return Vector2.Distance(point, closest);
        }

        /// <summary>
        /// HandleNotification receives only the notification names listed here.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "view_communicate_lose", (ConstValue.EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS),
            (ConstValue.EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE), (ConstValue.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME),
            (ConstValue.EVT_EXIT_CLASSROOM),
            "APP_SHUTDOWN",
            ConstValue.EVT_HIDE_POPUP_LOADING,
            (ConstValue.EVENT_MORTONG_SHUT_DOWN),
            ConstValue.EVENT_LIVE_ROOM_TEACHER_LEAVE,
            ConstValue.APP_STATE_PAUSE,
            ConstValue.TECH_KEY_ENTER, ConstValue.EVENT_ENTER_SCRATCH_EXAM,
            ConstValue.EVT_BRING_CLOUD_VIEW_TO_FRONT,
            ConstValue.EVT_PYTHON_SOFT_IDE_WEB_LOADED,
            ConstValue.EVT_PYTHON_SOFT_CLASSVIEW_INITED,
            ConstValue.EVT_VIDEO_PLAYED,
            ConstValue.EVENT_LIVE_ROOM_MIC_ERROR,
            ConstValue.EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR,
            ConstValue.EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// async void: the EVT_PYTHON_SOFT_IDE_WEB_LOADED case awaits the web capture.
        /// </summary>
        public override async void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {

                case "view_communicate_lose":
                {
                    _hideAndRemove();
                    JsonData track_json = new JsonData();
                    track_json["context_channel"] = m_proxy.ConnectMicphoneChannelName;
                    track_json["context_contactStatus"] = "0";
                    track_json["context_class_id"] = IMHelper.Instance.ClassId;
                    track_json["context_failReason"] = "5";
                    track_json["context_phoneType"] = "audio";
                    m_proxy.TrackSensorsEvent("u3d_class_assist_reject", track_json);
                    break;
                }
                
                case ConstValue.EVENT_LIVE_ROOM_JOIN_CHANNEL_SUCCESS:
                    {
                        _onJoinSuccess();
                    }
                    break;
                case ConstValue.EVENT_LIVE_ROOM_TEACHER_LEAVE:
                    _onUserOffline();
                    break;

                case ConstValue.EVENT_MORTONG_SHUT_DOWN:
                    {
                        
                        // Shutdown of the scene or the app sends command code 9 before the view is
                        // removed.
                        m_proxy.SendConnectMicphoneCmdMsg(9);
                        _hideAndRemove();
                    }
                    break;
                case ConstValue.APP_SHUTDOWN:
                    {
                        {
                            m_proxy.SendConnectMicphoneCmdMsg(9);
                            _hideAndRemove();
                        }
                    }
                    break;
                case ConstValue.APP_STATE_PAUSE:
                    // The body is a bool. Before any answer no engine exists, so nothing changes.
                    bool pause = (bool) notification.Body;
                    if (m_agora == null)
                        return;
                    if (pause)
                    {
                        // 0 silences the call's playback while paused, and 100 restores it on
                        // resume.
                        m_agora.AdjustVolume(0);
                    }
                    else
                    {
                        m_agora.AdjustVolume(100);
                    }

                    break;
                case ConstValue.EVT_HIDE_POPUP_LOADING:
                case ConstValue.TECH_KEY_ENTER:
                case ConstValue.EVENT_ENTER_SCRATCH_EXAM:
                case ConstValue.EVT_BRING_CLOUD_VIEW_TO_FRONT:
                case ConstValue.EVT_PYTHON_SOFT_CLASSVIEW_INITED:
                    // Each of these notifications puts the call view back on top of GRoot.
                    GRoot.inst.BringToFront(ViewComponent);
                    break;
                case ConstValue.EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE:
                {
                    // Quality 1 or 2 shows index 0, 3 shows index 1, and any other value shows
                    // index 2.
                    int type = (int)notification.Body;
                    if (type == 1 || type==2)
                    {
                        //优质   良好
                        m_net_controller.selectedIndex = 0;
                    }
                    else if (type == 3)
                    {
                        //一般
                        m_net_controller.selectedIndex = 1;
                    }
                    else
                    {
                        //差
                        m_net_controller.selectedIndex = 2;
                    }
                }
                    break;
                case ConstValue.EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME:
                {
                    int micVolume = (int)notification.Body;
                    foreach (var item in m_img_volumes)
                    {
                        // The body spans 0 to 255; 128, for example, fills each bar to about 0.5.
                        item.fillAmount = micVolume / 255.0f;
                    }
                }
                    break;
                case ConstValue.EVT_PYTHON_SOFT_IDE_WEB_LOADED:
                {
                    GRoot.inst.BringToFront(ViewComponent);
                    // After the IDE web page reloads, web capture restarts only while the call is
                    // still ringing.
                    if (!m_call_com.visible)
                    {
                        return;
                    }

                    await CaptureWebView(true);
                    break;
                }
                case ConstValue.EVT_VIDEO_PLAYED:
                    // A video that starts during a call gets the call's volume scale; the current
                    // state decides the effect.
                    HandleVideoConflict(volumeScaleFactory: VolumeScaleFactory);
                    break;
                case ConstValue.EVENT_LIVE_ROOM_MIC_ERROR:
                    Facade.ShowHint( "没有麦克风权限，不能连麦哦！", false);
                    // Missing microphone permission sends command code 3 and ends the call.
                    m_proxy.SendConnectMicphoneCmdMsg(3);
                    _hideAndRemove();
                    break;
                case ConstValue.EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR:
                {
                    // Hides the view without ending the call; EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR or
                    // OnRemove shows it again.
                    m_main_view.visible = false;
                    break;
                }
                case ConstValue.EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR:
                {
                    // The view is shown again unless the share-screen popup exists and its window
                    // is showing.
                    ViewComponent view = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                    if (view == null)
                    {
                        m_main_view.visible = true;
                    }
                    else
                    {
                        UIPopup popup = view.Object as UIPopup;
                        PopupWindow popupWindow = popup?.Component as PopupWindow;
                        if (popupWindow == null || !popupWindow.isShowing)
                        {
                            m_main_view.visible = true;
                        }
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// The call state shared across the app; HandleVideoConflict chooses its branch from it.
        /// </summary>
        public static UserConnectMicphoneState CurreUserConnectMicphoneState { get; set; }
        /// <summary>
        /// When false, HandleVideoConflict leaves all video and sound volumes untouched.
        /// </summary>
        public static bool IsHandleAudioConflict = true;

        /// <summary>
        /// Records the new call state and applies it to the players: an incoming call (Call)
        /// pauses the course video, an ongoing call scales the volumes by VolumeScaleFactory, and
        /// None or Refuse restore them.
        /// </summary>
        public static void HandleAudioAndVideoConflict(UserConnectMicphoneState state)
        {
            // Only Call passes isCall true, which makes HandleVideoConflict pause the playing
            // video rather than scale it.
            CurreUserConnectMicphoneState = state;
            HandleVideoConflict(VolumeScaleFactory, state == UserConnectMicphoneState.Call);
        }

        public static void HandleVideoConflict(float volumeScaleFactory, bool isCall = false)
        {
            if(!IsHandleAudioConflict)
                return;
                
            var videoPlayerControl = VideoPlayerControl.Current;
            var uiNewVideoPlayer = UINewVideoPlayer.Current;

            // The branch follows the stored state, so a call from EVT_VIDEO_PLAYED acts the same
            // way as the last state change.
            if (CurreUserConnectMicphoneState == UserConnectMicphoneState.Call)
            {
                // 优先处理课件视频
                if (uiNewVideoPlayer != null && !uiNewVideoPlayer.Paused)
                {
                    // isAutoPause is set only around the simulated pause click, then cleared.
                    if (isCall)
                    {
                        uiNewVideoPlayer.isAutoPause = true;
                        uiNewVideoPlayer.pause?.onClick.Call();
                        uiNewVideoPlayer.isAutoPause = false;
                    }
                    else
                    {
                        // With isCall false while ringing, a video that just started is scaled and
                        // not paused.
                        if (uiNewVideoPlayer.mPlayer != null)
                            uiNewVideoPlayer.mPlayer.volume = volumeScaleFactory;
                    }
                }
                else if (videoPlayerControl != null && videoPlayerControl.IsPlaying)
                {
                    if (videoPlayerControl.VideoPlayer != null)
                    {
                        if (isCall)
                        {
                            videoPlayerControl.VideoPlayer?.Pause(true);
                        }
                        else
                        {
                            if (videoPlayerControl.VideoPlayer != null)
                                videoPlayerControl.VideoPlayer.volume = volumeScaleFactory;
                        }
                    }
                }
                
                // The static scale factors and the sound channels change even when no player was
                // found.
                UINewVideoPlayer.volumeScaleFactory = volumeScaleFactory;
                VideoPlayerControl.VolumeScaleFactory = volumeScaleFactory;
                SetAudioSource(volumeScaleFactory);
            }
            else if(CurreUserConnectMicphoneState == UserConnectMicphoneState.Calling)
            {
                // During a call, only one of the two course players is scaled, preferring
                // UINewVideoPlayer; IVideoPlayer.CurrentVideoPlayer is scaled as well.
                if (uiNewVideoPlayer != null && uiNewVideoPlayer.mPlayer != null)
                {
                    uiNewVideoPlayer.mPlayer.volume = volumeScaleFactory;
                    UINewVideoPlayer.volumeScaleFactory = volumeScaleFactory;
                }
                else if (videoPlayerControl != null && videoPlayerControl.VideoPlayer != null)
                {
                    videoPlayerControl.VideoPlayer.volume = volumeScaleFactory;
                    VideoPlayerControl.VolumeScaleFactory = volumeScaleFactory;
                }
                
                if(IVideoPlayer.CurrentVideoPlayer != null)
                    IVideoPlayer.CurrentVideoPlayer.volume = volumeScaleFactory;
                SetAudioSource(volumeScaleFactory);
            }
            else if (CurreUserConnectMicphoneState == UserConnectMicphoneState.None)
            {
                // None and Refuse behave the same: scale factors, volumes and sound channels
                // return to 1.
                UINewVideoPlayer.volumeScaleFactory = 1;
                VideoPlayerControl.VolumeScaleFactory = 1;
                
                if (uiNewVideoPlayer != null && uiNewVideoPlayer.mPlayer != null)
                {
                    uiNewVideoPlayer.mPlayer.volume = 1;
                }
                else if (videoPlayerControl != null && videoPlayerControl.VideoPlayer != null)
                {
                    videoPlayerControl.VideoPlayer.volume = 1;
                }
                
                if(IVideoPlayer.CurrentVideoPlayer != null)
                    IVideoPlayer.CurrentVideoPlayer.volume = 1;
                
                SetAudioSource(1);
            }
            else if (CurreUserConnectMicphoneState == UserConnectMicphoneState.Refuse)
            {
                UINewVideoPlayer.volumeScaleFactory = 1;
                VideoPlayerControl.VolumeScaleFactory = 1;
                
                if (uiNewVideoPlayer != null && uiNewVideoPlayer.mPlayer != null)
                {
                    uiNewVideoPlayer.mPlayer.volume = 1;
                }
                else if (videoPlayerControl != null && videoPlayerControl.VideoPlayer != null)
                {
                    videoPlayerControl.VideoPlayer.volume = 1;
                }
                
                if(IVideoPlayer.CurrentVideoPlayer != null)
                    IVideoPlayer.CurrentVideoPlayer.volume = 1;
                SetAudioSource(1);
            }
        }

        /// <summary>The sound channels' volumes from before a call lowered them (null while none is lowered).</summary>
        private static Dictionary<AudioChannel, float> _volumesBeforeCall;

        /// <summary>
        /// Sets the app's sound channels to <paramref name="volumeScale"/> of their volumes from
        /// before the call; 1 gives every channel its old volume back.
        /// </summary>
        private static void SetAudioSource(float volumeScale)
        {
            // The first scale below 1 snapshots each channel's volume. With a channel at 0.8,
            // scaling by 0.7 sets 0.56; a repeated 0.7 still uses 0.8, so the drop never
            // compounds.
            if (_volumesBeforeCall == null)
            {
                // A restore with no snapshot leaves the channel volumes untouched.
                if (volumeScale >= 1f)
                {
                    return;
                }
                _volumesBeforeCall = new Dictionary<AudioChannel, float>();
                foreach (AudioChannel channel in Enum.GetValues(typeof(AudioChannel)))
                {
                    _volumesBeforeCall[channel] = AudioModule.GetVolume(channel);
                }
            }
            foreach (KeyValuePair<AudioChannel, float> pair in _volumesBeforeCall)
            {
                AudioModule.ChangeVolume(pair.Value * volumeScale, pair.Key);
            }
            if (volumeScale >= 1f)
            {
                // A scale of 1 wrote the snapshot back, so dropping it lets the next call take a
                // fresh snapshot.
                _volumesBeforeCall = null;
            }
        }
    }
}
