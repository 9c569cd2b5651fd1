/*
 * Adapts a course question of type "scratch2DDravilix" to the block-programming IDE.
 * InitCustomConfig turns the question config into URLs, UI flags and mission content.
 * ShowQuestionUI fetches the latest saved draft and homework state, waits for extensions to load,
 * and hands off to EnterIDE. EnterIDE configures the IDE and registers callbacks that count
 * passes, failures and attempts, write learning statistics, and raise result notifications.
 * Counters such as _currentErrorCount are shared between those callbacks, the WrongTimes and
 * SuccessTimes properties, and OnQuestionViewAppear, which resets them. CreateAction must run
 * before ShowQuestionUI, because draft lookup matches on the stored question's id.
 */
namespace Scripts.Hotfix
{
    using System;
    using System.Collections.Generic;
    using LitJson;
    using Newtonsoft.Json;
    using Dravilix.Morton3D.Player;
    using Dravilix.Morton3D.Player.Config;
    using Question = Dravilix.Morton3D.Player.Question;
    using Dravilix.Morton3D.Runtime;
    using FairyGUI;
    using ScratchIDE.Proxy;
    using Scripts.Application;
    using Scripts.Hotfix.Proxies;
    using UnityEngine;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities.Async;

    // sb3 依旧以 3.0 居多，所以单独开一个类
    public class Scratch2DMortonQuestionTemplate : Dravilix.Morton3D.Player.CustomQuestionTemplate, IQuestionElement, ICodeQuestionTemplate
    {
        /// <summary>
        /// Used as the tag in log and tracking calls, as the template name on built answers, and in
        /// the parameter sent to the IDE popup.
        /// </summary>
        public const string TemplateName = "scratch2DDravilix";
        /// <summary>
        /// 参考答案html地址
        /// </summary>
        private string answerUrl = null;

        protected string _title;
        protected StageViewIDEPlayer _player;
        /// <summary>
        /// These flags are filled by InitCustomConfig and later passed together to
        /// ScratchIDEProxy.SetScratchMortonInfo in EnterIDE.
        /// </summary>
        protected bool _noStart = false;
        protected bool _needUpload = false;
        protected bool _noMoreBlock = false;
        protected bool _noParamEditor = false;
        protected bool _iDEFullScreen = false;
        protected bool _isAllowSubmitWithoutModify = false;
        protected bool _isOfficialIDE3 = false;
        /// <summary>
        /// Set only from an "AUTO" entry nested under projectScratchChallengeTypeEnum inside the
        /// isOfficialIDE array.
        /// </summary>
        protected bool _autoSubmitScratch3 = false;
        protected bool _isFreeCreation = false;
        protected bool _noVirtualKeyboard = false;   // 是否隐藏页面键盘
        /// <summary>
        /// When true, ShowQuestionUI keeps an existing draft URL, and the load-finished callback
        /// reports EXAM mode.
        /// </summary>
        public bool _isExamPaper = false;
        /// <summary>
        /// Passed to the IDE popup, and reported with the "model_show" event when a free-creation
        /// project finishes loading.
        /// </summary>
        public string usedModuleId = null;

        public bool IDEFullScreen
        {
            get { return _iDEFullScreen; }
        }

        /// <summary>
        /// Read-only view of the noVirtualKeyboard config flag.
        /// </summary>
        public bool NoVirtualKeyboard => _noVirtualKeyboard;

        /// <summary>
        /// 从IDE中传递出来的h5按钮配置
        /// </summary>
        public H5ButtonConfig H5ButtonConfig { get; private set; }

        public UnityEngine.Rect[] IdeWebRects { get; set; }

        /// <summary>
        /// Grows in Update while the IDE is not running, and resets to zero while it runs;
        /// OnQuestionViewAppear exposes it to PromptData through a lambda.
        /// </summary>
        public float IDENoRunningDuration { get; set; }

        /// <summary>
        /// Grows in Update while no block drag is flagged, and resets while the IDE runs or when
        /// event codes 14 or 15 arrive.
        /// </summary>
        public float BlockNoDraggingDuration { get; set; }

        /// <summary>
        /// 暂留草稿地址
        /// </summary>
        protected string _draftUrl = null;
        /// <summary>
        /// Also used as the fallback for OssHelper.LastOssURL when a run result is tracked and no
        /// upload URL was recorded.
        /// </summary>
        public string DraftUrl
        {
            get
            {
                return _draftUrl;
            }
            set
            {
                _draftUrl = value;
            }
        }
        /// <summary>
        /// Built from subjectUrl's httpPre, relativePath and suffix. It stays empty when that node
        /// is missing, and serves as the project URL when no draft exists.
        /// </summary>
        public string _sb3Url = "";
        /// <summary>
        /// 阅卷PC端
        /// </summary>
        public bool isTeacherEditorMode = false;
        /// <summary>
        /// 是否需要自动生成token
        /// </summary>
        public bool needGenTestToken = false;

        /// <summary>
        /// Both proxies are looked up by name in the constructor before InitCustomConfig runs, so
        /// InitCustomConfig can push IsFreeCreation into _appProxy.
        /// </summary>
        protected CourseProxy _courseProxy;
        protected AppProxy _appProxy = null;

        /// <summary>
        /// Set by the RunStart event and cleared by RunAbort; Update reads it to decide which idle
        /// timer to grow.
        /// </summary>
        protected bool _isIDERunning = false;
        protected bool _blockDragging = false;

        public string AnswerURL => answerUrl;
        public string OriginSb3Url => _sb3Url;

        public string defaultCoverUrl = "";

        // 脚本执行轨迹（key：项目.sb3文件路径 value：轨迹信息）
        public Dictionary<string, BlockOperationRecord> BlockOperationRecordHistory = new Dictionary<string, BlockOperationRecord>();

        // IDE运行次数
        public int IdeRunHistory = 0;

        private List<MixElement> _taskInfo = null;
        /// <summary>
        /// Mission content is hidden in share nodes: the getter returns null there, even when
        /// _taskInfo was parsed.
        /// </summary>
        public List<MixElement> taskInfo
        {
            get
            {
                if (_courseProxy.IsInShareNode())
                {
                    return null;
                }
                else
                    return _taskInfo;
            }
        }
        /// <summary>
        /// Cleared when ShowQuestionUI starts and set again in the load-finished callback after
        /// counters are reset.
        /// </summary>
        public bool LoadFinish { get; set; } = false;

        /// <summary>
        /// Assigned by CreateAction; ShowQuestionUI reads its id to pick the matching entry from
        /// the draft's questionList.
        /// </summary>
        protected Question _question;
        // 当前节点的最大容错错误次数
        protected int _maxErrorCount;
        // 错误次数
        protected int _currentErrorCount;
        // 成功次数
        protected int _currentSuccessCount;
        /// <summary>
        /// The failure limit; a RunFailed event that brings the error count up to it ends the
        /// question with an IDE_RESULT notification.
        /// </summary>
        public int MaxErrorCount { get => _maxErrorCount; set => _maxErrorCount = value; }
        public int CurrentErrorCount { get => _currentErrorCount; set => _currentErrorCount = value; }

        private bool _waitRunningResult = false;

        /// <summary>
        /// Start of the current run. The setter refreshes it whenever waitRunningResult becomes
        /// true, and the run callbacks subtract it to report whole seconds.
        /// </summary>
        protected float _waitRunningResultStartTime = Time.realtimeSinceStartup;

        protected bool waitRunningResult
        {
            get
            {
                return _waitRunningResult;
            }
            // Only a true value restarts the clock, so clearing the flag leaves the last start
            // time unchanged.
            set
            {
                this._waitRunningResult = value;
                if (value)
                {
                    this._waitRunningResultStartTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Recreated on every ShowQuestionUI. It is Reset when loading finishes and Init is called
        /// on each failure while below the limit; its completions arrive in CompleteCallback.
        /// </summary>
        public ScratchFeedbackLogic feedbackLogic = null;

        /// <summary>
        /// 获取反馈列表
        /// </summary>
        protected List<QuestionFeedback> triggeredFeedback = new List<QuestionFeedback>();
        public bool IsOfficialIDE3
        {
            get => _isOfficialIDE3;
        }

        /// <summary>
        /// Proxies must be resolved before InitCustomConfig, which writes IsFreeCreation into the
        /// app proxy.
        /// </summary>
        public Scratch2DMortonQuestionTemplate(IConfig config) : base(config)
        {
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            InitCustomConfig(config);
        }

        /// <summary>
        /// Reads every optional setting defensively, so a malformed entry falls back to its default
        /// without aborting the rest. A null config switches to free-creation defaults instead.
        /// </summary>
        protected virtual void InitCustomConfig(IConfig config)
        {
            if (config != null)
            {
                // Reset first, so a config without subjectUrl leaves an empty project URL rather
                // than a value from an earlier call.
                _sb3Url = "";
                if (config.Has("subjectUrl"))
                {
                    IConfig subjConfig = config.Read("subjectUrl");
                    if (subjConfig != null)
                    {
                        string httpPre = subjConfig.ReadString("httpPre");
                        string relativePath = subjConfig.ReadString("relativePath");
                        string suffix = subjConfig.ReadString("suffix");
                        _sb3Url = httpPre + relativePath + suffix;
                    }
                }

                if (config.Has("answerUrl"))
                {
                    IConfig answerConfig = config.Read("answerUrl");
                    if (answerConfig != null)
                    {
                        string httpPre = answerConfig.ReadString("httpPre");
                        string relativePath = answerConfig.ReadString("relativePath");
                        string suffix = answerConfig.ReadString("suffix");
                        answerUrl = httpPre + relativePath + suffix;
                    }
                }

                // Falls back to a default course title when the config has no title.
                _title = config.ReadString("title", "迷你硬件编程课");

                // 头部不显示开始游戏按钮就是过去noStart的true
                try
                {
                    // A flag counts as on when its config array has at least one element; a
                    // missing or unreadable array makes ReadArray throw, which the catch turns
                    // into false.
                    _noStart = config.ReadArray("noStart").Length != 0;
                }
                catch (Exception)
                {
                    _noStart = false;
                }

                // 头部上传按钮 旧版展示又true
                try
                {
                    _needUpload = config.ReadArray("needUpload").Length != 0;
                }
                catch (Exception)
                {
                    _needUpload = false;
                }

                // 原名noChangeModuleDan 异常NoneDan ，判断ui上展示还有没有积木拖动框
                try
                {
                    _noMoreBlock = config.ReadArray("noMoreBlock").Length != 0;
                }
                catch (Exception)
                {
                    _noMoreBlock = false;
                }

                // 原名NoRuleNone
                try
                {
                    _noParamEditor = config.ReadArray("noParamEditor").Length != 0;
                }
                catch (Exception)
                {
                    _noParamEditor = false;

                }

                // 原名isIDEfullscreen 异常NoneNone 是否创作界面全屏
                try
                {
                    _iDEFullScreen = config.ReadArray("isIDEfullscreen").Length != 0;
                }
                catch (Exception)
                {
                    _iDEFullScreen = false;
                }

                // 允许不改代码直接提交 不显示拖拽
                try
                {
                    _isAllowSubmitWithoutModify = config.ReadArray("isAllowSubmitWithoutModify").Length != 0;
                }
                catch (Exception)
                {
                    _isAllowSubmitWithoutModify = false;
                }

                // 是否3.0官方编程
                try
                {
                    // Both flags are reset before the loop. When several nodes carry the key, the
                    // last one read wins, and any exception restores both to false.
                    _isOfficialIDE3 = false;
                    _autoSubmitScratch3 = false;
                    if (config.Has("isOfficialIDE"))
                    {
                        IConfig[] officialNode1 = config.ReadArray("isOfficialIDE");


                        foreach (var node1 in officialNode1)
                        {
                            if (node1.Has("isOfficialIDE"))
                            {
                                _isOfficialIDE3 = node1.ReadString("isOfficialIDE") == "true";
                            }

                            if (node1.Has("projectScratchChallengeTypeEnum"))
                            {
                                IConfig[] officialNode2 = node1.ReadArray("projectScratchChallengeTypeEnum");
                                foreach (var node2 in officialNode2)
                                {
                                    if (node2.Has("AUTO"))
                                    {
                                        _autoSubmitScratch3 = node2.ReadString("AUTO") == "true";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    _isOfficialIDE3 = false;
                    _autoSubmitScratch3 = false;
                }

                // 自由创作
                try
                {
                    // Unlike the array-based flags, isFreeCreation is read as a boolean value.
                    _isFreeCreation = config.ReadBool("isFreeCreation", false);
                }
                catch (Exception)
                {
                    _isFreeCreation = false;
                }

                //是否隐藏页面虚拟键盘
                try
                {
                    _noVirtualKeyboard = config.ReadArray("noVirtualKeyboard").Length != 0;
                }
                catch (Exception)
                {
                    _noVirtualKeyboard = false;
                }

                try
                {
                    // The index variable is shared by the text and picture loops. Int32.TryParse
                    // writes 0 to it on failure, so any entry whose index does not parse ends up
                    // with index 1.
                    int index = 0;
                    _taskInfo = new List<MixElement>();
                    if (config.Has("missionText"))
                    {
                        IConfig[] missionTextConfig = config.ReadArray("missionText");

                        foreach (var textNode in missionTextConfig)
                        {
                            if (!Int32.TryParse(textNode.ReadString("index"), out index))
                            {
                                index++;
                            }
                            // Text entries are built with the fixed values 26 and 5 as their last
                            // two arguments.
                            _taskInfo.Add(
                                new MixElementTxt(
                                    EImgTxtElementType.Txt,
                                    index,
                                    textNode.ReadString("text"),
                                    26,
                                    5)
                            );
                        }
                    }

                    if (config.Has("missionPicture"))
                    {
                        IConfig[] missionPictureConfig = config.ReadArray("missionPicture");

                        foreach (var pictureNode in missionPictureConfig)
                        {
                            if (!Int32.TryParse(pictureNode.ReadString("index"), out index))
                            {
                                index++;
                            }
                            // OnlineRes resolves the picture node to a URL, and only that URL is
                            // stored in the element.
                            OnlineRes picInfo = new OnlineRes(pictureNode.Read("picture"), false);
                            _taskInfo.Add(new MixElement(EImgTxtElementType.Img, index, picInfo.GetURL(), false));
                        }
                    }

                    if (config.Has("missionVideo"))
                    {
                        IConfig[] missionVideoConfig = config.ReadArray("missionVideo");

                        foreach (var videoNode in missionVideoConfig)
                        {
                            OnlineRes videoInfo = new OnlineRes(videoNode.Read("video"), false);
                            // Video and audio entries do not read an index and are always added
                            // with index 0.
                            _taskInfo.Add(new MixElement(EImgTxtElementType.Video, 0, videoInfo.GetURL(), false));
                        }
                    }

                    if (config.Has("missionAudio"))
                    {
                        IConfig[] missionAudioConfig = config.ReadArray("missionAudio");

                        foreach (var audioNode in missionAudioConfig)
                        {
                            OnlineRes audioInfo = new OnlineRes(audioNode.Read("audio"), false);
                            _taskInfo.Add(new MixElement(EImgTxtElementType.Audio, 0, audioInfo.GetURL(), false));
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception stops parsing the remaining mission sections, but entries
                    // already added stay in _taskInfo.
                    Debug.LogErrorFormat("Scratch2DMortonQuestionTemplate exception {0}", e.ToString());
                }
            }
            else
            {
                // Without a config the question opens as a non-homework free-creation project
                // titled as such, with no project or answer URL.
                _title = "自由创作";
                _isFreeCreation = true;
                IsHomework = false;
                _noVirtualKeyboard = false;
            }

            // Runs for both branches, so the app proxy always sees the final free-creation state.
            if (_appProxy != null)
            {
                _appProxy.IsFreeCreation = _isFreeCreation;
            }
        }

        /// <summary>
        /// Installed as IDEProxy.FireEvent in EnterIDE. A failCount event is both announced as
        /// IDE_RUN_FAIL_ONCE and forwarded to EventManager, and every other key except
        /// scratch.code.param is forwarded unchanged.
        /// </summary>
        protected static void HandleScratchFireEvent(string eventKey, string eventParam)
        {
            if (eventKey == "scratch.stage.failCount")
            {
                HotLog.Info("[H5Button] 收到 scratch.stage.failCount=" + eventParam + "，派发 IDE_RUN_FAIL_ONCE");
                VeryFacade.Instance.SendNotification("IDE_RUN_FAIL_ONCE", eventParam);
            }

            if (eventKey != "scratch.code.param")
            {
                EventManager.FireEvent(eventKey, eventParam);
                return;
            }

            string result = null;
            string msg = null;
            try
            {
                // Only a JSON object payload is inspected; other payloads leave result null, so
                // the SetParam check below returns early.
                var root = LitJson.JsonMapper.ToObject(eventParam);
                if (root != null && root.IsObject)
                {
                    if (root.ContainsKey("result") && root["result"] != null) result = root["result"].ToString();
                    if (root.ContainsKey("msg") && root["msg"] != null) msg = root["msg"].ToString();
                }
            }
            catch (Exception e)
            {
                // Invalid JSON is logged and dropped without sending any notification.
                HotLog.LogTrackError(TemplateName, "HandleScratchFireEvent parse scratch.code.param failed", e.Message);
                return;
            }

            // Only a "SetParam" result continues; a missing msg becomes an empty string before
            // being sent.
            if (result != "SetParam") return;
            msg = msg ?? string.Empty;
            // The notification is always sent for SetParam, but the event is re-fired only when
            // the rule proxy is active and asks for that variable.
            VeryFacade.Instance.SendNotification("EVT_GENE_SET_PARAM", msg);
            var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy != null && ruleProxy.IsNodeActivated && ruleProxy.ShouldProduceVarIncludingFired("scratch.code.param"))
            {
                HotLog.LogTrack(TemplateName, "scratch code.param=", msg);
                EventManager.FireEvent("scratch.code.param", msg);
            }
        }

        /// <summary>
        /// Clears H5ButtonConfig first, so every early return or exception leaves it null instead
        /// of keeping an older configuration.
        /// </summary>
        public void InitH5ButtonConfig(IConfig config)
        {
            H5ButtonConfig = null;

            try
            {
                // The h5 block must sit at config.questionItem.h5; a missing or null node at
                // either level just logs and returns.
                if (config == null || !config.Has("questionItem") || config.isNull("questionItem"))
                {
                    HotLog.Info("[H5Button] config.questionItem 不存在，无法解析 h5");
                    return;
                }

                var questionItem = config.Read("questionItem");
                if (questionItem == null || !questionItem.Has("h5") || questionItem.isNull("h5"))
                {
                    // The nullable bool lets the log show whether questionItem itself was missing,
                    // rather than h5 being absent.
                    HotLog.Info(string.Format("[H5Button] questionItem.h5 不存在或为空 has={0}", questionItem != null ? (bool?)questionItem.Has("h5") : null));
                    return;
                }

                var h5Config = questionItem.Read("h5");
                // Every field has a default, so an h5 node with only some keys still yields a
                // complete config.
                var result = new H5ButtonConfig
                {
                    enable = h5Config.ReadBool("enable", false),
                    url = h5Config.ReadString("url", string.Empty),
                    x = h5Config.ReadInt("x", 0),
                    y = h5Config.ReadInt("y", 0),
                    delaySeconds = ReadH5DelaySeconds(h5Config, "delaySeconds"),
                    buttonImageUrl = h5Config.ReadString("buttonImageUrl", string.Empty),
                    buttonName = h5Config.ReadString("buttonName", string.Empty),
                    animationStyle = h5Config.ReadString("animationStyle", string.Empty),
                    buttonDisplayRule = h5Config.ReadString("buttonDisplayRule", string.Empty),
                    buttonDisplayErrorCount = h5Config.ReadInt("buttonDisplayErrorCount", 0),
                    delaySecondsForErrorCount = ReadH5DelaySeconds(h5Config, "delaySecondsForErrorCount"),
                };

                // The button image is wrapped in an OnlineRes only when an image URL is given.
                if (!string.IsNullOrEmpty(result.buttonImageUrl))
                {
                    result.btnImageRes = new OnlineRes(result.buttonImageUrl);
                }

                // buttonAudioUrl is an object with url, name and autoPlay keys, not a plain
                // string.
                if (h5Config.Has("buttonAudioUrl") && !h5Config.isNull("buttonAudioUrl"))
                {
                    var audioConfig = h5Config.Read("buttonAudioUrl");
                    result.buttonAudioUrl = audioConfig.ReadString("url", string.Empty);
                    result.buttonAudioName = audioConfig.ReadString("name", string.Empty);
                    result.buttonAudioAutoPlay = audioConfig.ReadBool("autoPlay", false);
                }

                // Published only after all reads succeed, so consumers never see a half-filled
                // config.
                H5ButtonConfig = result;
                HotLog.Info(string.Format(
                    "[H5Button] questionItem.h5 解析成功 enable={0}, rule={1}, errorCount={2}, errorCountDelay={3}, delay={4}, x={5}, y={6}, anim={7}, img={8}, audio={9}",
                    result.enable,
                    result.buttonDisplayRule,
                    result.buttonDisplayErrorCount,
                    result.delaySecondsForErrorCount,
                    result.delaySeconds,
                    result.x,
                    result.y,
                    result.animationStyle,
                    result.buttonImageUrl,
                    result.buttonAudioUrl));
            }
            catch (Exception e)
            {
                H5ButtonConfig = null;
                Debug.LogErrorFormat("Scratch2DMortonQuestionTemplate InitH5ButtonConfig exception {0}", e.ToString());
            }
        }

        /// <summary>
        /// Returns 0 when the key is missing or null. Otherwise it reads a float, and if that
        /// throws it falls back to ReadInt with a default of 0.
        /// </summary>
        private static float ReadH5DelaySeconds(IConfig config, string key)
        {
            if (!config.Has(key) || config.isNull(key))
            {
                return 0f;
            }

            try
            {
                // "delaySeconds":5 和 "delaySeconds":5.0 都可直接读成秒。
                return config.ReadSingle(key);
            }
            catch
            {
                // 兼容可能存在的字符串/整数变体
                return config.ReadInt(key, 0);
            }
        }

        /// <summary>
        /// Only the limit is stored here; the running error count is reset in ShowQuestionUI and in
        /// the load-finished callback.
        /// </summary>
        public override void SetErrorCount(int errorCount)
        {
            _maxErrorCount = errorCount;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. It returns immediately when the
        /// IDE is still loading; the loading flag is set to true again by the load-finished
        /// callback or by the cancellation path.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            if (needGenTestToken)
            {
                var result = await WebAPI.Instance.GenTestToken();
                if (!string.IsNullOrEmpty(result.Item2))
                {
                    _appProxy.DoAccessLogin(result.Item1, result.Item2, false);
                }
                await _appProxy.FetchAllWifiBoardDropdownOptions();
            }

            // Acts as a re-entry guard. Clearing the flag on the next step blocks a second call
            // until loading completes.
            if (!ScratchIDEProxy.IsIDELoadFinish)
            {
                HotLog.LogTrackError(TemplateName, "ShowQuestionUI", "when ide is still loading");
                return;
            }

            ScratchIDEProxy.IsIDELoadFinish = false;
            UIMsgBox.WindowInstance?.Hide();

            LoadFinish = false;
            // A fresh feedback logic per entry, wired to CompleteCallback so triggered tips are
            // collected in triggeredFeedback.
            feedbackLogic = new ScratchFeedbackLogic(this, CommonConfig, CompleteCallback);
            VeryFacade.Instance.SendNotification("EVENT_MORTON_STAGE_INVISIABLE");
            // The loading popup is opened only if it is not already showing, because the
            // OnLoadProjectStart callback may open it too.
            if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            CourseProxy.Start_SW();
            HotLog.LogTrack(TemplateName, "enter scratch2d originUrl:", _sb3Url);

            // 考试的草稿不隐藏，因为考试时没有学习进度的概念，学生退出时再进来草稿需要保留

            if (!_isExamPaper)
            {
                // Outside exams the draft URL is cleared, so a stale draft from an earlier
                // question is never loaded; it is refilled only from the server draft below.
                _draftUrl = "";
            }
            _currentErrorCount = 0;
            // 清空脚本执行轨迹
            BlockOperationRecordHistory.Clear();
            IdeRunHistory = 0;

            // EnterTime is set here and again when loading finishes and when the view appears.
            EnterTime = Time.realtimeSinceStartup;

            // 家长备课界面不获取草稿，编辑作业不获取草稿
            UnitItemMoton curUnit = _appProxy.GetLearningUnit();
            // Parent lesson-preparation units, homework editing and free creation skip the draft
            // fetch and open the original project or an empty one.
            bool isParentPrepareClass = curUnit != null && curUnit.unitType == UnitTypeDefine.Parent;

            if (!_isFreeCreation && !isParentPrepareClass && !editHomework)
            {
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "获取工程历史数据...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                // Uses the current calculus id as the draft key; the result is either a single
                // draft object or an array of drafts.
                LitJson.JsonData draftRaw = await _courseProxy.LearningProxy.GetDraft(_courseProxy.LearningProxy.CurrentCalculusId);

                // When the request was cancelled, this path restores the loading flag and shuts
                // the course down instead of entering the IDE.
                if (WebAPI.Instance.IsRequestCanceled)//中断不在进入加载阶段
                {
                    CourseProxy.Stop_SW();
                    ScratchIDEProxy.IsIDELoadFinish = true;
                    await _courseProxy.Shutdown();
                    return;
                }
                // 有草稿记录则取得草稿
                if (draftRaw != null)
                {
                    try
                    {
                        // 优先导入最新一份草稿
                        LitJson.JsonData draftList = draftRaw;
                        // For an array only the last element is used, taken as the newest draft;
                        // an empty array means no draft.
                        if(draftRaw != null&& draftRaw.IsArray)
                        {
                            if (draftRaw.Count > 0)
                            {
                                draftList = draftRaw[draftRaw.Count - 1];
                            }
                            else
                            {
                                draftList = null;
                            }
                        }
                        // contentJson holds the draft as a JSON string, so it is parsed a second
                        // time into an object.
                        if(draftList != null && draftList.ContainsKey("contentJson"))
                        {
                            LitJson.JsonData draftData = LitJson.JsonMapper.ToObject((string)draftList["contentJson"]);
                            if(draftData.ContainsKey("questionList") && draftData["questionList"].IsArray)
                            {
                                foreach(LitJson.JsonData draftInfo in draftData["questionList"])
                                {
                                    // Only the questionList entry whose id equals the current
                                    // question's id is considered.
                                    if(draftInfo.ContainsKey("id") && _question.id == (int)draftInfo["id"])
                                    {
                                        if(draftInfo.ContainsKey("answerList") && draftInfo["answerList"].IsArray 
                                            && draftInfo["answerList"].Count > 0)
                                        {
                                            // Only the first answerList entry and its first answer
                                            // are inspected.
                                            LitJson.JsonData answerList = draftInfo["answerList"][0]["answer"];
                                            if(answerList.IsArray && answerList.Count > 0)
                                            {
                                                LitJson.JsonData answer = answerList[0];
                                                if ((answer["type"].ToString().ToLower() == "scratch" || answer["type"].ToString().ToLower() == "project")
                                                   && answer["data"].IsArray && answer["data"].Count > 0)
                                                {
                                                    _draftUrl = answer["data"][0].ToString();
                                                    if (!string.IsNullOrEmpty(_draftUrl) && !_draftUrl.StartsWith("https:"))
                                                    {
                                                        string protocalHeader = "https:";
                                                        if (!_draftUrl.StartsWith("//"))
                                                        {
                                                            protocalHeader += "//";
                                                        }
                                                        _draftUrl = protocalHeader + _draftUrl;
                                                    }
                                                    HotLog.LogTrack(TemplateName, "enter scratch2d draftUrl:", _draftUrl);
                                                    // Stops at the first matching question once a draft
                                                    // URL is taken.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A malformed draft is logged and the IDE opens without it, since
                        // _draftUrl keeps whatever value it had.
                        UnityEngine.Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    }
                }
            }

            // HasAlreadySubmitHomework becomes true only when the homework request returns at
            // least one item.
            if (IsHomework)
            {
                
                HasAlreadySubmitHomework = false;
                var ret = await _courseProxy.LearningProxy.RequestHomework(0);
                if (ret?.homeworkItems?.Count > 0) HasAlreadySubmitHomework = true;
                
                 
            }

            // Polls every 100 ms while the extension status is neither SUCCESS nor UNINITIALISED.
            while (ExtensionManager.ExtensionStatus != ExtensionManager.ExtensionLoadStatus.SUCCESS &&
                ExtensionManager.ExtensionStatus != ExtensionManager.ExtensionLoadStatus.UNINITIALISED)
            {
                await FSTask.Delay(100);
            }

            // All extensions are marked available before the IDE is configured and loaded.
            ExtensionManager.SetAllExtensionAvailable(true);

            EnterIDE();
        }

        /// <summary>
        /// 入口IDE
        /// </summary>
        protected virtual void EnterIDE()
        {
            // 销毁遮罩上层的对象，避免进入这个界面再有遮罩效果
            AvatarMgr.Instance.Destroy();

            // Resets the tips list for the new session. Below, a missing learning unit passes -1
            // as the subject id and 0 for the unit and class ids; free creation also passes 0 for
            // the chapter, and the draft URL goes in as the last argument.
            triggeredFeedback.Clear();

            // 如果没有课节id，则传-1
            bool noLearningUnit = _appProxy.GetLearningUnit() == null;

            // 自由创作背景无SubjectId
            ScratchIDEProxy.InitializeIDEData(
                noLearningUnit ? -1 : _appProxy.GetLearningSubjectId(),
                -1,
                (_isFreeCreation || noLearningUnit) ? 0 : _appProxy.GetLearningUnit().unitId,
                _isFreeCreation ? 0 : _courseProxy.CurChapterId,
                -1,
                (_isFreeCreation || noLearningUnit) ? 0 : _appProxy.GetLearningUnit().classId,
                _sb3Url,
                false,
                _title,
                null, null, null,
                _appProxy.UserId,
                -1, null, false, null,
                _draftUrl);

            // Free creation takes priority, and both editing homework and doing homework select
            // HOMEWORK mode; the mode sent later to the popup is computed separately.
            if (_isFreeCreation)
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.FREE_CREATION, isTeacherEditorMode);
            else if (editHomework)
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.HOMEWORK, isTeacherEditorMode);
            else if (IsHomework)
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.HOMEWORK, isTeacherEditorMode);
            else
            {
                ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.CLASS, isTeacherEditorMode);
            }

            ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);

            // Captured by the listener callbacks below and shared between them. attemptCount holds
            // the IDE's click-start count at the last block click, and wasWrongProcessed limits
            // wrong-count accumulation to once per run.
            int attemptCount = 0;
            bool wasWrongProcessed = false;
            ScratchIDEProxy.RegisterListener(() => // 积木点击后
            {
                // 尝试次数
                attemptCount = ScratchIDEProxy.ClickStartCount;
            }, null, // 选项按下后, OnOptionDown
            null, // 提交Code, OnSubmitCodeClick
            null, // OnGetProgress
            (actionType, customParam) => // LogUDPAction:
            {
                // Forwards the IDE's action logs to course tracking when the course proxy exists.
                _courseProxy?.TrackReportEvent(actionType, customParam);
            }, () => // 获取当前时间
            {
                //需求删除计时器后改为默认时间
                return -1;
            }, null,
            eventCode => { // ScratchIDE的消息
                // The IDE reports events as integer codes, cast here to IDEEvent to pick a
                // handler.
                var notification = (ScratchIDEProxy.IDEEvent)eventCode;
                switch (notification)
                {
                    case ScratchIDEProxy.IDEEvent.RunPass:
                    case ScratchIDEProxy.IDEEvent.RunFailed:
                        // Remembers whether a RunStart was pending, because the tracking block
                        // clears waitRunningResult before the failure branch checks it.
                        bool runResultCounted = waitRunningResult;
                        if (waitRunningResult)
                        {
                            // Falls back to the draft URL when no upload URL was recorded for this
                            // run.
                            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                            {
                                OssHelper.LastOssURL = DraftUrl;
                            }

                            // The board name is reported only in hardware mode; "none" is used
                            // otherwise or when no name provider is set.
                            string boardName = IDEProxy.IsHardwareMode ? (IDEProxy.HardwareBoardName?.Invoke() ?? "none") : "none";
                            // Duration is whole seconds since RunStart: a start at 10.0 and a
                            // result at 13.7 report 3.
                            _courseProxy.LearningProxy.TrackClassRunCodeFinish(
                                IsHomework,
                                ScratchIDEProxy.GetErrorList(),
                                notification == ScratchIDEProxy.IDEEvent.RunPass,
                                OssHelper.LastOssURL,
                                (int)(Time.realtimeSinceStartup - _waitRunningResultStartTime),
                                boardName,
                                HardwareManager.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Connected);
                            waitRunningResult = false;
                            OssHelper.LastOssURL = "";

                            // Because WrongTimes and SuccessTimes write the shared counters, a
                            // tracked failure raises _currentErrorCount here.
                            if (notification == ScratchIDEProxy.IDEEvent.RunPass)
                                this.SuccessTimes++;
                            else
                                this.WrongTimes++;
                        }

                        if (notification == ScratchIDEProxy.IDEEvent.RunFailed)
                        {
                            // An untracked failure, with no RunStart before it, increments the
                            // counter directly, so each failure raises the count exactly once.
                            if (!runResultCounted)
                                _currentErrorCount++;


                            // Feedback tips are generated only while failures stay below the
                            // limit.
                            if (_currentErrorCount < _maxErrorCount)
                            {
                                feedbackLogic?.Init(false, null);
                            }
                            // 积累出错次数
                            if (
                                _courseProxy.LearningProxy.CurrentCalculusId > 0
                                &&
                                //采集一个节点内创作代码运行失败的次数
                                !wasWrongProcessed)
                            {
                                // wasWrongProcessed is reset before each run in the OnRunProject
                                // callback, so repeated failure events of one run add 1 to
                                // wrongCount only once.
                                wasWrongProcessed = true;
                                
                                // wrongCount accumulates across runs, and calcWrongCount is
                                // overwritten with the same total.
                                var wrongCount = _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                    _courseProxy.LearningProxy.ChapterId,
                                    _courseProxy.LearningProxy.CurrentCalculusId,
                                    "wrongCount");
                                wrongCount.value += 1;
                                
                                _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                    _courseProxy.LearningProxy.ChapterId,
                                    _courseProxy.LearningProxy.CurrentCalculusId,
                                    "calcWrongCount").value = wrongCount.value;
                            }
                        }

                        // The question ends on a pass or once failures reach the limit. With a
                        // limit of 3, the third failure lands here with a false result; with a
                        // limit of 0, every failure does.
                        if (notification == ScratchIDEProxy.IDEEvent.RunPass ||
                            _currentErrorCount >= _maxErrorCount)
                        {
                            // 保底情况8
                            if (_courseProxy.LearningProxy.CurrentCalculusId > 0)
                            {
                                // Both isRight and calcRightCount are written as 1 here, whether
                                // the question ended by a pass or by reaching the limit.
                                _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                    _courseProxy.LearningProxy.ChapterId,
                                    _courseProxy.LearningProxy.CurrentCalculusId,
                                    "isRight").value = 1;
                                _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                                    _courseProxy.LearningProxy.ChapterId,
                                    _courseProxy.LearningProxy.CurrentCalculusId,
                                    "calcRightCount").value = 1;
                            }
                            
                            VeryFacade.Instance.SendNotification("IDE_RESULT", notification == ScratchIDEProxy.IDEEvent.RunPass);
                        }
                        // Every pass or fail is tracked, including failures below the limit.
                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_check_pass", notification == ScratchIDEProxy.IDEEvent.RunPass));
                        waitRunningResult = false;
                        return;
                    // Starting a run opens a result window; its start time is recorded by the
                    // waitRunningResult setter.
                    case ScratchIDEProxy.IDEEvent.RunStart:
                        waitRunningResult = true;
                        _isIDERunning = true;
                        WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_start_running", ""));
                        return;
                    // An aborted run counts as a failed attempt in tracking and in WrongTimes, but
                    // only when a result was pending; no feedback or IDE_RESULT follows.
                    case ScratchIDEProxy.IDEEvent.RunAbort:
                        if (waitRunningResult)
                        {
                            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
                            {
                                OssHelper.LastOssURL = DraftUrl;
                            }
                            string boardName = IDEProxy.IsHardwareMode ? (IDEProxy.HardwareBoardName?.Invoke() ?? "none") : "none";
                            _courseProxy.LearningProxy.TrackClassRunCodeFinish(
                                IsHomework,
                                ScratchIDEProxy.GetErrorList(),
                                false,
                                OssHelper.LastOssURL,
                                (int)(Time.realtimeSinceStartup - _waitRunningResultStartTime),
                                boardName,
                                HardwareManager.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Connected);
                            OssHelper.LastOssURL = "";
                            waitRunningResult = false;
                            WrongTimes++;
                        }
                        _isIDERunning = false;
                        return;
                    // Ready and loading events need no handling here.
                    case ScratchIDEProxy.IDEEvent.IDEReady:
                        return;
                    case ScratchIDEProxy.IDEEvent.IDELoading:
                        return;
                    default:
                        // Codes not matched above return here unless they are 14 or 15, which fall
                        // through and reset the block idle timer.
                        if (eventCode < 14 || eventCode > 15)
                            return;
                        break;
                }
                BlockNoDraggingDuration = 0;
            }, async () => // OnLoadProjectStart
            {
                // Reopens the loading popup whenever a project load starts, for example after a
                // redo, if it is not already visible.
                if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                CourseProxy.Start_SW();
            }, async () => // 加载结束
            {
                // In the load-finished callback the popup mode adds EXAM, which is not passed to
                // SetIDEMode, and does not consider editHomework.
                VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");
                CourseProxy.Stop_SW();
                ScratchIDEProxy.IDEMode mode = ScratchIDEProxy.IDEMode.CLASS;
                if (_isFreeCreation)
                {
                    mode = ScratchIDEProxy.IDEMode.FREE_CREATION;
                }
                else if (_isExamPaper)
                {
                    mode = ScratchIDEProxy.IDEMode.EXAM;
                }
                else if (IsHomework)
                {
                    mode = ScratchIDEProxy.IDEMode.HOMEWORK;
                }

                VeryFacade.Instance.SendNotification("CMD_IDE_INITIALIZED",
                    new PopupScratch2DMorton.PopupScratch2DMortonParam(_needUpload, _title, mode, TemplateName, defaultCoverUrl, usedModuleId));


                // Waits one frame after CMD_IDE_INITIALIZED before binding the stage player, which
                // exists only on the low-memory path.
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                if (_player != null)
                {
                    VeryFacade.Instance.SendNotification("EVT_SCRATCH_BIND_IDEPLAYER", _player);
                }

                //加载结束通知逻辑，初始化状态
                feedbackLogic.Reset();
                // Resetting feedback and the error count here discards anything counted while the
                // project was still loading.
                triggeredFeedback.Clear();

                //重置运行计数
                _currentErrorCount = 0;

                EnterTime = Time.realtimeSinceStartup;
                LoadFinish = true;
                // Clears the re-entry guard set in ShowQuestionUI, so the question can be shown
                // again.
                ScratchIDEProxy.IsIDELoadFinish = true;

                CourseProxy.Stop_SW();

                VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
                VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                OnQuestionViewAppear();
                // A role queued for free creation is added once to the stage asset panel, then the
                // queue value is cleared.
                if (!string.IsNullOrEmpty(ScratchIDEProxy.FreeCreationWillAddRoleMD5))
                {
                    IDEGUI.UIManager.GlobalContext.uiManager.StageAssetPanel.AddFreeCreationRole(ScratchIDEProxy.FreeCreationWillAddRoleMD5);
                    ScratchIDEProxy.FreeCreationWillAddRoleMD5 = "";
                }

                // 埋点
                if (_isFreeCreation && !string.IsNullOrEmpty(usedModuleId))
                {
                    // The model_show event is tracked only for free creation started from a
                    // module.
                    var eventInfoDict = _appProxy.BuildCommonTrackProperties(false);
                    eventInfoDict["moduleId"] = usedModuleId;
                    SensorsAnalytics.SensorsDataAPI.Track("model_show", eventInfoDict);
                }
            }, (tip, progress) => // 加载进度
            {
                // Loading progress is forwarded straight to the loading popup's text and progress
                // bar.
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tip);
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
            }, () => // 每次运行之前, OnRunProject
            {
                // Runs before each project run. It re-arms the once-per-run wrong count and stores
                // the start clicks since the last block click: a snapshot of 3 and a current count
                // of 5 store 2.
                wasWrongProcessed = false;
                if(_courseProxy.LearningProxy.CurrentCalculusId > 0)
                {
                    _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(
                        _courseProxy.LearningProxy.ChapterId,
                        _courseProxy.LearningProxy.CurrentCalculusId,
                        "attemptCount").value = ScratchIDEProxy.ClickStartCount - attemptCount;
                }
            }
            );
            // Routes IDE fire events through the static handler, which handles scratch.code.param
            // and forwards the rest.
            IDEProxy.FireEvent = HandleScratchFireEvent;
            
            bool showReadCode = false;
            bool enableReadCode = false;
            // Read-code options come from the learning unit detail and are kept off in free
            // creation.
            if (_appProxy.GetLearningUnitDetailItem() != null && !_isFreeCreation)
            {
                showReadCode = _appProxy.GetLearningUnitDetailItem().showReadCode;
                enableReadCode = _appProxy.GetLearningUnitDetailItem().enableReadCode;
            }
            
            // Must run after RegisterListener and before the player or scene load, so the IDE
            // opens with these UI restrictions.
            ScratchIDEProxy.SetScratchMortonInfo(_noStart, _noMoreBlock, _noParamEditor, _needUpload, false, _iDEFullScreen, _isAllowSubmitWithoutModify, _isOfficialIDE3, _autoSubmitScratch3, showReadCode, enableReadCode);

            // Gives the IDE the AI dog and gesture services, resets camera and recognition state,
            // and clears cached speech before loading.
            IDEProxy.AiDog = AIDogProxy.Instance;

            IDEProxy.IsConnectVideoActive = false;
            IDEProxy.CameraIntentOpen = false;
            IDEProxy.RecognizingIntent = false;
            IDEProxy.StartHandGestureRecognition = () => HandGestureDriver.Instance.Start();
            IDEProxy.StopHandGestureRecognition = () => HandGestureDriver.Instance.Stop();
            IDEProxy.AiGesture = AiGestureProxy.Instance;

            AIDogProxy.Instance.ClearTtsCache();
            // 为降低风险仅对低端机支持
            bool useStageViewBecauseLowDevice = _courseProxy.Player != null &&
                _courseProxy.Player.existCreation3D &&  // There are 3D Elements
                 _iDEFullScreen &&
                DeviceInfo.LowMemoryDevice &&
                UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer
                ;

            // The in-place stage view is used only on low-memory iPhones for full-screen projects
            // with 3D elements; every other case switches to LoadingScene.
            if (useStageViewBecauseLowDevice)
            {
                // The saved draft takes priority over the original project URL.
                string url = _sb3Url;
                if (!string.IsNullOrEmpty(_draftUrl))
                {
                    url = _draftUrl;
                }
                _player = new StageViewIDEPlayer(true);
                _player.isScratchPlayer = true;
                _player.Init(new IDEPlayerInitContext
                {
                    url = url
                });

                // Redo swaps _player for the player returned by the old one, rebinds it to the IDE
                // popup, and hides loading only after the new player has initialized.
                IDEProxy.Redo = async () =>
                {
                    if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common",
                        null, true);
                    var preCreatePlayer = await _player.Redo();
                    _player = preCreatePlayer as StageViewIDEPlayer;
                    VeryFacade.Instance.SendNotification("EVT_SCRATCH_BIND_IDEPLAYER", _player);
                    await _player.WaitForInitialized();
                    
                    VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                };
                
            }
            else
            {
                // Clearing _player makes the load-finished callback skip the player binding.
                _player = null;
                UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
            }

            
        }

        /// <summary>
        /// Rebuilds a saved answer. It returns null unless the first answer entry is of type
        /// scratch or project, compared case-insensitively, and has at least one data URL.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // Missing isRight and ideRunCount fall back to 0, and a missing capture URL to an
            // empty string.
            int isRight = answerJson.ReadInt("isRight", 0);
            int ideRunCount = answerJson.ReadInt("ideRunCount", 0);
            string captureUrl = answerJson.ReadString("captureUrl", "");

            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                JsonData answerQuestionJson = answerJson["answer"][0];
                string questionType = (string)answerQuestionJson["type"];
                if ((questionType.ToLower() == "scratch" || questionType.ToLower() == "project")
                    && answerQuestionJson["data"].IsArray && answerQuestionJson["data"].Count > 0)
                {
                    string sb3Url = (string)answerQuestionJson["data"][0];
                    if (!string.IsNullOrEmpty(sb3Url) && !sb3Url.StartsWith("https:"))
                    {
                        string protocalHeader = "https:";
                        if (!sb3Url.StartsWith("//"))
                        {
                            protocalHeader += "//";
                        }
                        sb3Url = protocalHeader + sb3Url;
                    }

                    // Homework is recognised only when isHomework equals 1.
                    bool is_homework = false;
                    if (answerJson.ContainsKey("isHomework"))
                    {
                        is_homework = (int)answerJson["isHomework"] == 1;
                    }

                    // The rebuilt answer starts with an empty block-operation list; run history is
                    // not restored.
                    var rstAnswer = new ScratchMortonAnswer(
                    sb3Url,
                    captureUrl, isRight, ideRunCount,
                    new List<BlockOperationRecord>(),
                    TemplateName, is_homework);

                    // Timing fields are optional and copied only when present.
                    if (answerJson.ContainsKey("beginTime"))
                    {
                        rstAnswer.BeginTime = (long)answerJson["beginTime"];
                    }
                    if (answerJson.ContainsKey("costSec"))
                    {
                        rstAnswer.CostSec = (long)answerJson["costSec"];
                    }
                    if (answerJson.ContainsKey("timestamp"))
                    {
                        rstAnswer.Timestamp = (long)answerJson["timestamp"];
                    }

                    return rstAnswer;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps a rolling window of four. With four stored, a fifth feedback drops the oldest, and
        /// the count sent with IDE_TIPS_UPDATE stays 4. A null feedback is ignored.
        /// </summary>
        protected void CompleteCallback(QuestionFeedback feedback)
        {
            if (feedback!= null)
            {
                if(triggeredFeedback.Count >= 4)
                {
                    triggeredFeedback.RemoveAt(0);
                }
                triggeredFeedback.Add(feedback);

                VeryFacade.Instance.SendNotificationImmediately("IDE_TIPS_UPDATE", triggeredFeedback.Count);
            }

           
        }

        /// <summary>
        /// Any index outside 0 to Count-1 returns null instead of throwing.
        /// </summary>
        public QuestionFeedback GetFeedbackInfo(int index)
        {
            return index < triggeredFeedback.Count && index >= 0 ? triggeredFeedback[index] : null;
        }

        /// <summary>
        /// This template provides no common code info.
        /// </summary>
        public CodeCommonInfo CodeCommonInfo => null;

        /// <summary>
        /// Storing the question here is what lets ShowQuestionUI match draft entries by question
        /// id.
        /// </summary>
        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            _question = q;
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        public CourseProxy CourseProxy
        {
            get { return _courseProxy; }
            set { _courseProxy = value; }
        }

        public AppProxy AppProxy
        {
            get { return _appProxy; }
            set { _appProxy = value; }
        }

        public float EnterTime
        {
            get;
            set;
        }

        /// <summary>
        /// Aliases _currentErrorCount, so writes here change the counter compared with
        /// MaxErrorCount.
        /// </summary>
        public int WrongTimes
        {
            get { return _currentErrorCount; }
            set
            {
                _currentErrorCount = value;
            }
        }

        /// <summary>
        /// Aliases _currentSuccessCount, which is raised on each tracked pass.
        /// </summary>
        public int SuccessTimes
        {
            get { return _currentSuccessCount; }
            set
            {
                _currentSuccessCount = value;
            }
        }

        /// <summary>
        /// Saving is requested by notification; the IDE side performs the upload.
        /// </summary>
        public override void UploadDraft()
        {
            VeryFacade.Instance.SendNotificationImmediately("IDE_SAVE", "");
        }

        /// <summary>
        /// Homework questions cannot be skipped; any other question quits the IDE and reports the
        /// skip as done.
        /// </summary>
        public override bool SkipQuestion()
        {
            if (IsHomework)
                return false;

            VeryFacade.Instance.SendNotificationImmediately("IDE_QUIT", true);

            return true;
        }

        /// <summary>
        /// Same as GetDraft: reads the current project bytes from the IDE between Start_SW and
        /// Stop_SW.
        /// </summary>
        public async FSTask<byte[]> GetDraftEx()
        {
            CourseProxy.Start_SW();
            var rstModel = await ScratchIDEProxy.GetSb3Data();
            CourseProxy.Stop_SW();
            return rstModel;
        }

        public override async FSTask<byte[]> GetDraft()
        {
            CourseProxy.Start_SW();
            var rstModel = await ScratchIDEProxy.GetSb3Data();
            CourseProxy.Stop_SW();
            return rstModel;
        }

        /// <summary>
        /// 草稿网络资源加载
        /// </summary>
        /// <returns></returns>
        public override string GetDraftHeader()
        {
            // Fixed prefix for loading draft assets over the network; the draft URL is appended
            // after it.
            return "https://s3.draft-assets.example/?url=";
        }
        /// <summary>
        /// Returns the IDE's project JSON without awaiting anything.
        /// </summary>
        public override async FSTask<byte[]> GetLightDraft()
        {
            var rstModel = ScratchIDEProxy.GetSb3Json();
            return rstModel;
        }

        /// <summary>
        /// Reports the original project URL, not the draft.
        /// </summary>
        public override string GetProjectInfo()
        {
            return _sb3Url;
        }

        /// <summary>
        /// Delegates answer building, with the capture data, to the controller of the open IDE
        /// popup.
        /// </summary>
        public override async FSTask SaveQuestionData(byte[] captureData)
        {
            var popup = VeryFacade.Instance.RetrieveMediator(typeof(PopupScratch2DMorton).Name) as PopupScratch2DMorton;

            await popup.IDEViewController.TryBuildAnswer(captureData, 0);
        }

        /// <summary>
        /// Resets timing and both counters each time the view appears. The prompt duration lambdas
        /// read live values, so later Update calls show through them.
        /// </summary>
        public override void OnQuestionViewAppear()
        {
            base.OnQuestionViewAppear();

            EnterTime = Time.realtimeSinceStartup;
            WrongTimes = 0;
            SuccessTimes = 0;

            var learningProxy = _courseProxy.LearningProxy;

            // The interaction check, scene jumping and prompt hooks are set up only when there is
            // a current question.
            if (_courseProxy.CurQuestion != null)
            {
                InteractionMessageHelper.Instance.BeginCheck(learningProxy.CurrentNodeId, _courseProxy.CurQuestion.id);

                //以下处理跳转
                PopupScratch2DMorton popupScratch2DMorton = VeryFacade.Instance.RetrieveMediator(typeof(PopupScratch2DMorton).Name) as PopupScratch2DMorton;
                if (popupScratch2DMorton != null)
                {
                    ScratchViewController scratchViewController = popupScratch2DMorton.IDEViewController;
                    var smvc = scratchViewController as ScratchMortonViewController;
                    if (smvc != null && _courseProxy.LearningProxy?.offlineClassData != null)
                    {
                        // Routes offline-class scene jumps to the IDE's view controller, when that
                        // controller is a ScratchMortonViewController.
                        _courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = sceneId => smvc.Jump2Scene(sceneId);    
                    }
                }

                PromptData promptDatas = _appProxy.PromptDatas;
                if (promptDatas != null)
                {
                    promptDatas.NoDragBlockDurationFunc = () => BlockNoDraggingDuration;
                } 
                if (promptDatas != null)
                {
                    promptDatas.NoClickFlagDurationFunc = () => IDENoRunningDuration;
                }
            }

            // Sent in every case, even when there is no current question.
            VeryFacade.Instance.SendNotification("CMD_IDE_READY");
        }

        /// <summary>
        /// Stops the interaction check started in OnQuestionViewAppear.
        /// </summary>
        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();

            InteractionMessageHelper.Instance.StopCheck();
        }

        /// <summary>
        /// Idle timers advance by frame time. While the IDE is running both reset, then the block
        /// timer gains one frame when no drag is flagged, so it stays near one frame long.
        /// </summary>
        public override void Update()
        {
            if (!_isIDERunning)
            {
                IDENoRunningDuration += UnityEngine.Time.deltaTime;
            }
            else
            {
                IDENoRunningDuration = 0;
                BlockNoDraggingDuration = 0;
            }

            // Block idle time keeps growing until a run, a drag flag, or IDE event code 14 or 15
            // resets it.
            if (!_blockDragging)
            {
                BlockNoDraggingDuration += UnityEngine.Time.deltaTime;
            }
            else
            {
                BlockNoDraggingDuration = 0;
            }
        }
    }
}
