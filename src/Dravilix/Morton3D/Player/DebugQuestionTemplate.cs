/*
 * Runs a question as a full-screen H5 page and relays messages between that page and the course
 * flow. The constructor reads description audio, a step limit and the whole config; ShowQuestionUI
 * opens the PopupFullH5 window, builds the page URL in PrepareData and asks the mediator to load
 * it. Once the page reports loaded, HandlePageLoaded waits for the page's script bridge and
 * InitQuestionContext pushes config and coin data into it. Page messages then arrive through
 * OnH5Msg, which dispatches on a key to handlers that play media, record answers, send tracking
 * events or end the question. The shared mState value decides which messages are still accepted
 * and keeps the exit paths from running twice.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Newtonsoft.Json.Linq;
using SensorsAnalytics;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public class DebugQuestionTemplate : MiniGameTemplate, IQuestionBehaviorInfo
    {
        public const string TAG = "[DebugQuestionTemplate]";

        /// <summary>
        /// Created fresh in HandlePageLoaded, so handlers that dereference it assume the page has
        /// loaded first; FinishQuestion and FillBehaviourInfo also cope with it being null.
        /// </summary>
        private DebugQuestionAnswer mAnswer;

        /// <summary>
        /// 在线关卡配置
        /// </summary>
        private JsonData mConfig;

        /// <summary>
        /// Base page address chosen in the constructor from WebAPI.IsTesting; PrepareData appends
        /// the learning context query to it to form mGameUrl.
        /// </summary>
        private string mConfigUrl;

        /// <summary>
        /// Set on the first HandlePageLoaded call so repeated load callbacks are ignored; cleared
        /// again if the page loads after the template has already exited.
        /// </summary>
        private bool mPageLoaded;
        /// <summary>
        /// Mirrors the last EnableBrowserInput call; the select-level, video and back-button
        /// handlers return early while it is false.
        /// </summary>
        private bool mInputEnabled;

        /// <summary>
        /// 题干的语音
        /// </summary>
        public readonly IOnlineRes descAudio;

        /// <summary>
        /// 互动音频
        /// </summary>
        private EventAudio mEventAudio;
        /// <summary>
        /// Gate for HandlePlayAudio; Load turns it on, and EnableAudio(false) also stops any
        /// current playback.
        /// </summary>
        private bool mEnableAudio;
        /// <summary>
        /// Read from debugConfig.maxRryTimes, with 0 when that key is missing, and handed to the
        /// page as initSteps by FillQuestion.
        /// </summary>
        private int mInitRemainingSteps;

        /// <summary>
        /// Message keys the page sends through SendMessageToU3d; OnH5Msg matches the decoded key
        /// against these values.
        /// </summary>
        private const string completeLevel = "completeLevel";
        private const string nextLevel = "nextLevel";
        private const string openSelectLevel = "openSelectLevel";
        private const string playVideo = "playVideo";
        private const string playAudio = "playAudio";
        private const string stopAudio = "stopAudio";
        private const string commitAnswer = "commitAnswer";
        private const string trackEvent = "trackEvent";
        private const string onBackButtonClicked = "onBackButtonClicked";
        private const string onEnter = "onEnter";

        public override string AnswerType => "DEBUG";

        public override bool CanShowHistoryVideo => false;
        protected override float WaitLoadingTime => 80f;

        protected override float WaitGameCoreTime => 10f;

        protected override string ErrorTips => "请切换网络后重试！";

        protected override bool CaptureCanvas => false;

        public DebugQuestionTemplate(IConfig config) : base(config)
        {
            name = "DebugQuestionTemplate";

            // Walks questionItem.description and keeps only the first entry whose type is AUDIO.
            // Its content is parsed as JSON and the url field becomes descAudio. The loop stops at
            // that entry even when the url is empty, so a later AUDIO entry is never used.
            if (config.Has("questionItem"))
            {
                IConfig question = config.Read("questionItem");
                if (question != null && question.Has("description"))
                {
                    IConfig[] descs = question.ReadArray("description");
                    if (descs != null)
                    {
                        for (int i = 0; i < descs.Length; i++)
                        {
                            IConfig desc = descs[i];
                            if (desc != null)
                            {
                                string contentType = desc.ReadString("type", string.Empty);
                                if (contentType == "AUDIO")
                                {
                                    // 播放这段语音
                                    string descContent = desc.ReadString("content", "{}");
                                    JsonData jsonData = JsonMapper.ToObject(descContent);
                                    string audio = jsonData.ReadString("url", string.Empty);
                                    if (!string.IsNullOrEmpty(audio))
                                    {
                                        descAudio = new OnlineRes(audio);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }

                if (question != null)
                {
                    if (question.Has("debugConfig"))
                    {
                        var debugConfig = question.Read("debugConfig");
                        // Without a debugConfig block the field keeps its default of 0.
                        mInitRemainingSteps = debugConfig.ReadInt("maxRryTimes", 0);
                    }
                }
            }

            string str = config.ToString();
            // The config is reparsed with Newtonsoft into compact JSON and then read back into
            // LitJson, so mConfig holds the full question config in the JsonData form later sent
            // to the page.
            mConfig = JsonMapper.ToObject(JObject.Parse(str).ToString(Newtonsoft.Json.Formatting.None));
            // Both branches add the same questionId parameter and differ only in host, so the base
            // URL already contains '?'. PrepareData depends on this to join its query with '&'.
            if (WebAPI.IsTesting)
            {
                mConfigUrl = $"https://code-running-simulation.testing.codeschool.example?questionId={mQuestionConfig.questionId}";
            }
            else
            {
                mConfigUrl = $"https://code-running-simulation.codeschool.example?questionId={mQuestionConfig.questionId}";
            }
        }

        /// <summary>
        /// Turning audio off also stops anything playing. Turning it on only reopens the gate for
        /// the next playAudio message.
        /// </summary>
        public override void EnableAudio(bool enableAudio)
        {
            mEnableAudio = enableAudio;

            if (!mEnableAudio)
            {
                StopAudio();
            }
        }

        /// <summary>
        /// Stopping is done before the status update so playback ends even if SetAudioStatus
        /// throws; that exception is only logged.
        /// </summary>
        public override void StopAudio()
        {
            if (mEventAudio != null) mEventAudio.Stop();

            try
            {
                UnityEngine.Debug.Log($"{TAG}StopAudio");
                SetAudioStatus(AudioPlayStatus.Stopped);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log($"{TAG}StopAudio error = {e}");
            }
        }

        /// <summary>
        /// Builds mGameUrl from the current learning context. A UserId of -1 skips the query and
        /// uses the bare base URL. Otherwise class, chapter, unit, node and subject ids are added
        /// along with the app id and version. Students must also get a code from
        /// WebAPI.GetCodeByToken, and a reply without "code" throws, which ShowQuestionUI turns
        /// into a message box and a shutdown. Teachers send their own id as teacherId.
        /// </summary>
        public async FSTask PrepareData()
        {
            if (mAppProxy.UserId != -1)
            {
                UnitItemMoton unit = mAppProxy.GetLearningUnit();
                string accessToken = mAppProxy.AccessToken;
                long userId = mAppProxy.UserId;
                int classId = mCourseProxy.LearningProxy.ClassId;
                int subjectId = mAppProxy.GetLearningSubjectId();
                int chapterId = mCourseProxy.LearningProxy.ChapterId;
                int unitId = mCourseProxy.LearningProxy.UnitId;
                int nodeId = mCourseProxy.LearningProxy.CurrentNodeId;
                // When there is no live class info the tenant defaults to 1, and a missing
                // learning unit gives templateId -1.
                int tenantId = mAppProxy?.CurLiveClassInfo?.liveTenantId ?? 1;
                int templateId = unit != null ? unit.templateId : -1;
                int calculusId = mCourseProxy.LearningProxy.CurrentCalculusId;
                string businessKey = "";
                // nodeId is sent twice, as nodeId and as parentSourceId, and businessKey is always
                // empty.
                string query = $"classId={classId}&userId={userId}&nodeId={nodeId}&chapterId={chapterId}&businessKey={businessKey}&parentSourceId={nodeId}&referClient={AppProxy.AppID}";
                query += $"&unitId={unitId}&unitFinishFlag=1&tenantId={tenantId}&templateId={templateId}&subjectId={subjectId}&sourceType=calculBoard&sourceId={calculusId}";
                query += $"&version=" + UnityEngine.Application.version;

                if (mAppProxy.isStudent)
                {
                    // admin需要code
                    string code = "";
                    JsonData resJson = await WebAPI.Instance.GetCodeByToken(accessToken);
                    if (resJson != null && resJson.ContainsKey("code"))
                    {
                        code = resJson.ReadString("code", "");
                        query += $"&code={code}";
                    }
                    else
                    {
                        throw new Exception("获取code失败");
                    }
                }
                else
                {
                    //teacherId需要id
                    query += $"&teacherId={userId}";
                }

                // Example: with base "…?questionId=7" and query "classId=3&…", the result is
                // "…?questionId=7&classId=3&…"; only a base without '?' gets one added.
                mGameUrl = mConfigUrl.Contains("?") ? mConfigUrl + "&" + query : mConfigUrl + "?" + query;
            }
            else
            {
                mGameUrl = mConfigUrl;
            }
        }

        public override Runtime.StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new MiniGameRenderAction(q, name + "Element", player, errorCount);
        }

        /// <summary>
        /// Runs as async void, so failures are reported inside the method. It hides the stage, and
        /// on low-memory WebGL devices it raises the resolution to 1. If a PopupFullH5Mediator
        /// already exists it waits one update. It then opens the H5 window without awaiting it and
        /// builds the URL. After the mobile fade it looks the mediator up again to load the URL.
        /// </summary>
        public async override void ShowQuestionUI()
        {
            try
            {
                UnityEngine.Debug.Log($"{TAG}ShowQuestionUI");
                mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                mInputEnabled = true;
                mPageLoaded = false;

                VeryFacade.Instance.SendNotificationImmediately("EVENT_MORTON_STAGE_INVISIABLE");
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WebGLPlayer)
                {
                    VeryFS.Framework.Runtime.Utils.SetResolution(1f);
                }

                PopupFullH5Mediator mediator = VeryFacade.Instance.RetrieveMediator("PopupFullH5Mediator") as PopupFullH5Mediator;
                if (mediator != null)
                {
                    await new WaitForUpdate().AsTask();
                }

                // The URL is cleared before the window opens and filled in by PrepareData
                // afterwards; mediator.LoadUrl runs only after both have finished.
                mGameUrl = "";
                VeryFacade.Instance.ShowWindowAsync("PopupFullH5.Morton", null, false);

                await PrepareData();
                await AVGStage.Instance.WaitMobileFading();

                // The lookup is repeated because the first one may have returned null before
                // ShowWindowAsync created the mediator.
                mediator = VeryFacade.Instance.RetrieveMediator("PopupFullH5Mediator") as PopupFullH5Mediator;
                mediator.LoadUrl();
            }
            catch (Exception e)
            {
                // On failure the WebGL low-memory resolution goes back to 0.75, the error text is
                // shown, and the course shuts down with false.
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WebGLPlayer)
                {
                    VeryFS.Framework.Runtime.Utils.SetResolution(0.75f);
                }
                await VeryFS.Framework.Runtime.UIModule.MsgBox("提示", e.Message);
                await mCourseProxy.Shutdown(false);
            }
        }

        /// <summary>
        /// The Exiting check stops a second call from starting while the first is still waiting.
        /// WaitingExit stays true for the whole FinishQuestion(true), which may keep requesting a
        /// draft until one succeeds. The state ends as Exited.
        /// </summary>
        public async override FSTask ExitGameAsync()
        {
            UnityEngine.Debug.Log($"{TAG}ExitGameAsync enter state={mState}");
            if (mState != PageState.Exiting)
            {
                UnityEngine.Debug.Log($"{TAG}ExitGameAsync begin");

                mState = PageState.Exiting;
                mCourseProxy.WaitingExit = true;

                // 退出前保存草稿
                await FinishQuestion(true);

                mCourseProxy.WaitingExit = false;

                mState = PageState.Exited;

                UnityEngine.Debug.Log($"{TAG}ExitGameAsync end");
            }
        }

        protected override void RegisterJSCallbacks()
        {
            base.RegisterJSCallbacks();
            // Makes __OnH5Msg callable from page script; the SendMessageToU3d wrapper added in
            // GetScriptContext calls it.
            mBrowser.RegisterFunctionEx("__OnH5Msg", OnH5Msg);
        }

        protected override string GetScriptContext()
        {
            // Adds window.SendMessageToU3d to the base script context. An undefined value becomes
            // an empty string, and the value is URI-encoded before the {key, value} object reaches
            // __OnH5Msg.
            return base.GetScriptContext() + @"window.SendMessageToU3d=function(key, value) {
    if (typeof(value) == 'undefined') {
        value = '';
    }

    var encodeValue = encodeURIComponent(value);
    var jsonData = {
        key : key,
        value : encodeValue
    };
    __OnH5Msg(jsonData);
};";
        }

        /// <summary>
        /// The method runs at most once per successful load and waits one frame before doing any
        /// work. If the template reached Exited or a later state during that frame, it clears
        /// mPageLoaded and stops. Otherwise it creates a new answer, waits for the page's
        /// SendMessageToJs function, and then sends the initial data.
        /// </summary>
        protected async override void HandlePageLoaded()
        {
            if (mPageLoaded)
            {
                UnityEngine.Debug.Log($"{TAG}HandlePageLoaded is already loaded!");
                return;
            }

            mPageLoaded = true;
            int frame = UnityEngine.Time.frameCount;
            // Compares the frame counter captured before the await, so execution resumes on the
            // next frame.
            await FSTask.When(() => frame != UnityEngine.Time.frameCount);
            if (mState >= PageState.Exited)
            {
                mPageLoaded = false;
                UnityEngine.Debug.Log($"{TAG}HandlePageLoaded in invalid state {mState}");
                return;
            }

            base.HandlePageLoaded();
            mAnswer = new DebugQuestionAnswer();
            await WaitJS();
            InitQuestionContext();
        }

        /// <summary>
        /// Only WebGL builds wait here; other platforms return at once. The check script returns
        /// ERROR_SUCCESS once window.SendMessageToJs is a function. ret is set inside the
        /// evaluation callback, so the loop polls every 250 ms until a callback reports success. If
        /// mBrowser is null nothing is evaluated and the loop keeps waiting.
        /// </summary>
        private async FSTask WaitJS()
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WebGLPlayer)
            {
                HotLog.Debug($"[DebugQuestionTemplate]WaitJS start!");
                string checkScript = @"
                (function() {
                    try {
                        if (typeof window.SendMessageToJs !== 'function') {
                            return 'ERROR_FUNCTION';
                        }

                        return 'ERROR_SUCCESS';
                    } catch (e) {
                        return 'ERROR_FUNCTION';
                    }
                })();
            ";
                bool ret = false;
                do
                {
                    mBrowser?.EvaluateJavaScript(checkScript, (result) =>
                    {
                        ret = result == "ERROR_SUCCESS";
                    }, true);

                    if (!ret)
                    {
                        await FSTask.Delay(250);
                    }
                }
                while (!ret);
                HotLog.Debug($"[DebugQuestionTemplate]WaitJS end!");
            }
        }

        /// <summary>
        /// A load error reported after the page has entered Running is only logged, so a page that
        /// is already running is not torn down.
        /// </summary>
        public override void HandlePageLoadError()
        {
            if (mState == PageState.Running)
            {
                UnityEngine.Debug.Log($"{TAG}HandlePageLoadError page is loaded!");
                return;
            }

            base.HandlePageLoadError();
        }

        public override void EnableBrowserInput(bool enable)
        {
            UnityEngine.Debug.Log($"{TAG}EnableBrowserInput enable={enable}");
            base.EnableBrowserInput(enable);

            mInputEnabled = enable;
        }

        /// <summary>
        /// Adds the remaining-steps limit from debugConfig as initSteps to a JSON object supplied
        /// by the caller.
        /// </summary>
        public void FillQuestion(JsonData jsonData)
        {
            jsonData["initSteps"] = mInitRemainingSteps;
        }

        /// <summary>
        /// Sends two Base64-encoded payloads. setMortonData carries the full config plus runtime
        /// flags: whether the node is already passed, whether the platform is mobile, and whether
        /// to show an exit button. setCoinData carries the reward settings from the DEBUG question
        /// rule and the lesson's gold status.
        /// </summary>
        private void InitQuestionContext()
        {
            JsonData jsonData = new JsonData();

            bool passed = mCourseProxy.IsCourseNodePassed(mCourseProxy.LearningProxy.CurrentNodeId);
            bool isMobile = UnityEngine.Application.isMobilePlatform;
            // showExitButton is true only on mobile outside a live course taken as a student. For
            // example, a student in a live course on a phone gets mobile=true and
            // showExitButton=false.
            bool isLiveCourse = mAppProxy.isInLiveCourse && mAppProxy.isStudent;

            jsonData["config"] = mConfig;
            jsonData["runtime"] = new JsonData
            {
                ["passed"] = passed,
                ["mobile"] = isMobile,
                ["showExitButton"] = isMobile && !isLiveCourse
            };

            string json = global::Base64Decoder.Base64Encode(jsonData.ToJson());
            SendMessageToJs("setMortonData", json);

            // 发送页面metadata
            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            LessonLevelUnitData lud = appProxy.GetLearningUnit()?.lessonLevelUnitData;
            JsonData goldCfg = new JsonData();
            QuestionRuleCfg questionConfig = goldProxy.model.GetQuestionRule(AnswerType);
            goldCfg["goldOpen"] = lessonProxy.IsGoldRewardUnit(lud, false);
            goldCfg["baseCoin"] = questionConfig.baseCoin;
            goldCfg["baseWeight"] = questionConfig.baseWeight;
            goldCfg["difficulty"] = mQuestionConfig.difficulty;
            goldCfg["showGold"] = true;
            goldCfg["difficultyWeight"] = questionConfig.GetDifficultyWeight(mQuestionConfig.difficulty);
            goldCfg["behaviorWeights"] = questionConfig.behaviorWeights?.ToJson();
            goldCfg["showDifficulty"] = lessonProxy.IsGoldRewardUnit(lud, false);
            goldCfg["isTask"] = false;
            // When the weekly study quest target is shown, the quest's reward coins replace the
            // rule's baseCoin. The task text becomes a completed message or the quest condition.
            if (appProxy.QuestManager.NeedShowQuestTarget(QuestBigType.WeeklyStudy))
            {
                Quest quest = appProxy.QuestManager.CurrentWeeklyStudyQuest;
                goldCfg["isTask"] = true;
                goldCfg["taskText"] = quest.IsCompleted ? "任务已完成" : quest.ConditionDesc;
                goldCfg["baseCoin"] = quest.RuntimeRewardCoins;
                goldCfg["isTaskCompleted"] = quest.IsCompleted;
            }
            UnityEngine.Debug.Log($"[DebugQuestionTemplate]InitQuestionContext goldCfg={goldCfg.ToJson()}");

            json = global::Base64Decoder.Base64Encode(goldCfg.ToJson());
            SendMessageToJs("setCoinData", json);
        }

        /// <summary>
        /// Messages are handled only in Running or WaitGameCore. Once a completion or next-level
        /// handler sets Exited, later page messages are dropped. The value is Base64-decoded before
        /// dispatch, and for commitAnswer only the key is logged, not the answer body. Any
        /// exception from a handler is caught and logged, so a bad payload does not propagate back
        /// into the browser callback.
        /// </summary>
        private void OnH5Msg(JsonData data)
        {
            try
            {
                if (mState != PageState.Running && mState != PageState.WaitGameCore)
                {
                    UnityEngine.Debug.Log($"{TAG}OnH5Msg from invalid page state={mState}, msg={data.ToJson()}");
                    return;
                }

                string key = data.ReadString("key", "");
                string value = DecodeBase64(data.ReadString("value", ""));
                if (key == commitAnswer)
                {
                    UnityEngine.Debug.Log($"{TAG}OnH5Msg key: {key}");
                }
                else
                {
                    UnityEngine.Debug.Log($"{TAG}OnH5Msg key: {key}, value: {value}, {data.ToJson()}");
                }

                switch (key)
                {
                    case completeLevel:
                        HandleCompleteLevel();
                        break;
                    case nextLevel:
                        HandleNextLevel();
                        break;
                    case openSelectLevel:
                        HandleOpenSelectLevel();
                        break;
                    case playVideo:
                        HandlePlayVideo(value);
                        break;
                    case playAudio:
                        HandlePlayAudio(value);
                        break;
                    case stopAudio:
                        HandleStopAudio();
                        break;
                    case commitAnswer:
                        // commitAnswer and trackEvent values must be JSON text; the other keys
                        // pass the decoded string, which the handlers convert with a JsonData
                        // cast.
                        HandleCommitAnswer(JsonMapper.ToObject(value));
                        break;
                    case trackEvent:
                        HandleTrackEvent(JsonMapper.ToObject(value));
                        break;
                    case onBackButtonClicked:
                        HandleBackButtonClicked();
                        break;
                    case onEnter:
                        HandleOnEnter();
                        break;
                    default:
                        UnityEngine.Debug.LogError($"{TAG} Receive invalid key: {key}, value: {value}, {data.ToJson()}");
                        break;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}OnH5Msg error, {e}");
            }
        }

        /// <summary>
        /// 完成
        /// </summary>
        private async void HandleCompleteLevel()
        {
            mState = PageState.Exited;

            // 提交当前进度
            mAnswer.SetSuccess(true);

            // 检查是否是金币模式
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            LessonLevelUnitData lud = appProxy.GetLearningUnit()?.lessonLevelUnitData;
            bool isGoldUnit = lessonProxy.IsGoldRewardUnit(lud, false);
            if (isGoldUnit)
            {
                // 由H5显示成功失败
            }
            else
            {
                await VeryFacade.Instance.ShowWindowAsync("PopupChallengeComplete.Morton", null, true);
            }
            CommitAnswer(mAnswer, EventBuilder.EventType.AutoSave);
            FillBehaviourInfo(mCourseProxy.CurQuestion);

            FinishQuestion();
        }

        /// <summary>
        /// Skipping follows the same path as the page's nextLevel message and always reports true.
        /// </summary>
        public override bool SkipQuestion()
        {
            HandleNextLevel();
            return true;
        }

        /// <summary>
        /// Sets the answer from the JSON passed in and auto-saves it. mAnswer must already exist,
        /// which only happens after HandlePageLoaded.
        /// </summary>
        protected override void ParseAnswerInfo(JsonData json)
        {
            mAnswer.SetAnswer(json);
            CommitAnswer(mAnswer, EventBuilder.EventType.AutoSave);
        }

        public override void Load(GImage view = null)
        {
            base.Load(view);
            mEnableAudio = true;
        }

        /// <summary>
        /// The event audio is disposed and cleared before base unload, so a later playAudio creates
        /// a new player.
        /// </summary>
        public override void Unload()
        {
            if (mEventAudio != null)
            {
                mEventAudio.Dispose();
                mEventAudio = null;
            }

            base.Unload();
        }

        /// <summary>
        /// 下一关
        /// </summary>
        private async void HandleNextLevel()
        {
            mState = PageState.Exited;
            CommitAnswer(mAnswer, EventBuilder.EventType.AutoSave);
            FinishQuestion();
        }

        private void HandleOpenSelectLevel()
        {
            if (!mInputEnabled)
            {
                UnityEngine.Debug.Log($"{TAG}HandleOpenSelectLevel is called when input is not enabled!");
                return;
            }

            // Starts the select-level flow without waiting for it; live-course students are
            // rejected inside ShowSceneMenuAsync.
            ShowSceneMenuAsync();
        }

        /// <summary>
        /// The decoded message value is treated as a plain URL string and passed as the only
        /// argument to the PopupVideo window.
        /// </summary>
        private async void HandlePlayVideo(JsonData jsonData)
        {
            if (!mInputEnabled)
            {
                UnityEngine.Debug.Log($"{TAG}HandlePlayVideo is called when input is not enabled!");
                return;
            }

            string url = (string)jsonData;
            await VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { url }, true);
        }

        /// <summary>
        /// When the question has description audio, that clip is always the one played, whatever
        /// URL the page sends, and one player is reused. Otherwise the player is rebuilt only when
        /// the requested URL differs from the current one. Example: playing "a" twice reuses one
        /// player, and then "b" disposes it and creates a new one.
        /// </summary>
        private void HandlePlayAudio(JsonData jsonData)
        {
            if (!mEnableAudio)
            {
                UnityEngine.Debug.Log($"{TAG}HandlePlayAudio, enable audio = false");
                return;
            }

            if (descAudio != null)
            {
                // 播放题干语音
                if (mEventAudio == null)
                {
                    mEventAudio = new EventAudio(descAudio);
                }
            }
            else
            {
                // 播放互动语音
                string url = (string)jsonData;
                if (mEventAudio != null && mEventAudio.url != url)
                {
                    UnityEngine.Debug.Log($"{TAG}HandlePlayAudio, url diff, create new");
                    mEventAudio.Dispose();
                    mEventAudio = null;
                }

                UnityEngine.Debug.Log($"{TAG}HandlePlayAudio, play audio");
                if (mEventAudio == null)
                {
                    mEventAudio = new EventAudio(new OnlineRes(url));
                }
            }

            mEventAudio.Play();
        }

        private void HandleStopAudio()
        {
            UnityEngine.Debug.Log($"{TAG}HandlePlayAudio, stop audio");
            if (mEventAudio == null) return;
            mEventAudio.Stop();
        }

        /// <summary>
        /// Uses the Answering event type, while the completion, next-level and ParseAnswerInfo
        /// paths use AutoSave.
        /// </summary>
        private void HandleCommitAnswer(JsonData jsonData)
        {
            mAnswer.SetAnswer(jsonData);
            CommitAnswer(mAnswer, EventBuilder.EventType.Answering);
        }

        private void HandleBackButtonClicked()
        {
            if (!mInputEnabled)
            {
                UnityEngine.Debug.Log($"{TAG}HandleBackButtonClicked is called when input is not enabled!");
                return;
            }

            // Leaving the classroom is done by notification, not by calling ExitGameAsync here.
            VeryFacade.Instance.SendNotificationImmediately("EVT_EXIT_CLASSROOM");
        }

        /// <summary>
        /// The first onEnter moves the state to Running, finishes the loading progress at 100,
        /// shows the H5 element and broadcasts EVT_ENTER. It also starts the microphone connection
        /// when the IDE reports one. Later onEnter messages are ignored.
        /// </summary>
        private async void HandleOnEnter()
        {
            if (mState == PageState.Running)
            {
                UnityEngine.Debug.Log($"{TAG}HandleOnEnter is not needed, it's running now!");
                return;
            }

            mState = PageState.Running;

            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
            VeryFacade.Instance.SendNotification("EVENT_H5ELEMENT_SHOW");
            VeryFacade.Instance.SendNotification(EVT_ENTER);

            if (IDEProxy.IsConnectMicphone)
            {
                VeryFacade.Instance.SendNotification("EVENT_BEGIN_CONNECTMICROPHONE");
            }
        }

        /// <summary>
        /// Messages without an eventType are dropped. Common track properties are built first, and
        /// then each eventArgs entry is added under its own key. Arrays and objects are stored as
        /// JSON text; scalars are stored as int, string, bool, double or long in that order of
        /// checks. The result is sent with SensorsDataAPI.Track. An eventArgs key with the same
        /// name as a common property overwrites it.
        /// </summary>
        private void HandleTrackEvent(JsonData jsonData)
        {
            string eventType = jsonData.ReadString("eventType", "");
            if (string.IsNullOrEmpty(eventType))
            {
                UnityEngine.Debug.Log($"{TAG}HandleTrackEvent with event type invalid");
                return;
            }

            JsonData jsonEventProperties = jsonData["eventArgs"];
            Dictionary<string, object> props = mCourseProxy?.LearningProxy?.AppProxyHandle?.BuildCommonTrackProperties(true);
            foreach (string key in jsonEventProperties.Keys)
            {
                JsonData val = jsonEventProperties[key];
                if (val.IsArray || val.IsObject)
                {
                    props[key] = jsonEventProperties[key].ToJson();
                }

                if (val.IsInt)
                {
                    props[key] = (int)val;
                }
                else if (val.IsString)
                {
                    props[key] = (string)val;
                }
                else if (val.IsBoolean)
                {
                    props[key] = (bool)val;
                }
                else if (val.IsDouble)
                {
                    props[key] = (double)val;
                }
                else if (val.IsLong)
                {
                    props[key] = (long)val;
                }
            }

            SensorsDataAPI.Track(eventType, props);
        }

        /// <summary>
        /// Students in a live course only see a hint. Otherwise the IM view is closed, the
        /// node-list show and click events are tracked, and the jump-scene popup is awaited. Only a
        /// positive scene id leads to a jump, and that jump does not force the end.
        /// </summary>
        public async void ShowSceneMenuAsync()
        {
            if (mAppProxy.isInLiveCourse && mAppProxy.isStudent)
            {
                VeryFacade.Instance.ShowHint("直播课中无法选关");
                return;
            }

            VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");

            mCourseProxy.LearningProxy.TrackClassNodeListShowProperties();
            mCourseProxy.LearningProxy.TrackClassNodeListClickEvent();
            int sceneId = await VeryFacade.Instance.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            HotLog.LogTrack(TAG, $"ShowSceneMenuAsync click sceneId: " + sceneId);

            if (sceneId > 0)
            {
                Jump2Scene(sceneId, false);
            }
        }

        /// <summary>
        /// The question is finished with abort first, and the eye-protection view is shown when it
        /// is active and the jump is not forced. The jump itself waits for the end of the current
        /// frame.
        /// </summary>
        public async void Jump2Scene(int sceneId, bool forceEnd = false)
        {
            await FinishQuestion(true);
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd)
            {
                await EyeProtection.Instance.ShowEyeProtectionView(true, true, mCourseProxy.LearningProxy.ActionObject);
            }

            await new UnityEngine.WaitForEndOfFrame().AsTask();
            mCourseProxy.JumpScene(sceneId, forceEnd, true);
        }


        /// <summary>
        /// Invalid answers are discarded without being committed. A valid one is marked completed
        /// before it goes to the current question, and nothing is sent when there is no current
        /// question.
        /// </summary>
        private void CommitAnswer(DebugQuestionAnswer answer, EventBuilder.EventType type = EventBuilder.EventType.None)
        {
            if (!answer.IsValidAnswer()) return;
            answer.IsCompleted = true;
            mCourseProxy.CurQuestion?.CommitAnswer(answer, type);
        }

        /// <summary>
        /// 结束题目序列
        /// </summary>
        /// <returns></returns>
        private async FSTask FinishQuestion(bool abort = false)
        {
            if (mAnswer == null || !mAnswer.IsValidAnswer())
            {
                bool ret = false;
                while (!ret)
                {
                    ret = await RequestDraft();
                }
            }

            mCourseProxy.FinishQuestion(abort);
        }

        /// <summary>
        /// Takes the first element of the answer's data array that has a bonusNumber. That element
        /// gives the bonus count and an isAllCorrect value stored as 1 or 0, and the result
        /// replaces the question's behaviorInfo. If no element has bonusNumber, the question's
        /// existing value is kept.
        /// </summary>
        public void FillBehaviourInfo(Question question)
        {
            if (question != null)
            {
                JsonData jo = mAnswer?.ToEventAnswerJson();
                if (jo != null && jo.ContainsKey("data"))
                {
                    JsonData data = jo["data"];
                    if (data != null && data.IsArray)
                    {
                        foreach (JsonData jd in data)
                        {
                            if (jd.ContainsKey("bonusNumber"))
                            {
                                int bonusNumber = jd.ReadInt("bonusNumber", 0);
                                BehaviorInfo info = new BehaviorInfo();
                                info.bonusNum = bonusNumber;
                                info.isAllCorrect = jd.ReadBool("isAllCorrect", false) ? 1 : 0;
                                question.behaviorInfo = info;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
