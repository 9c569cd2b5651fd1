/*
 * Shows a text popup whose OK button hides the window and, when the learning unit enables TTS,
 * voices an error text through a speech service. Registration reads the unit's TTS flag and logs
 * an analytics event. Given error text and type in the arguments, it starts WaitText2Speech, which
 * requests speech, polls for the result and then autoplays the returned URLs via ClickErrorVioce.
 * ClickErrorVioce plays the URLs one after another and also acts as the voice button's stop
 * toggle. A request counter, bumped by each request and by OnRemove, lets an unfinished request
 * see it is out of date and drop its result; OnRemove also clears playback state.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using SensorsAnalytics;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    [VeryFS.Framework.Runtime.MVC.View("PopupTextView.Common")]
    public class PopupTextViewMediator : PopupContentViewMediator
    {
        public override string MediatorName { get { return "PopupTextViewMediator"; } }

        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LEAVE_QUESTION",
            "EVT_AUDIO_STOPPED",
            "ESCAPEKEYDOWN",
            "EVT_IDE_SHOW_MSG_BOX",
        };
        protected GComponent _mainView;
        protected GButton _btnOk;

        /// <summary>
        /// Task id returned by the speech request and used when polling for its result.
        /// </summary>
        private string taskId = string.Empty;
        /// <summary>
        /// Voice URLs in play order; filled by WaitText2Speech and cleared at each new request and
        /// on removal.
        /// </summary>
        private List<string> audioUrls = new List<string>();
        /// <summary>
        /// True while a speech request or its polling is outstanding; taps during that time only
        /// show a hint.
        /// </summary>
        private bool isWaitingSpeechReturn = false;
        /// <summary>
        /// Set once URLs arrive and cleared on removal; the playback loop stops when it is false.
        /// </summary>
        private bool isCanPlay = false;
        private bool enableTts;
        /// <summary>
        /// Set by a tap during playback so that the loop stops before its next URL.
        /// </summary>
        private bool isNeedStop = false;
        /// <summary>
        /// Each speech request takes the next value, and OnRemove also bumps it, so an older
        /// request sees a mismatch after its awaits and returns.
        /// </summary>
        private int speechRequestId = 0;
        /// <summary>
        /// True from the start of the playback loop until it ends, so a tap during a download
        /// between URLs still counts as a stop.
        /// </summary>
        private bool isPlayLoopRunning = false;

        private GButton btn_error_voice;
        private GImage flag_ai_text;

        private AudioPlayer _audioPlayer;

        /// <summary>
        /// Time of registration; voice-play events report the seconds elapsed since then.
        /// </summary>
        private DateTime openTime;
        private string errorInfo = string.Empty;
        private System.Collections.Generic.List<CodeCommonPiece> contentPieces = new List<CodeCommonPiece>();

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, " OnCreate");
            base.OnCreate();

            _mainView = Window.contentPane;
            _btnOk = _mainView.GetChild("btn_ok").asButton;
            _btnOk.onClick.Set(() => { Window.Hide(); });

            flag_ai_text = _mainView.GetChild("flag_ai_text").asImage;
            btn_error_voice = _mainView.GetChild("btn_error_voice").asButton;
            // The voice button passes isAuto false, so its taps are tracked as manual.
            btn_error_voice.onClick.Add(async () => { await ClickErrorVioce(false); });
        }

        #region TTS 
        /// <summary>
        /// Snapshots the error text and pieces, clears old URLs and claims a new request id before
        /// the first await. A "success" status plays the URLs at once. Any other status starts
        /// polling every 500 ms for up to 20 attempts, until a success arrives or the id goes out
        /// of date. If the first request returns a non-zero errorCode, nothing is fetched and the
        /// waiting flag stays cleared, so the next tap requests again.
        /// </summary>
        public async FSTask WaitText2Speech()
        {
            var taskContent = errorInfo;
            var templateCodeContentPieces = contentPieces;

            WebAPI ins = WebAPI.Instance;

            var appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = this.Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            var learningProxy = courseProxy.LearningProxy;
            audioUrls.Clear();
            var requestId = ++speechRequestId;
            isWaitingSpeechReturn = true;

            await ins.PythonErrorText2Speech(taskContent,
                appProxy.UserId.ToString(), //用户Id
                learningProxy.UnitId, //模块Id
                courseProxy.CurQuestion.id, //题目Id
                appProxy.CourseData.LearningTemplateId,
                templateCodeContentPieces);

            // A newer request or OnRemove changed the counter during the await, so this result is
            // dropped and the flags are left untouched.
            if (requestId != speechRequestId)
                return;
            isWaitingSpeechReturn = false;
            if (ins.errorCode == 0)
            {
                var data = ins.requestedData["data"];
                taskId = data.ReadString("taskId");

                var status = data.ReadString("status");

                //成功
                if (status == "success")
                {
                    var urls = data["urls"];

                    //单挑语音
                    for (int i = 0; i < urls.Count; i++)
                    {
                        var url = urls[i].ToString();

                        if (!string.IsNullOrEmpty(url))
                        {
                            audioUrls.Add(url);
                        }
                    }
                    isCanPlay = true;
                    // Not awaited: playback runs on its own and is tracked as automatic.
                    ClickErrorVioce();
                }
                //pending推理转圈，等一下再轮询接口
                else
                {
                    int timeOut = 0;
                    // Set again because it was cleared before the status was read; the polling
                    // loop runs only while it stays true.
                    isWaitingSpeechReturn = true;
                    while (timeOut < 20 && isWaitingSpeechReturn)
                    {
                        try
                        {
                            //step2 获取语音结果接口
                            await ins.CheckText2SpeechSubmit(appProxy.UserId.ToString(), taskId);
                            if (requestId != speechRequestId)
                                return;

                            if (ins.errorCode == 0)
                            {
                                var resultData = ins.requestedData["data"];

                                var status_2 = resultData.ReadString("status");

                                if (status_2 == "success")
                                {
                                    isWaitingSpeechReturn = false;
                                    //解析URL
                                    if (resultData["urls"] != null && resultData["urls"].Count > 0)
                                    {
                                        var urls = resultData["urls"];
                                        for (int i = 0; i < urls.Count; i++)
                                        {
                                            var url = urls[i].ToString();

                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                audioUrls.Add(url);
                                                Debug.Log("轮询音频结果+  " + url);

                                            }
                                        }

                                        isCanPlay = true;
                                        ClickErrorVioce();
                                        //播放语音url
                                    }
                                    // Clearing the flag first makes this continue leave the loop.
                                    // A success with no URLs also ends polling, leaving the list
                                    // empty so the next tap requests again.
                                    continue;
                                }
                            }

                            // Reached on a non-success status or a non-zero errorCode; both cases
                            // wait and retry.
                            await FSTask.Delay(500);


                            timeOut++;
                            // After the 20th attempt, roughly 20 × 500 ms of waiting plus request
                            // time, the flag is cleared only if this request is still current, so
                            // a newer request's flag is not touched.
                            if (timeOut >= 20 && requestId == speechRequestId)
                                isWaitingSpeechReturn = false;
                        }
                        catch (Exception exc)
                        {
                            // Any exception during polling ends it; the waiting flag is cleared,
                            // so a later tap requests the voice again.
                            Debug.LogException(exc);
                            if (requestId == speechRequestId)
                                isWaitingSpeechReturn = false;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends learning_class_py_voice_play with the shared track properties. Example: a play
        /// 12.5 s after the popup opened gives a context_time of "12.5", while a failure gives "".
        /// is_success uses bool.ToString, so it is "True" or "False".
        /// </summary>
        private void TrackPlayEvent(bool isAuto = true, bool isSuccess = true)
        {
            var endTime = System.DateTime.Now;
            var timeDelta = endTime - openTime;
            var popupAutoPlayProperties = this.BuildTrackProperties();
            //朗读方式 方式
            popupAutoPlayProperties["method"] = isAuto ? "automatic" : "manual";
            //是否成功 is_success 
            popupAutoPlayProperties["is_success"] = isSuccess.ToString();
            //答题时长 context_time 单位:秒 ；如果朗读失败该字段置空。
            popupAutoPlayProperties["context_time"] = isSuccess ? timeDelta.TotalSeconds.ToString() : "";
            var appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.FillCommonTrackProperties(popupAutoPlayProperties, true);
            SensorsDataAPI.Track("learning_class_py_voice_play", popupAutoPlayProperties);
        }

        /// <summary>
        /// Entry point for both the tap handler and autoplay. While a request is pending, or with
        /// no URLs, it shows a hint and logs a failed play; with no URLs it also starts a new
        /// request without awaiting it. If audio is playing or the loop is running, the call stops
        /// playback and flags the loop to stop. Otherwise it plays each URL in order, downloading
        /// it once the player is idle; while the player is busy, i-- retries the same URL after 100
        /// ms, so each clip waits for the previous one.
        /// </summary>
        private async FSTask ClickErrorVioce(bool isAuto = true)
        {
            if (isWaitingSpeechReturn)
            {
                Facade.ShowHint("语音还未生成，请稍等");
                TrackPlayEvent(isAuto, false);
                return;
            }
            if (audioUrls.Count == 0)
            {
                Facade.ShowHint("语音还未生成，请稍等");
                TrackPlayEvent(isAuto, false);
                WaitText2Speech();
                return;
            }
            if (_audioPlayer == null)
                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            btn_error_voice.GetTransition("play").Stop();
            if (_audioPlayer.IsPlaying || isPlayLoopRunning)
            {
                _audioPlayer.Stop();
                isNeedStop = true;
                return;
            }
            isNeedStop = false;
            isPlayLoopRunning = true;
            this.TrackPlayEvent(isAuto, true);
            for (int i = 0; i < audioUrls.Count; i++)
            {
                if (!isCanPlay || isNeedStop)
                    break;
                if (!_audioPlayer.IsPlaying)
                {
                    string url = audioUrls[i];
                    // The download is awaited, so a stop or close that happens during it is
                    // checked again once it completes.
                    var audioClip = await WebRequestUtil.GetAudioClip(url, UnityEngine.AudioType.MPEG, false, null, true);
                    if (!isCanPlay || isNeedStop)
                        break;
                    // A value of -1 repeats the button's play transition until one of the Stop
                    // calls on it ends it.
                    btn_error_voice.GetTransition("play").Play(-1, 0f, null);
                    _audioPlayer.Play(url, audioClip);
                }
                else
                {
                    i--;
                }
                await FSTask.Delay((int)(100));
            }

            // Waits for the last clip to finish; isCanPlay going false on removal ends the wait
            // early.
            while (isCanPlay && _audioPlayer.IsPlaying)
            {
                await FSTask.Delay((int)(100));
            }
            btn_error_voice.GetTransition("play").Stop();
            isPlayLoopRunning = false;
        }
        #endregion

        /// <summary>
        /// Moves the window to the modal layer's current index among GRoot's children, but only
        /// when that layer is visible and found there.
        /// </summary>
        private void OnAddToStage()
        {
            var modalLayer = GRoot.inst.GetModleLayer(Window.contentPane);

            var index = GRoot.inst.GetChildIndex(modalLayer);
            if (modalLayer.visible && index >= 0)
            {
                GRoot.inst.SetChildIndex(Window, index);
            }
        }

        /// <summary>
        /// Starts from common properties from AppProxy, then adds unit, element, chapter, node and
        /// course properties from the learning proxy; shared by the popup-open and voice-play
        /// events.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> BuildTrackProperties()
        {
            var appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            var props = appProxy.BuildCommonTrackProperties(true);
            Proxies.CourseProxy courseProxy = (Proxies.CourseProxy)Facade.RetrieveProxy("CourseProxy");
            courseProxy.LearningProxy.FillMortonUnitCommonProperties(props);
            courseProxy.LearningProxy.FillMortonElementCommonProperties(props);
            //目前tab的chapter名字
            courseProxy.LearningProxy.FillMortonChapterCommonProperties(props);
            //目前tab的节名字
            courseProxy.LearningProxy.FillMortonNodeCommonProperties(props);
            courseProxy.LearningProxy.FillCourseCommonProperties(props);
            return props;
        }

        /// <summary>
        /// Optional args: args[2] sets the OK button's title when there are at least 3. When there
        /// are at least 5 and TTS is enabled, args[3] as the piece type and args[4] as the error
        /// text start speech generation.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, " OnRegister");
            Facade.SendNotification("EVT_HIDE_PROMPT_VIEW");

            base.OnRegister(args);

            _imgTxtMixViewControl?.Init();

            openTime = System.DateTime.Now;
            var appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            var detailInfo = appProxy?.GetLearningUnitDetailItem();
            // TTS stays off when there is no AppProxy or no unit detail.
            this.enableTts = detailInfo != null ? detailInfo.enableTts : false;
            if (args != null && args.Length >= 3)
            {
                _btnOk.title = (string)args[2];
            }

            btn_error_voice.visible = enableTts;
            flag_ai_text.visible = enableTts;

            var properties = BuildTrackProperties();
            // isHave records whether TTS is enabled, as "True" or "False".
            properties["isHave"] = enableTts.ToString();

            SensorsDataAPI.Track("learning_class_py_error_popup", properties);

            //弹窗显示时 去语音后台拿语音链接
            if (args!=null&&args.Length >= 5 && enableTts)
            {
                //获取ai生成错误信息
                errorInfo = (string)args[4];
                var errorInfoType = (string)args[3];
                //触发ai生成语音
                contentPieces = new List<CodeCommonPiece>();
                var code = new PythonSoftContentPiece();
                code.type = errorInfoType;
                code.content = errorInfo;
                contentPieces.Add(code);
                // The audio player is assigned here, or on first playback if still unset. The voice button is visible only
                // when TTS is enabled.
                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
                // Not awaited; registration continues while the request runs.
                this.WaitText2Speech();

            }

            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupTextView.Common", null);
        }

        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            list.AddRange(PopupTextViewMediator.notificationInterests);
            list.AddRange(ImgTxtMixViewControl.ListNotificationInterests);
            return list.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                // IDE运行时,用户点击返回，弹出了结束运行的弹窗，点击确认的时候,该框自然消失
                case "ESCAPEKEYDOWN":
                // 测试课.解决题目的时候按 Esc 退出
                case "EVT_IDE_SHOW_MSG_BOX":
                    // IDE运行时, 该弹窗不应当显示
                    this.Hide();
                    break;
                default:
                    break;
            }

            _imgTxtMixViewControl?.HandleNotification(notification);
        }


        /// <summary>
        /// Bumping the counter makes any request still awaiting drop its result, and clearing
        /// isCanPlay ends a running playback loop.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, " OnRemove");
            base.OnRemove();
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupTextView.Common", null);

            #region TTS 清除状态
            //停止轮询
            isWaitingSpeechReturn = false;
            speechRequestId++;
            //播放播状态置为 false
            isCanPlay = false;
            //停止语音播放
            _audioPlayer?.Stop();
            //清空语音地址
            audioUrls?.Clear();
            //清除错误语音按钮状态
            btn_error_voice.GetTransition("play").Stop();
            #endregion
        }

    }
}
