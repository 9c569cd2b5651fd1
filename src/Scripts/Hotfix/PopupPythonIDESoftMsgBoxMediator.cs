/*
 * Drives the full-screen popup shown after a Python run. OnCreate must run first, because it
 * caches the three boxes, their buttons and two list-item template URLs. OnRegister takes a
 * CodeCommonErrorInfo from args[0], selects the OJ success (or gold-reward success), OJ error or
 * plain error page through the boxType controller, and fills it. Error text is split into a
 * display part and a speech part. When speech is enabled, currentTtsText is streamed through
 * PuppyBotAPI into a PCMPlayer, and isAudioPlaying is shared by the voice buttons, the completion
 * event and a polling loop. OnRemove stops speech and tears down the effect and the player.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Scripts.Hotfix.PuppyBot;
using Scripts.Hotfix.PuppyBot.Core;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The window property casts ViewComponent to PopupWindow, so this view must be a PopupWindow,
    /// otherwise window is null and OnCreate throws on its first use.
    /// </summary>
    [View("PopupSoftPythonMsgBox.PythonIDE")]
    public class PopupPythonIDESoftMsgBoxMediator : VeryMediator
    {
        private GComponent ojErrorBox;
        private GComponent ojSuccessBox;
        private GComponent errorMsgBox;
        private GComponent ojSuccessBox2;
        /// <summary>
        /// Created only in the gold-reward success path of OnRegister and disposed in OnRemove; it
        /// stays null for every other page.
        /// </summary>
        private OJChallengeCompleteView2 _ojChallengeCompleteView;
        GComponent _rootView;
        private Controller boxTypeController;

        protected GLoader3D caidaiLoader;
        protected UISpineLoader caidaiSpine;
        /// <summary>
        /// Template URLs of the error-text row and the input/output row, read in OnCreate so
        /// SetErrorBox can add those rows back from the pool after trimming the list.
        /// </summary>
        private string childErrResUrl;
        private string childInOutResUrl;

        private AppProxy appProxy;
        private GButton btn_error_voice;
        private GImage flag_ai_text;
        private GButton btn_error_voice_oj;
        private GImage flag_ai_text_oj;
        /// <summary>
        /// Created together with pcmPlayerObj in OnRegister; OnRemove destroys the object and
        /// clears both fields, so the next registration builds a fresh player.
        /// </summary>
        private PCMPlayer pcmPlayer;
        private GameObject pcmPlayerObj;
        private string taskId = string.Empty;
        /// <summary>
        /// True from StartStreamTTS until StopTTS or the player's completion event clears it.
        /// ClickErrorVoice uses it to turn a second tap into a stop, and AwaitAudioComplete polls
        /// it.
        /// </summary>
        private bool isAudioPlaying = false;
        /// <summary>
        /// Speech text for the current popup. When it is empty, auto-play is skipped and a tap on a
        /// voice button only shows a hint.
        /// </summary>
        private string currentTtsText = string.Empty;
        public override string MediatorName => "PopupPythonIDESoftMsgBoxMediator";
        private PopupWindow window => ViewComponent as PopupWindow;
        public static bool IsVisible = false;
        private CodeCommonErrorInfo curPythonErrorInfo;

        /// <summary>
        /// Recomputed in each OnRegister, either from the learning unit or from teacher prepython
        /// mode. ttsVoice is passed to AIDogProxy.GetVoiceNameDef when speech starts.
        /// </summary>
        private bool enableTts = false;
        private string ttsVoice = string.Empty;
        /// <summary>
        /// Set when a speech-enabled popup registers; TrackPlayEvent reports the seconds elapsed
        /// since then.
        /// </summary>
        private DateTime openTime;

        /// <summary>
        /// Empty, so the interests come only from ClassViewController in ListNotificationInterests.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] { };

        /// <summary>
        /// 将后端返回的错误文本分为两段：
        /// 第一段保留完整原始内容，用于页面富文本展示；
        /// 第二段只保留数字和纯文本，用于TTS播报。
        /// </summary>
        private static void SplitErrorForDisplayAndTts(string rawError, out string displayText, out string ttsText)
        {
            PythonSoftUtil.SplitForDisplayAndTts(rawError, out displayText, out ttsText);
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Clicking the popup does not bring it in front of other windows.
            window.bringToFontOnClick = false;
            // Replaces the show animation with a callback that does nothing.
            window.onShowAnimation = (pop) =>
            {

            };
            this.ViewComponent.MakeFullScreen();
            _rootView = window.contentPane;
            
            // Children 3 and 4 of error_list act as templates for the error-text and input/output
            // rows. Their URLs are captured here because SetErrorBox later returns every child
            // from index 3 onward to the pool.
            ojErrorBox = _rootView.GetChild("ojErrorBox").asCom;
            var error_list = ojErrorBox.GetChild("error_list").asList;
            childErrResUrl = error_list.GetChildAt(3).resourceURL;
            childInOutResUrl = ((error_list.GetChildAt(4) as GComponent)).resourceURL;
            
            ojSuccessBox = _rootView.GetChild("ojSuccessBox").asCom;
            ojSuccessBox2 = _rootView.GetChild("ojSuccessBox2").asCom;
            caidaiLoader = ojSuccessBox.GetChild("caidai").asLoader3D;
            errorMsgBox = _rootView.GetChild("errorMsgBox").asCom;

            // The boxType pages used in OnRegister are index 0 for OJ success, 1 for OJ error, 2
            // for the normal error, and the page named ojSuccess2 for the gold-reward success
            // view.
            boxTypeController =  _rootView.GetController("boxType");
            // ojErrorBox
            var btn_retry = ojErrorBox.GetChild("btn_retry").asButton;
            // Retry hides the popup and sends EVT_IDE_LAYER_BOTTOM; the error boxes close with
            // this same pair of calls.
            btn_retry.onClick.Add(() =>
            {
                window.Hide();
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
            });

            var btn_homework = ojErrorBox.GetChild("btn_homework").asButton;
            // Uses the same close sequence as retry, then delivers the homework-submit
            // notification synchronously with a false argument.
            btn_homework.onClick.Add(() =>
            {
                window.Hide();
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
                // 答案错误先不提交
                VeryFacade.Instance.SendNotificationImmediately("EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK", false);
            });

            // ojSuccessBox
            var btn_next = ojSuccessBox.GetChild("btn_next").asButton;
            btn_next.onClick.Add(() =>
            {
                OnClickBtnNext();
            });

            // errorMsg
            var btn_error_retry = errorMsgBox.GetChild("btn_retry").asButton;
            btn_error_retry.onClick.Add(() =>
            {
                window.Hide();
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
            });

            // error voice button (errorMsgBox)
            btn_error_voice = errorMsgBox.GetChild("btn_error_voice").asButton;
            // Both voice buttons call the handler with isAuto false, so the play is tracked as
            // manual and a tap during playback stops it.
            btn_error_voice.onClick.Add(() =>
            {
                ClickErrorVoice(false);
            });

            flag_ai_text = errorMsgBox.GetChild("flag_ai_text").asImage;

            // error voice button (ojErrorBox)
            btn_error_voice_oj = ojErrorBox.GetChild("btn_error_voice").asButton;
            btn_error_voice_oj.onClick.Add(() =>
            {
                ClickErrorVoice(false);
            });

            flag_ai_text_oj = ojErrorBox.GetChild("flag_ai_text").asImage;
            // Cached here; StartStreamTTS reads the user id and token from it, and OnRegister
            // reads the learning unit.
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        /// <summary>
        /// Builds a voice-play event. The method is "automatic" or "manual", is_success is sent as
        /// text, and context_time is the seconds since openTime (opened 2.5 s ago gives "2.5") or
        /// empty when isSuccess is false. The only caller leaves isSuccess at true.
        /// </summary>
        private void TrackPlayEvent(bool isAuto = true, bool isSuccess = true)
        {
            DateTime curTime = DateTime.Now;
            TimeSpan spent = curTime - openTime;
            var properties = this.BuildTrackProperties();
            properties["method"] = isAuto ? "automatic" : "manual";
            properties["is_success"] = isSuccess.ToString();
            properties["context_time"] = isSuccess ? spent.TotalSeconds.ToString() : "";
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_py_voice_play", properties);
        }

        /// <summary>
        /// Works as a toggle. With no speech text it shows a hint. While audio is playing it stops
        /// playback. Otherwise it tracks the event and starts streaming. OnRegister uses the
        /// default isAuto true for auto-play.
        /// </summary>
        private void ClickErrorVoice(bool isAuto = true)
        {
            if (string.IsNullOrEmpty(currentTtsText))
            {
                Facade.ShowHint("没有可播放的语音文本", false);
                return;
            }

            if (isAudioPlaying)
            {
                StopTTS();
                return;
            }
            TrackPlayEvent(isAuto);
            StartStreamTTS(currentTtsText);
        }

        private void StartStreamTTS(string text)
        {
            // 先停止其他可能在播放的声音（MusicChannel、VoiceChannelBottom）
            Facade.SendNotification("EVT_BROADCAST_AUDIO");
            
            // The flag and the looping play transitions are set before the request is sent, so
            // both buttons show playback while the stream is still connecting.
            isAudioPlaying = true;
            
            // 设置按钮为播放中状态
            btn_error_voice.GetTransition("play").Play(-1);
            btn_error_voice_oj.GetTransition("play").Play(-1);

            // Maps the configured voice to a voice name and engine. Either may come back null; the
            // arguments below then fall back to PuppyBotConfig.VOICE_NAME and "baidu-tts", and a
            // missing proxy falls back to user id 0 and an empty token.
            var (voiceName, engineType) = AIDogProxy.GetVoiceNameDef(ttsVoice);
            // The first two callbacks finish the TTS session and start waiting for playback to
            // drain. The error callback logs, shows a hint and resets through StopTTS. PCM chunks
            // go to the player.
            PuppyBotAPI.Instance.StartTTS(
                appProxy?.UserId ?? 0,
                appProxy?.AccessToken ?? "",
                text,
                voiceName ?? PuppyBotConfig.VOICE_NAME,
                engineType ?? "baidu-tts",
                PuppyBotConfig.SAMPLE_RATE,
                PuppyBotConfig.VOLUME,
                () =>
                {
                    PuppyBotAPI.Instance.FinishTTS();
                },
                () =>
                {
                    AwaitAudioComplete();
                },
                (err) =>
                {
                    HotLog.LogTrackError(MediatorName, "流式TTS请求错误: " + err);
                    Facade.ShowHint("语音生成失败", false);
                    StopTTS();
                },
                (pcm) =>
                {
                    // The player exists only between OnRegister and OnRemove; chunks that arrive
                    // outside that span are dropped.
                    if (pcmPlayer != null)
                    {
                        pcmPlayer.FeedByteAudio(pcm);
                    }
                },
                "prepyTts");
        }

        /// <summary>
        /// 停止语音播放
        /// </summary>
        private void StopTTS()
        {
            // Toggle, error, drain and removal all end playback here. It resets the stream, the
            // player, the flag and both button transitions, and the null-conditionals tolerate
            // buttons that were never bound.
            PuppyBotAPI.Instance.StopTTS();
            pcmPlayer?.Stop();
            isAudioPlaying = false;
            // 恢复按钮状态
            btn_error_voice?.GetTransition("play")?.Stop();
            btn_error_voice_oj?.GetTransition("play")?.Stop();
        }

        /// <summary>
        /// 语音播放完成回调
        /// </summary>
        private void OnAudioComplete()
        {
            // pcmPlayer 的 OnPlaybackComplete 事件已触发
            isAudioPlaying = false;
        }

        /// <summary>
        /// Waits 1000 ms, then polls every 500 ms until the completion event or StopTTS clears
        /// isAudioPlaying, and then calls StopTTS. For example, if completion fires at 2.2 s, the
        /// checks at 1.0, 1.5 and 2.0 s see true and the check at 2.5 s exits.
        /// </summary>
        private async void AwaitAudioComplete()
        {
            await FSTask.Delay(1000);
            while (isAudioPlaying)
            {
                await FSTask.Delay(500);
            }

            StopTTS();
        }
        
        public void CloseWindow()
        {
        }

        /// <summary>
        /// Maps a judge result code to its label, and codes -2, 6 and 7 share the same label. An
        /// unlisted code falls back to its number as text, so 10 gives "10".
        /// </summary>
        public string GetResultShow(int result)
        {
            switch(result)
            {
                case -2: return "编译错误";
                case -1: return "答案错误";
                case 0: return "成功";
                case 1: return "超出CPU时间限制";
                case 3: return "超出内存限制";
                case 4: return "运行时错误";
                case 5: return "系统误差";
                case 6: return "编译错误";
                case 7: return "编译错误";
                case 8: return "部分通过";
                case 9: return "超过输出限制";
            }
            return result.ToString();
        }

        /// <summary>
        /// Fills the plain success layout, plays the ribbon effect and the pass sound, and closes
        /// itself after 3 s. A tap on next during the delay hides the window first, and the later
        /// OnClickBtnNext call then does nothing.
        /// </summary>
        public async FSTask SetSuccessBox(CodeCommonErrorInfo pei) // SetOJSuccessBox
        {
            //是否练习卷
            ojSuccessBox.GetController("is_exam").SetSelectedIndex(this.IsExamPaper() ? 1 : 0);
            // Raw values are joined with a slash, so timeCost 12 and memoryCost 3400 show
            // "12/3400".
            ojSuccessBox.GetChild("timeAndMem_text").asTextField.text = pei.timeCost + "/" +pei.memoryCost;
            ojSuccessBox.GetChild("casePass_text").asTextField.text = pei.passCaseCount.ToString() + "/" + pei.caseCount.ToString();
            ojSuccessBox.GetChild("result_text").asTextField.text = GetResultShow(pei.result);

            LoadCaidai();
            AudioModule.PlaySound("audio/sb3Pass.mp3", AudioChannel.Sound);
            await FSTask.Delay(3000);
            OnClickBtnNext();
        }

        /// <summary>
        /// The isShowing check lets the next button, the 3 s timer and the gold view callback all
        /// call this, while only the first call hides the window and sends finish-question.
        /// </summary>
        protected void OnClickBtnNext()
        {
            if (window.isShowing)
            {
                DestroySpine();
                window.Hide();
                VeryFacade.Instance.SendNotificationImmediately("EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION", false);
            }
        }

        /// <summary>
        /// Reuses the single existing row of errorTextList instead of adding items. Literal
        /// backslash-n sequences become real newlines before the list is resized.
        /// </summary>
        public void SetNormalErrorBox(string errorMsg)
        {
            SplitErrorForDisplayAndTts(errorMsg, out string displayText, out _);
            var errorTextList = errorMsgBox.GetChild("errorTextList").asList;
            // 只有一个行,不回收
            var item = errorTextList.GetChildAt(0);
            var errorText = (item.asCom.GetChild("context") as GRichTextField);
            errorText.text = displayText.Replace(@"\n", "\n");
            errorTextList.ResizeToFit();
            errorTextList.EnsureBoundsCorrect();
        }
        
        /// <summary>
        /// Rows 0–2 (result, time/memory, cases passed with score) are reused in place, and any
        /// rows after them from an earlier popup go back to the pool first. An error row is
        /// appended only when errorRegxInfo is non-empty, and an input/output row is always
        /// appended last, so the list ends with 4 or 5 rows.
        /// </summary>
        public void SetErrorBox(CodeCommonErrorInfo pei) // SetOJErrorBox
        {
            ojErrorBox.GetController("homework").SetSelectedIndex(pei.isHomework ? 1 : 0);
            var list = ojErrorBox.GetChild("error_list").asList;
            int index = 0;
            // On the first call the two template children at indexes 3 and 4 are pooled here,
            // which is why their URLs were saved in OnCreate.
            if (list.numChildren > 3)
            {
                list.RemoveChildrenToPool(3, list.numChildren - 1);
            }
            var item = list.GetChildAt(index++).asCom;
            ((item.GetChild("key1")) as GTextField).text = "结果：";
            ((item.GetChild("result1")) as GTextField).text = GetResultShow(pei.result);
            item = list.GetChildAt(index++).asCom;
            ((item.GetChild("key1")) as GTextField).text = "用时/内存：";
            ((item.GetChild("result1")) as GTextField).text = (pei.timeCost + "/" + pei.memoryCost);
            item = list.GetChildAt(index++).asCom;
            ((item.GetChild("key1")) as GTextField).text = "样例通过数：";
            ((item.GetChild("result1")) as GTextField).text = pei.passCaseCount.ToString() + "/" + pei.caseCount.ToString();
            // 分步得分
            item.GetController("textState").SetSelectedIndex(1);
            ((item.GetChild("key2")) as GTextField).text = "得分：";
            ((item.GetChild("result2")) as GTextField).text = pei.totalScore.ToString();

            if (!string.IsNullOrEmpty(pei.errorRegxInfo))
            {
                // Only the display part is used here, and the speech part is extracted separately
                // in OnRegister. Escaped \n and &lt; are turned back into a newline and < before
                // the text is shown.
                SplitErrorForDisplayAndTts(pei.errorRegxInfo, out string errorDisplay, out _);
                list.AddItemFromPool(this.childErrResUrl);
                item = list.GetChildAt(index++).asCom;
                ((item.GetChild("error_text")) as GTextField).text = errorDisplay.Replace(@"\n", "\n").Replace("&lt;", "<");
            }
            list.AddItemFromPool(this.childInOutResUrl);
            item = list.GetChildAt(index++).asCom;
            ((item.GetChild("testInput")) as GTextField).text = pei.testInputInfo;
            ((item.GetChild("testOutput")) as GTextField).text = pei.testOutputInfo;
            list.ResizeToFit();
        }
        
        /// <summary>
        /// Starts from the app's common properties and adds unit, element, chapter, node and course
        /// fields. AppProxy and CourseProxy must be registered, otherwise the first member access
        /// on the null result throws.
        /// </summary>
        public Dictionary<string, object> BuildTrackProperties()
        {
            var _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var properties = _appProxy.BuildCommonTrackProperties();
            
            var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            courseProxy.LearningProxy.FillMortonUnitCommonProperties(properties);
            courseProxy.LearningProxy.FillMortonElementCommonProperties(properties);
            courseProxy.LearningProxy.FillMortonChapterCommonProperties(properties);
            courseProxy.LearningProxy.FillMortonNodeCommonProperties(properties);
            courseProxy.LearningProxy.FillCourseCommonProperties(properties);
            return properties;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            // args[0] must be a CodeCommonErrorInfo, otherwise the cast throws before any page is
            // set.
            CodeCommonErrorInfo pei = (CodeCommonErrorInfo)args[0];
            this.curPythonErrorInfo = pei;

            // 创建 PCMPlayer
            if (pcmPlayerObj == null)
            {
                pcmPlayerObj = new GameObject("PythonSoftMsgBox_PCMPlayer");
                // The object survives scene loads, so OnRemove has to destroy it explicitly.
                UnityEngine.Object.DontDestroyOnLoad(pcmPlayerObj);
                pcmPlayer = pcmPlayerObj.AddComponent<PCMPlayer>();
                pcmPlayer.SourceSampleRate = PuppyBotConfig.SAMPLE_RATE;
                pcmPlayer.OnPlaybackComplete += OnAudioComplete;
            }

            // 检查是否启用语音
            enableTts = false;
            // Speech is off by default. In student mode the unit's enableTts flag decides, with a
            // fixed default voice when the unit names none. In teacher mode speech is on only for
            // prepython questions, with a fixed voice.
            if (!pei.isTeacherMode)
            {
                var unitItem = appProxy.GetLearningUnitDetailItem();
                enableTts = unitItem?.enableTts ?? false;
                if (enableTts)
                    ttsVoice = !(unitItem == null || string.IsNullOrEmpty(unitItem.ttsVoice)) ? unitItem.ttsVoice : "宇航老师";

                openTime = DateTime.Now;
                taskId = string.Empty;
            }
            if (pei.isTeacherMode && pei.isPrepython)
            {
                enableTts = true;
                ttsVoice = "阿怪";
                openTime = DateTime.Now;
                taskId = string.Empty;
            }

            // A local copy that the branches below may turn off without changing enableTts: it is
            // always turned off for success and for wrong answers (result -1) on OJ errors.
            bool isEnableTTS = enableTts;

            // Hide coinNumWidget
            var coinNumWidget = _rootView.GetChild("coinNumWidget").asCom;
            coinNumWidget.visible = false;
            // Caps the OJ error list at 56% of the root height; 1080 px gives 604 after truncating
            // 604.8.
            ojErrorBox.GetChild("error_list").asList.maxHeight = (int)(_rootView.height * 0.56);

            // 清空当前错误播报文本
            currentTtsText = string.Empty;
            if (pei.errorType == PythonErrorType.OjSuccess)
            {
                var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                LessonProxy _lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                var lessonLevelUnitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                // Gold-reward units use the ojSuccess2 page with OJChallengeCompleteView2, which
                // shows coins unless this is homework and closes through OnClickBtnNext. Other
                // units use page 0 and SetSuccessBox, which is not awaited and closes itself after
                // 3 s.
                bool isGoldUnit = _lessonProxy.IsGoldRewardUnit(lessonLevelUnitData, false);
                if (isGoldUnit)
                {
                    boxTypeController.SetSelectedPage("ojSuccess2");
                    var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    bool coinReceived = goldProxy.model.IsGoldReceived(courseProxy.CurQuestion, courseProxy.LearningProxy.CurrentNodeId);
                    OJCompleteParams2 ojCompleteParams2 = new OJCompleteParams2
                    {
                        codeCommonErrorInfo = pei,
                        showCoin = !pei.isHomework,
                        coinNum = goldProxy.model.GetGoldCount(courseProxy.CurQuestion),
                        coinReceived = coinReceived,
                    };
                    _ojChallengeCompleteView = new OJChallengeCompleteView2(ojSuccessBox2, ojCompleteParams2, () =>
                    {
                        OnClickBtnNext();
                    });
                }
                else
                {
                    boxTypeController.SetSelectedIndex(0);
                    SetSuccessBox(pei);
                }

                // Success popups never speak.
                isEnableTTS = false;
            }
            else if (pei.errorType == PythonErrorType.OjError)
            {
                boxTypeController.SetSelectedIndex(1);
                SetErrorBox(pei);

                // 答案错误时不播报
                isEnableTTS = isEnableTTS && pei.result != -1;
                // Speech text comes from errorRegxInfo here and from errorInfo in the normal-error
                // branch. Any other errorType leaves the page unchanged and the speech text empty.
                if (isEnableTTS)
                    SplitErrorForDisplayAndTts(pei.errorRegxInfo, out _, out currentTtsText);
            }
            else if (pei.errorType == PythonErrorType.NormalError)
            {
                boxTypeController.SetSelectedIndex(2);
                SetNormalErrorBox(pei.errorInfo);
                if (isEnableTTS)
                    SplitErrorForDisplayAndTts(pei.errorInfo, out _, out currentTtsText);
            }

            // 特殊处理：检查播放内容，替换错误描述
            if (isEnableTTS && !string.IsNullOrEmpty(currentTtsText))
            {
                // Appends a hint about the redo button to the spoken text only; the displayed text
                // stays as it was.
                if (currentTtsText.Contains("注意规则：不要修改预设代码哦"))
                {
                    currentTtsText = currentTtsText.Replace(
                        "注意规则：不要修改预设代码哦",
                        "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码");
                }
            }

            // 埋点
            if (!pei.isTeacherMode)
            {
                // Tracked for every student-mode popup, successes included. isHave reports whether
                // speech was offered after the branch adjustments.
                var properties = BuildTrackProperties();
                
                properties["isHave"] = isEnableTTS.ToString();

                SensorsAnalytics.SensorsDataAPI.Track("learning_class_py_error_popup", properties);
            }

            // 根据TTS开关显示/隐藏语音控件
            flag_ai_text.visible = isEnableTTS;
            // The voice controls in both error layouts follow the final flag, so they are hidden
            // when success or a wrong answer turned speech off.
            btn_error_voice.visible = isEnableTTS;
            flag_ai_text_oj.visible = isEnableTTS;
            btn_error_voice_oj.visible = isEnableTTS;

            Facade.SendNotification("EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW");
            
            // 播放TTS播报
            if (isEnableTTS && !string.IsNullOrEmpty(currentTtsText))
            {
                // Auto-play passes the default isAuto true, so the play is tracked as automatic.
                // The text was checked just above, so the empty-text hint cannot appear here.
                ClickErrorVoice();
            }
        }

        protected bool IsExamPaper()
        {
            return UIUtil.IsExamPaper(appProxy.GetLearningUnit());
        }

        /// <summary>
        /// Disposes any previous ribbon effect before loading a new one into caidaiLoader, so
        /// repeated success popups keep at most one instance.
        /// </summary>
        private void LoadCaidai()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            caidaiSpine = UISpineLoader.LoadSpine(
                this.caidaiLoader, 
                "prefab/eff_caidai.prefab", 
                1f, 
                null, 
                true
            );
        }

        /// <summary>
        /// Exceptions from Dispose are logged instead of thrown, so the close and removal paths
        /// that call DestroySpine carry on.
        /// </summary>
        private void SafeDestroySpine(UISpineLoader sl)
        {
            try
            {
                if(sl != null)
                {
                    sl.Dispose();
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("SafeDestroySpine {0}", e.Message);
            }   
        }

        /// <summary>
        /// Called from both OnClickBtnNext and OnRemove. Clearing the field makes the second call
        /// pass null, which does nothing.
        /// </summary>
        protected void DestroySpine()
        {
            SafeDestroySpine(this.caidaiSpine);
            caidaiSpine = null;
        }

        /// <summary>
        /// Sends the hide notification that pairs with the show sent in OnRegister. Speech is
        /// stopped before the player is destroyed, and the completion handler is detached so the
        /// player's event no longer references this mediator.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _ojChallengeCompleteView?.Dispose();
            Facade.SendNotification("EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE");
            DestroySpine();

            // 停止播放 TTS
            StopTTS();

            // 销毁 PCMPlayer
            if (pcmPlayer != null)
            {
                pcmPlayer.OnPlaybackComplete -= OnAudioComplete;
            }

            if (pcmPlayerObj != null)
            {
                UnityEngine.Object.Destroy(pcmPlayerObj);
                pcmPlayerObj = null;
                pcmPlayer = null;
            }
        }

        /// <summary>
        /// Merges this mediator's own empty list with the class view controller's interests and
        /// drops duplicates, keeping first-seen order, so [A, B, A] becomes [A, B].
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var all = new List<string>();
            all.AddRange(notificationInterests);
            all.AddRange(ClassViewController.ListNotificationInterests());
            var set = new List<string>();
            foreach(var name in all)
            {
                if(!set.Contains(name)){
                    set.Add(name);
                }
            }
            return set.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
        }
    }
}
