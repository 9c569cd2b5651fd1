/*
 * Drives a full-screen popup that shows the outcome of running code in an IDE. OnRegister takes a
 * CPPErrorInfo from args[0], selects one of four pages on the "boxType" controller (judge success,
 * judge error, normal error, JS2oj error), fills that page, records an analytics event and sends
 * notifications that raise the IDE layer. When text-to-speech is enabled for an error page,
 * WaitText2Speech submits the error text, polls for audio URLs and hands them to ClickErrorVioce,
 * which downloads and plays them in order while the voice buttons' "play" transition runs. The
 * fields audioUrls, isWaitingSpeechReturn, isCanPlay and isNeedStop coordinate these async loops
 * with button clicks and with OnRemove, which resets them so pending loops stop. OnCreate must run
 * before OnRegister because it caches the child components and row resource URLs that the Set*Box
 * methods rely on.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    [View("PopupCppIDEMsgBox.PythonIDE")]
    public class PopupCppIDEMsgBoxMediator : VeryMediator
    {
        GComponent ojErrorBox;
        GComponent ojSuccessBox;
        GComponent errorMsgBox;
        GComponent errorJS2OJBox;
        GComponent ojSuccessBox2;
        private OJChallengeCompleteView2 _ojChallengeCompleteView;
        private GComponent _rootView;
        private Controller boxTypeController;
        protected GLoader3D caidaiLoader;
        protected UISpineLoader caidaiSpine;
        /// <summary>
        /// Resource URLs of the designed output row and input/output row, read from the template
        /// list in OnCreate and used later to add pooled rows to the error lists.
        /// </summary>
        private string childErrResUrl;
        private string childInOutResUrl;
        private AppProxy appProxy;
        /// <summary>
        /// Task id returned by the speech submit request; the polling loop in WaitText2Speech
        /// passes it back to check for the finished audio.
        /// </summary>
        private string taskId=string.Empty;
        /// <summary>
        /// Audio URLs of the current error's speech, played in list order; an empty list makes a
        /// voice click request the speech again.
        /// </summary>
        private List<string> audioUrls = new List<string>();
        /// <summary>
        /// True only while WaitText2Speech is polling; a voice click during that time only shows a
        /// hint, and OnRemove clears it to end the poll loop.
        /// </summary>
        private bool isWaitingSpeechReturn = false;
        /// <summary>
        /// Set to true once URLs arrive and to false in OnRemove, which makes the play loops in
        /// ClickErrorVioce exit at their next check.
        /// </summary>
        private bool isCanPlay = false;
        private bool enableTts = false;
        private GButton btn_error_voice;
        private GImage flag_ai_text;
        private GButton btn_error_voice_oj;
        private GImage flag_ai_text_oj;
        /// <summary>
        /// Set to true when a voice click stops playback, so the play loop started by an earlier
        /// click breaks instead of starting the next clip.
        /// </summary>
        private bool isNeedStop = false;   //是否用户意外关闭
        private AudioPlayer _audioPlayer;
        /// <summary>
        /// Info object received in OnRegister; SetErrorBox, SetJSOJErrorBox and OJOutputListRender
        /// cast it to CPPErrorInfo to read printContents.
        /// </summary>
        private CodeCommonErrorInfo curPythonErrorInfo;
        /// <summary>
        /// Set in OnRegister outside teacher mode; TrackPlayEvent measures context_time from it.
        /// </summary>
        private DateTime openTime;
        /// <summary>
        /// Nested output list that is being filled; OJOutputListRender grows and resizes this list,
        /// so it must be assigned before its numItems is set.
        /// </summary>
        private GList outputMsgList;
        
        public override string MediatorName { get { return "PopupCppIDEMsgBoxMediator"; } }
        PopupWindow window { get { return ViewComponent as PopupWindow; } }

        /// <summary>
        /// Runs once to cache page components and attach click handlers; handlers added here stay
        /// for every later showing of the popup.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Keeps the popup from reordering itself on click, and replaces the show animation
            // with a no-op so the popup appears at once.
            window.bringToFontOnClick = false;
            window.onShowAnimation = (pop) => { };

            ViewComponent.MakeFullScreen();
            _rootView = window.contentPane;
            ojErrorBox = _rootView.GetChild("ojErrorBox").asCom;
            GList errorList = ojErrorBox.GetChild("error_list").asList;
            // Children 5 and 4 of the designed error_list are the templates for the output row and
            // the input/output row. They must be read here because SetErrorBox trims the list down
            // to its first three rows.
            childErrResUrl = errorList.GetChildAt(5).asCom.resourceURL;
            childInOutResUrl = errorList.GetChildAt(4).asCom.resourceURL;
            ojSuccessBox = _rootView.GetChild("ojSuccessBox").asCom;
            ojSuccessBox2 = _rootView.GetChild("ojSuccessBox2").asCom;
            caidaiLoader = ojSuccessBox.GetChild("caidai").asLoader3D;
            errorMsgBox = _rootView.GetChild("errorMsgBox").asCom;
            errorJS2OJBox = _rootView.GetChild("errorJS2OJBox").asCom;
            boxTypeController = _rootView.GetController("boxType");

            GButton btn_retry = ojErrorBox.GetChild("btn_retry").asButton;
            btn_retry.onClick.Add(() =>
            {
                // Hides the popup and sends EVT_IDE_LAYER_BOTTOM, which reverses the
                // EVT_IDE_LAYER_TOP sent at the end of OnRegister.
                window.Hide();
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
            });

            GButton btn_homework = ojErrorBox.GetChild("btn_homework").asButton;
            btn_homework.onClick.Add(() =>
            {
                window.Hide();
                // The homework notification is sent immediately, before the layer is lowered.
                VeryFacade.Instance.SendNotificationImmediately("EVT_PYTHON_SOFT_OJ_SUBMIT_HOMEWORK", false);
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
            });

            GButton btn_nextSuccess = ojSuccessBox.GetChild("btn_next").asButton;
            btn_nextSuccess.onClick.Add(() =>
            {
                OnClickBtnNext();
            });

            GButton btn_retryMsgBox = errorMsgBox.GetChild("btn_retry").asButton;
            btn_retryMsgBox.onClick.Add(() =>
            {
                window.Hide();
                Facade.SendNotification("EVT_IDE_LAYER_BOTTOM");
            });

            btn_error_voice = errorMsgBox.GetChild("btn_error_voice").asButton;
            // Both voice buttons pass isAuto false, so their plays are tracked as "manual";
            // automatic plays come from WaitText2Speech.
            btn_error_voice.onClick.Add(async () => {
                await ClickErrorVioce(false);
            });
            flag_ai_text = errorMsgBox.GetChild("flag_ai_text").asImage;
            btn_error_voice_oj = ojErrorBox.GetChild("btn_error_voice").asButton;
            btn_error_voice_oj.onClick.Add(async () => {
                await ClickErrorVioce(false);
            });
            flag_ai_text_oj = ojErrorBox.GetChild("flag_ai_text").asImage;
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        /// <summary>
        /// Sends a voice-play event built on BuildTrackProperties. context_time is the number of
        /// seconds since openTime and is filled only on success: opening at 10:00:00 and playing at
        /// 10:00:04.5 gives "4.5", while a failed play sends an empty string.
        /// </summary>
        private void TrackPlayEvent(bool isAuto = true,bool isSuccess = true)
        {
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now - openTime;
            Dictionary<string, object> properties = BuildTrackProperties();
            properties["method"] = isAuto ? "automatic" : "manual";
            properties["is_success"] = isSuccess.ToString();
            properties["context_time"] = isSuccess ? timeSpan.TotalSeconds.ToString() : "";
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_py_voice_play", properties);
        }
        /// <summary>
        /// Handles three cases: speech still pending, no audio yet, or audio ready. When audio is
        /// ready, a click toggles between stopping the current playback and playing every URL in
        /// sequence.
        /// </summary>
        private async FSTask ClickErrorVioce(bool isAuto = true)
        {
            if (isWaitingSpeechReturn)
            {
                Facade.ShowHint("语音还未生成，请稍等", false);
                TrackPlayEvent(isAuto, false);
                return;
            }
            // With no URLs and no polling in progress, this shows the hint and starts a new speech
            // request using the text that matches the error kind; other error kinds request
            // nothing.
            if (audioUrls.Count == 0)
            {
                Facade.ShowHint("语音还未生成，请稍等", false);
                TrackPlayEvent(isAuto, false);

                if (curPythonErrorInfo.errorType == PythonErrorType.OjError)
                {
                    WaitText2Speech(curPythonErrorInfo.errorRegxInfo, curPythonErrorInfo.contentPiece);
                }
                else if (curPythonErrorInfo.errorType == PythonErrorType.NormalError)
                {
                    WaitText2Speech(curPythonErrorInfo.errorInfo, curPythonErrorInfo.contentPiece);
                }
                return;
            }
            // Stops both button animations first, so they restart cleanly if playback begins again
            // below.
            btn_error_voice.GetTransition("play").Stop();
            btn_error_voice_oj.GetTransition("play").Stop();
            // A click during playback acts as stop. The isNeedStop flag makes the loop from the
            // earlier click leave at its next check.
            if (_audioPlayer.IsPlaying)
            {
                _audioPlayer.Stop();
                isNeedStop = true;
            }
            else
            {
                isNeedStop = false;
                TrackPlayEvent(isAuto, true);
                // Plays one clip at a time in order and checks every 100 ms. While the player is
                // busy, i-- makes the loop retry the same index. With two URLs, i=0 starts clip
                // one; at i=1 the player is busy, so i drops to 0 and the loop increment brings it
                // back to 1 until clip one ends.
                for (int i = 0; i < audioUrls.Count; i++)
                {
                    if (isCanPlay == false || isNeedStop == true) break;
                    if (_audioPlayer.IsPlaying == false)
                    {
                        var url = audioUrls[i];
                        // Each clip is downloaded as MPEG just before it plays, so every replay
                        // fetches it again.
                        AudioClip audioClip = await WebRequestUtil.GetAudioClip(url,UnityEngine.AudioType.MPEG,false,null,true);
                        btn_error_voice.GetTransition("play").Play(-1, 0, null);
                        btn_error_voice_oj.GetTransition("play").Play(-1, 0, null);
                        _audioPlayer.Play(url, audioClip,0);
                    }
                    else
                    {
                        i--;
                    }
                    await FSTask.Delay(100);
                }
                // After the last clip has started, this waits for it to finish so the button
                // animations keep running until audio ends.
                while (isCanPlay == true && _audioPlayer.IsPlaying==true)
                {
                    await FSTask.Delay(100);
                }
                btn_error_voice.GetTransition("play").Stop();
                btn_error_voice_oj.GetTransition("play").Stop();
            }
        }

        public void CloseWindow()
        {
        }

        /// <summary>
        /// Fills the judge statistics, picks the exam variant on is_exam, plays the confetti
        /// animation and pass sound, and after 3000 ms advances automatically.
        /// </summary>
        public async FSTask SetSuccessBox(CodeCommonErrorInfo pei)
        {
            var isExam = UIUtil.IsExamPaper(appProxy.GetLearningUnit());
            ojSuccessBox.GetController("is_exam").SetSelectedIndex(isExam ? 1 : 0);
            GTextField timeAndMem_text = ojSuccessBox.GetChild("timeAndMem_text").asTextField;
            // Shown as "timeCost/memoryCost"; the case row below follows the same pattern, e.g. 3
            // of 5 cases gives "3/5".
            timeAndMem_text.text = pei.timeCost + "/" + pei.memoryCost;
            GTextField casePass_text = ojSuccessBox.GetChild("casePass_text").asTextField;
            casePass_text.text = pei.passCaseCount.ToString() + "/" + pei.caseCount.ToString();
            GTextField result_text = ojSuccessBox.GetChild("result_text").asTextField;
            result_text.text = PythonSoftUtil.GetResultShow(pei.result);
            LoadCaidai();
            AudioModule.PlaySound("audio/sb3Pass.mp3", AudioChannel.UIVoice);
            await FSTask.Delay(3000);
            // The isShowing check stops a second finish notification when the user has already
            // pressed next, because OnClickBtnNext hides the window.
            if (window.isShowing) OnClickBtnNextImmediately();
        }

        /// <summary>
        /// Used by the timer in SetSuccessBox; unlike OnClickBtnNext it skips the isShowing check
        /// and sends the finish notification before destroying the confetti.
        /// </summary>
        protected void OnClickBtnNextImmediately()
        {
            // Marks the shared info object so other holders of it can see that "next" has been
            // triggered.
            curPythonErrorInfo.isClickNextIng = true;
            VeryFacade.Instance.SendNotificationImmediately("EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION", false);
            DestroySpine();
            window.Hide();
        }

        /// <summary>
        /// Next-button and coin-view handler; the isShowing guard makes repeated clicks send the
        /// finish notification only once per showing.
        /// </summary>
        protected void OnClickBtnNext()
        {
            if (window.isShowing == true)
            {
                curPythonErrorInfo.isClickNextIng = true;
                DestroySpine();
                VeryFacade.Instance.SendNotificationImmediately("EVT_PYTHON_SOFT_MESSAGE_FINISH_QUESTION", false);

                window.Hide();
            }
        }

        /// <summary>
        /// Turns literal backslash-n sequences into real line breaks in the first item, e.g.
        /// "a\\nb" becomes two lines, then resizes the list to fit the new text.
        /// </summary>
        public void SetNormalErrorBox(string errorMsg)
        {
            GList errorMsgList = errorMsgBox.GetChild("errorTextList").asList;
            GRichTextField errortext = errorMsgList.GetChildAt(0).asCom.GetChild("context").asRichTextField;
            errortext.text = errorMsg.Replace("\\n","\n");
            errorMsgList.ResizeToFit();
            errorMsgList.EnsureBoundsCorrect();
        }


        /// <summary>
        /// Reuses the three fixed rows (result, time/memory, cases/score), then appends an optional
        /// output row and the input/output row. Rows added by the previous showing are returned to
        /// the pool first.
        /// </summary>
        public void SetErrorBox(CodeCommonErrorInfo pei)
        {
            ojErrorBox.GetController("homework").SetSelectedIndex(pei.isHomework ? 1 : 0);
            GList errorList = ojErrorBox.GetChild("error_list").asList;
            errorList.ScrollToView(0);
            int index = 0;
            if (errorList.numChildren > 3)
            {
                // RemoveChildrenToPool treats the end index as inclusive: with 5 children left
                // from last time, indices 3 to 4 are pooled.
                errorList.RemoveChildrenToPool(3, errorList.numChildren - 1);
            }

            GComponent item = errorList.GetChildAt(index++).asCom;
            item.GetChild("key1").asTextField.text = "结果：";
            item.GetChild("result1").asTextField.text = PythonSoftUtil.GetResultShow(pei.result);

            item = errorList.GetChildAt(index++).asCom;
            item.GetChild("key1").asTextField.text = "用时/内存：";
            item.GetChild("result1").asTextField.text = pei.timeCost + "/" + pei.memoryCost;

            item = errorList.GetChildAt(index++).asCom;
            item.GetChild("key1").asTextField.text = "样例通过数：";
            item.GetChild("result1").asTextField.text = pei.passCaseCount.ToString() + "/" + pei.caseCount.ToString();
            // Switches the cases row to its two-pair state so the score pair is shown next to the
            // case count.
            item.GetController("textState").SetSelectedIndex(1);
            item.GetChild("key2").asTextField.text = "得分：";
            item.GetChild("result2").asTextField.text = pei.totalScore.ToString();

            // The output row is added only when there is regex error text. Its nested list gets
            // one entry per printContents line, and index is advanced so the input/output row is
            // read at the right position.
            if (!string.IsNullOrEmpty(pei.errorRegxInfo))
            {
                var childItem = errorList.AddItemFromPool(childErrResUrl);
                childItem.asCom.GetChild("icon").visible = true;
                outputMsgList = childItem.asCom.GetChild("ojOutputList").asList;
                outputMsgList.visible = true;
                outputMsgList.itemRenderer = OJOutputListRender;
                outputMsgList.numItems = ((CPPErrorInfo)curPythonErrorInfo).printContents.Length;
                outputMsgList.ResizeToFit();

                index++;
            }

            // The input/output row is always appended, landing at index 3 or 4 depending on
            // whether the output row was added.
            errorList.AddItemFromPool(childInOutResUrl);
            item = errorList.GetChildAt(index++).asCom;
            var inputCom = item.GetChild("testInput").asTextField;
            var outputCom = item.GetChild("testOutput").asTextField;
            if (string.IsNullOrEmpty(pei.testInputInfo) && string.IsNullOrEmpty(pei.testOutputInfo))
                item.visible = false;
            else
                item.visible = true;

            inputCom.text = pei.testInputInfo;
            outputCom.text = pei.testOutputInfo.ReplaceSpaces();
            int realNum = 0;
            // Counts only visible rows so the list height ignores a hidden input/output row: 5
            // rows with that row hidden resize for 4.
            for (int i = 0; i < errorList.numItems; i++)
            {
                if (errorList.GetChildAt(i).visible)
                    realNum++;
            }
            errorList.ResizeToFit(realNum, 0);
        }

        /// <summary>
        /// Rebuilds the JS2oj page from an empty list each time it is shown.
        /// </summary>
        public void SetJSOJErrorBox(CodeCommonErrorInfo pei)
        {
            GList errorMsgList = errorJS2OJBox.GetChild("errorTextList").asList;
            errorMsgList.numItems = 0;
            GButton btn_retry = errorJS2OJBox.GetChild("btn_retry").asButton;
            // onClick.Set replaces any earlier handler, so repeated showings do not stack
            // handlers; this retry only hides the window and sends no layer notification.
            btn_retry.onClick.Set((x) =>
            {
                window.Hide();
            });

            if (!string.IsNullOrEmpty(pei.errorRegxInfo))
            {
                var childItem = errorMsgList.AddItemFromPool(childErrResUrl);
                childItem.asCom.GetChild("icon").visible = true;
                
                outputMsgList = childItem.asCom.GetChild("ojOutputList").asList;
                // Clearing the nested list first makes the later numItems assignment render every
                // line again with the renderer set below.
                outputMsgList.numItems = 0;
                outputMsgList.visible = true;
                outputMsgList.itemRenderer = OJOutputListRender;
                outputMsgList.numItems = ((CPPErrorInfo)curPythonErrorInfo).printContents.Length;
                outputMsgList.ResizeToFit();
            }
            errorMsgList.ResizeToFit();
            errorMsgList.EnsureBoundsCorrect();
        }

        /// <summary>
        /// Item renderer for the nested output list; each call adds the item's height to
        /// outputMsgList, so that list grows as items render.
        /// </summary>
        private void OJOutputListRender(int index, FairyGUI.GObject item)
        {
            GTextField myTitle = item.asCom.GetChild("title").asTextField;
            GGraph icon = item.asCom.GetChild("icon").asGraph;
            // Fixed grey separator icon and fixed text color for every output line.
            icon.color = new Color(0.8f, 0.8f, 0.8f);
            
            //防止自动换行和自动伸缩重叠
            myTitle.autoSize = AutoSizeType.Height;
            myTitle.color = new Color(1F, 0.3137255F, 0F);
            CPPErrorInfo _cppErrorInfo = (CPPErrorInfo)curPythonErrorInfo;
            myTitle.text = _cppErrorInfo.printContents[index].ReplaceSpaces();
            outputMsgList.height += item.height;
            
            //28是因为在修改外层List.TextField.size = 14，的时候需要手动计算上下间距
            //不改为26，是因为外层的Component会留空白，大概是26pt
            if (index >= _cppErrorInfo.printContents.Length-1)
            {
                icon.visible = false;
                item.height = myTitle.height;
                outputMsgList.ResizeToFit();
            }
            else
            {
                icon.visible = true;
                if (Mathf.Approximately(item.height, myTitle.height))
                    item.height = myTitle.height + 28;
            }
        }

        /// <summary>
        /// Starts from AppProxy's common properties and adds unit, element, chapter, node and
        /// course properties to the same dictionary; callers then add event-specific keys.
        /// </summary>
        public Dictionary<string, object> BuildTrackProperties()
        {
            AppProxy appProxy = base.Facade.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> ret = appProxy.BuildCommonTrackProperties(true);
            
            CourseProxy courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            courseProxy.LearningProxy.FillMortonUnitCommonProperties(ret);
            courseProxy.LearningProxy.FillMortonElementCommonProperties(ret);
            courseProxy.LearningProxy.FillMortonChapterCommonProperties(ret);
            courseProxy.LearningProxy.FillMortonNodeCommonProperties(ret);
            courseProxy.LearningProxy.FillCourseCommonProperties(ret);
            return ret;
        }
        
        /// <summary>
        /// args[0] must be a CPPErrorInfo, because the cast throws for any other type.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            CPPErrorInfo pei = (CPPErrorInfo)args[0];
            curPythonErrorInfo = pei;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            enableTts = false;
            // In teacher mode enableTts stays false, openTime and _audioPlayer are not set, and no
            // popup event is tracked below.
            if (!pei.isTeacherMode)
            {
                //允许设置单元格的“语音播报”
                var unitDetailInfo = appProxy.GetLearningUnitDetailItem();
                enableTts = unitDetailInfo != null ? unitDetailInfo.enableTts : false;
                openTime = DateTime.Now;
                taskId = string.Empty;
                isWaitingSpeechReturn = false;
                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            }
           
            //先设置list的最大高度
            ojErrorBox.GetChild("error_list").asList.maxHeight=(int)(_rootView.height*0.56);
            var coinNumCom = _rootView.GetChild("coinNumWidget").asCom;
            coinNumCom.visible = false;
            var isNeedShowTts = enableTts;
            if (pei.errorType == PythonErrorType.OjSuccess)
            {
                var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                var luData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                // Gold-reward units use the ojSuccess2 page with a coin view; coins are shown only
                // when the run is not homework, and the view's callback goes through
                // OnClickBtnNext.
                if (lessonProxy.IsGoldRewardUnit(luData, false))
                {
                    boxTypeController.SetSelectedPage("ojSuccess2");
                    var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                    var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    var isReceived = goldProxy.model.IsGoldReceived(courseProxy.CurQuestion, courseProxy.LearningProxy.CurrentNodeId);
                    var param = new Scripts.Hotfix.OJCompleteParams2();
                    param.codeCommonErrorInfo = pei;
                    param.showCoin = !pei.isHomework;
                    param.coinNum = goldProxy.model.GetGoldCount(courseProxy.CurQuestion, 1);
                    param.coinReceived = isReceived;
                    _ojChallengeCompleteView = new OJChallengeCompleteView2(ojSuccessBox2, param, () =>
                    {
                        OnClickBtnNext();
                    });
                }
                else
                {
                    boxTypeController.SetSelectedIndex(0);
                    // Not awaited, so the tracking and notifications below run while the 3-second
                    // pass screen is showing.
                    SetSuccessBox(pei);
                }
                // Success pages never offer the voice buttons.
                isNeedShowTts = false;
            }
            else if (pei.errorType == PythonErrorType.OjError)
            {
                boxTypeController.SetSelectedIndex(1);
                SetErrorBox(pei);
                isNeedShowTts = isNeedShowTts && pei.result != -1; //当超时报错打开报错弹窗，不自动播放语音
                if (isNeedShowTts)
                {
                    // The call is not awaited, so the popup finishes opening while speech is
                    // requested and then plays automatically.
                    WaitText2Speech(pei.errorRegxInfo,pei.contentPiece);
                }
            }
            else if (pei.errorType == PythonErrorType.NormalError)
            {
                boxTypeController.SetSelectedIndex(2);
                SetNormalErrorBox(pei.errorInfo);
                if (isNeedShowTts)
                {
                    WaitText2Speech(pei.errorInfo,pei.contentPiece);
                }
            }
            else if (pei.errorType == PythonErrorType.JS2ojError)
            {
                // This page starts no speech request.
                boxTypeController.SetSelectedIndex(3);
                SetJSOJErrorBox(pei);
            }

            if (!pei.isTeacherMode)
            {
                var properties = BuildTrackProperties();
                // isHave records whether the voice buttons were offered on this showing.
                properties["isHave"] = isNeedShowTts.ToString();
                SensorsAnalytics.SensorsDataAPI.Track("learning_class_py_error_popup", properties);
            }

            // The same flag drives both pages' voice button and AI mark; only the selected page is
            // visible.
            flag_ai_text.visible = isNeedShowTts;
            btn_error_voice.visible = isNeedShowTts;
            flag_ai_text_oj.visible = isNeedShowTts;
            btn_error_voice_oj.visible = isNeedShowTts;
            
            Facade.SendNotification("EVT_PYTHON_SOFT_MESSAGE_BOX_SHOW");
            Facade.SendNotification("EVT_IDE_LAYER_TOP");
        }

        /// <summary>
        /// Disposes the previous confetti instance before loading a new one, so the field holds a
        /// single instance.
        /// </summary>
        private void LoadCaidai()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            caidaiSpine = UISpineLoader.LoadSpine(caidaiLoader, "prefab/eff_caidai.prefab");
        }

        /// <summary>
        /// Logs a disposal exception instead of throwing it, so hiding and OnRemove continue past a
        /// failed disposal.
        /// </summary>
        void SafeDestroySpine(UISpineLoader sl)
        {
            try
            {
                if (sl != null)
                {
                    sl.Dispose();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SafeDestroySpine {0}", e.Message);
            }
        }


        /// <summary>
        /// 等待文本转语音回调
        /// </summary>
        public async FSTask WaitText2Speech(string content,List<CodeCommonPiece> contentPieceData)
        {
            WebAPI webapi = WebAPI.Instance;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var learningProxy = courseProxy.LearningProxy;
            // Resets the polling flag and the URL list so a new request never mixes with audio
            // from an earlier one.
            isWaitingSpeechReturn = false;
            audioUrls.Clear();
            string userId = appProxy.UserId.ToString();
            int unitId=learningProxy.UnitId;
            int questionId=courseProxy.CurQuestion.id;
            int templateId = appProxy.CourseData.LearningTemplateId;
            // Any text containing the preset-code rule message is replaced by a fixed two-line
            // message. The pieces are edited in place, which changes the list owned by the
            // caller's info object.
            if (content.Contains("注意规则：不要修改预设代码哦"))
            {
                content = "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码";
            }

            for (int j = 0; j < contentPieceData.Count; j++)
            {
                if (contentPieceData[j].content.Contains("注意规则：不要修改预设代码哦"))
                {
                    contentPieceData[j].content = "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码";
                }
            }

            await webapi.PythonErrorText2Speech(content,userId,unitId,questionId,templateId,contentPieceData);
            if (webapi.errorCode == 0)
            {
                // The task id is stored whether or not the audio is ready, because polling needs
                // it.
                var dataJsonData = webapi.requestedData["data"];
                taskId = dataJsonData.ReadString("taskId");
                // If the audio is ready at once, its non-empty URLs are collected and played
                // automatically, with isAuto defaulting to true.
                if (dataJsonData.ReadString("status") == "success")
                {
                    var urlsJsonData = dataJsonData["urls"];
                    for (int j = 0; j < urlsJsonData.Count; j++)
                    {
                        var url = urlsJsonData[j].ToString();
                        if(!string.IsNullOrEmpty(url))
                            audioUrls.Add(url);
                    }
                    isCanPlay = true;
                    ClickErrorVioce();
                }
                else
                {
                    // Polls up to 20 times, 500 ms apart (about 10 seconds), and stops early when
                    // isWaitingSpeechReturn is cleared by OnRemove or by a new call of this
                    // method.
                    int pollCount = 0;
                    isWaitingSpeechReturn = true;
                    while (pollCount < 20 && isWaitingSpeechReturn)
                    {
                        try
                        {
                            await webapi.CheckText2SpeechSubmit(userId, taskId);
                            if (webapi.errorCode == 0)
                            {
                                var urlsJsonData = webapi.requestedData["data"];
                                if (urlsJsonData.ReadString("status") == "success")
                                {
                                    isWaitingSpeechReturn = false;
                                    // A success with no URLs ends polling without playing
                                    // anything.
                                    if (urlsJsonData["urls"] != null && urlsJsonData["urls"].Count > 0)
                                    {
                                        var urls = urlsJsonData["urls"];
                                        for (int j = 0; j < urls.Count; j++)
                                        {
                                            var url = urls[j].ToString();
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                audioUrls.Add(url);
                                                Debug.Log("轮询音频结果+  "+url);
                                            }
                                        }
                                        isCanPlay = true;
                                        ClickErrorVioce();
                                    }
                                    break;
                                }
                            }
                            // The delay also follows a non-zero error code or a non-success
                            // status, so every failed check still waits before the next poll.
                            await FSTask.Delay(500);
                            pollCount++;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            break;
                        }
                    }
                }
            }
            // Cleared on every exit path so voice clicks stop reporting "please wait".
            isWaitingSpeechReturn = false;
        }

        protected void DestroySpine()
        {
            SafeDestroySpine(caidaiSpine);
            caidaiSpine = null;
        }

        /// <summary>
        /// Resets shared playback state so the ClickErrorVioce loops and the WaitText2Speech
        /// polling exit at their next check; this also disposes the coin view and confetti.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _ojChallengeCompleteView?.Dispose();
            Facade.SendNotification("EVT_PYTHON_SOFT_MESSAGE_BOX_HIDE");
            DestroySpine();
            isWaitingSpeechReturn = false;
            isCanPlay = false;
            // Uses a null check because _audioPlayer is never assigned in teacher mode.
            _audioPlayer?.Stop();
            audioUrls.Clear();
            btn_error_voice.GetTransition("play").Stop();
            btn_error_voice_oj.GetTransition("play").Stop();
        }

        private static readonly string[] notificationInterests = new string[] {
        };

        public static bool IsVisible = false;

        /// <summary>
        /// Merges this class's interests with ClassViewController's and removes duplicates, keeping
        /// the first occurrence: [A, B, A] becomes [A, B].
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> notifications = new List<string>();
            notifications.AddRange(notificationInterests);
            notifications.AddRange(ClassViewController.ListNotificationInterests());

            List<string> result = new List<string>();
            foreach (string notification in notifications)
            {
                if (!result.Contains(notification))
                {
                    result.Add(notification);
                }
            }

            return result.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {

        }
    }
}
