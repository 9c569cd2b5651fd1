/*
 * Runs one course of the Morton player from load to exit, and keeps the state that other views
 * read while it plays. PrepareAsync reads the course JSON and builds the MortonPlayer, and Startup
 * hands the player a UI component. Scene and question hooks then record the current scene,
 * question or exam and store the callbacks that the later Finish calls invoke. Shutdown reports
 * the closing learning events, releases the course's assets and sends the app on to the next
 * chapter, the unit page, a preview exit or a popup. Learning events go through the
 * MortonLearningProxy made in the constructor, and unit, lesson and reward data come from
 * AppProxy, LessonProxy and GoldProxy through the facade. PrepareAsync must run before Startup,
 * and Shutdown sets Player back to null and clears the static OnlineRes registries so a later
 * PrepareAsync starts clean.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Log = VeryFS.Framework.App.Log;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy : VeryProxy
    {
        /// <summary>
        /// Key under which the facade registers this proxy. Instance, Start_SW, Stop_SW and
        /// ChapterEnd all look the proxy up by this key, and ProxyName returns the same string, so
        /// the two must stay equal.
        /// </summary>
        public const string Name = "CourseProxy";
        /// <summary>The registered CourseProxy (null before it is registered).</summary>
        public static CourseProxy Instance => VeryFacade.Instance.RetrieveProxy(Name) as CourseProxy;

        /// <summary>The morton.json of the course loaded last (null before any course).</summary>
        public static string CurrentCourseJson { get; private set; }
        public override string ProxyName { get; } = CourseProxy.Name;

        /// <summary>
        /// Notification names sent through the facade. Each constant's value equals its own name,
        /// so a sender that passes the literal string reaches the same listeners as one that passes
        /// the constant. OnSceneInit and Shutdown, for example, send "CMD_LOCK_SCREEN" as a
        /// literal.
        /// </summary>
        public const string EVENT_CHANGE_SCENE = "EVENT_CHANGE_SCENE";
        public const string EVENT_ENTER_CALCULUS = "EVENT_ENTER_CALCULUS";
        public const string EVENT_EXIT_CALCULUS = "EVENT_EXIT_CALCULUS";
        /// <summary>Asks the device to lock its screen (offline version).</summary>
        public const string CMD_LOCK_SCREEN = "CMD_LOCK_SCREEN";
        public const string EVENT_ENTER_QUESTION = "EVENT_ENTER_QUESTION";
        public const string EVENT_LEAVE_QUESTION = "EVENT_LEAVE_QUESTION";
        public const string EVENT_ENTER_SCRATCH_EXAM = "EVENT_ENTER_SCRATCH_EXAM";
        public const string EVENT_LEAVE_SCRATCH_EXAM = "EVENT_LEAVE_SCRATCH_EXAM";
        public const string EVENT_COMMIT_HOMEWORK = "EVENT_COMMIT_HOMEWORK";
        public const string EVENT_MORTON_PATH_END = "EVENT_MORTON_PATH_END";
        public const string EVENT_MORTON_WAITING_SUCCESS = "EVENT_MORTON_WAITING_SUCCESS";
        public const string EVENT_MORTON_WAITING_FAIL = "EVENT_MORTON_WAITING_FAIL";
        public const string EVENT_MORTON_WAITING_CHOOSE = "EVENT_MORTON_WAITING_CHOOSE";
        public const string EVENT_CHECK_UPLOAD_HOMEWORK = "EVENT_CHECK_UPLOAD_HOMEWORK";
        public const string EVENT_MORTON_STAGE_INVISIABLE = "EVENT_MORTON_STAGE_INVISIABLE";
        public const string EVENT_MORTON_STAGE_VISIABLE = "EVENT_MORTON_STAGE_VISIABLE";
        public const string EVENT_MORTONG_SHUT_DOWN = "EVENT_MORTONG_SHUT_DOWN";
        public const string EVENT_LEAVE_QUICK_ANSWER = "EVENT_LEAVE_QUICK_ANSWER";
        public const string EVENT_LEAVE_ONE_Q_MULTI_ANSWER = "EVENT_LEAVE_ONE_Q_MULTI_ANSWER";
        public const string EVENT_SCENE_INITIALIZED = "EVENT_SCENE_INITIALIZED";
        public const string EVENT_END_SCENE = "EVENT_END_SCENE";
        public const string EVENT_ACTION_OBJECT_CHANGED = "EVENT_ACTION_OBJECT_CHANGED";

        /// <summary>
        /// Value in seconds given to UnityWebRequest.timeout for every checklist request and every
        /// bundle request in StartDownLoad.
        /// </summary>
        private const int UpdateCheckTimeout = 180;
        /// <summary>
        /// Host fragments that ShowUnitFinish splices into its report URL. TESTING0_URL_KEY is used
        /// when WebAPI.IsTesting and WebAPI.UseT0 are both true, TESTING1_URL_KEY when only
        /// IsTesting is true, and no fragment outside testing.
        /// </summary>
        private const string TESTING1_URL_KEY = "testing1.";
        private const string TESTING0_URL_KEY = "testing.";
        
        /// <summary>
        /// PrepareAsync builds the player from the parsed course JSON, Startup starts it, and
        /// Shutdown sets it back to null after the player's own shutdown. Many members log and
        /// return, or return a default, while it is null.
        /// </summary>
        public MortonPlayer Player { get; private set; }

        /// <summary>
        /// Created once in the constructor and kept for the proxy's lifetime. PrepareAsync and
        /// Shutdown call ResetData on it rather than replacing it, so any reference handed out
        /// through LearningProxy stays the same object across courses.
        /// </summary>
        private MortonLearningProxy _learningProxy;

        public MortonLearningProxy LearningProxy => _learningProxy;

        /// <summary>
        /// Page type of the last scene that OnSceneInit found. It stays Stage until the first scene
        /// initializes, and Shutdown does not reset it.
        /// </summary>
        private Scene.PageType _scenePageType = Scene.PageType.Stage;
        
        public Scene.PageType ScenePageType => _scenePageType;

        public bool WaitingExit;

        public string WaitingError;

        /// <summary>
        /// Whether the class info (and the weekly quests with it) may be asked for again; only
        /// the test mode (WebAPI.IsTesting) reads it, to turn the refresh off.
        /// </summary>
        public bool enableRefreshClassInfo = true;

        /// <summary>
        /// OnEnterQuestion sets both CurQuestion and CurQuestion2. OnLeaveQuestion and
        /// OnEnterMultiQLevel clear only CurQuestion, so CurQuestion2 keeps the last question
        /// entered until OnEnterScratchExam sets it to null.
        /// </summary>
        public Question CurQuestion { get; private set; }

        public Question CurQuestion2 { get; private set; }

        /// <summary>
        /// OnEnterQuestion resets this to false. It has a public setter, and no other member here
        /// changes it.
        /// </summary>
        public bool CurQuestionViewRemoved { get; set; }

        public Question CurQuickQAQuestion { get; set; }

        public Examination CurQuickQAExam { get; private set; }

        public Question[] CurQuickQAQuestions { get; private set; }

        /// <summary>
        /// OnEnterMultiQLevel stores these, FinishMultiQLevel invokes one of them according to its
        /// isAbort flag, and OnLeaveMultiQLevel clears both. When nothing is stored, the ?.Invoke
        /// calls do nothing.
        /// </summary>
        private Action ExitMultiQLevelCallback { get; set; }

        private Action AbortMultiQLevelCallback { get; set; }

        /// <summary>
        /// Quick-answer counterparts of the multi-question callbacks: OnEnterQuickQA sets them,
        /// FinishQuickQA picks one, and OnLeaveQuickQA clears them.
        /// </summary>
        private Action ExitQuickQACallback { get; set; }

        private Action AbortQuickQACallback { get; set; }

        private bool isClickNode = false;

        public bool IsClickNode { get => isClickNode; set => isClickNode = value; }

        /// <summary>
        /// Chapter id and session key taken from the learning proxy. They fall back to 0 and an
        /// empty string when the learning proxy is null.
        /// </summary>
        public int CurChapterId => _learningProxy?.ChapterId ?? 0;

        public string CurChapterSessionKey => _learningProxy?.ChapterSessionKey ?? "";

        /// <summary>
        /// The pair that FinishQuestion chooses from. OnEnterQuestion sets them from its arguments,
        /// or EnterHomeworkAsync sets them to its local end-tracking functions; OnLeaveQuestion
        /// clears both.
        /// </summary>
        private Action AbortQuestionCallback { get; set; }

        private Action FinishQuestionCallback { get; set; }

        /// <summary>
        /// The scratch-exam path and the multi-question-level path share these fields. Entering
        /// either path overwrites CurExam and CurExamQuestions, and leaving either path sets them
        /// to null.
        /// </summary>
        public Examination CurExam { get; private set; }

        public Question[] CurExamQuestions { get; private set; }

        /// <summary>
        /// OnLeaveScratchExam resets this to 0; no other member here writes it.
        /// </summary>
        public int CurExamQuestionId { get; set; }

        /// <summary>
        /// Receives the ScratchExamStat that FinishScratchExam builds. OnLeaveScratchExam clears
        /// it.
        /// </summary>
        private Action<ScratchExamStat> ExitScratchExamCallback { get; set; }

        public bool willEnterIDEGuide = false;

        /// <summary>
        /// Each time a scene initializes, OnSceneInit logs how many entries this list holds and
        /// then empties it. This happens whether or not the scene id was found.
        /// </summary>
        public List<LitJson.JsonData> geneScreenSnapshots = new List<JsonData>();

        /// <summary>
        /// Stored in PlayerPrefs under record.prepareDevice as 1 or 0. A missing key reads as 0, so
        /// the property is false until it is first set, and any positive stored value reads as
        /// true.
        /// </summary>
        public bool RecordPrepareIsChecked
        {
            get => PlayerPrefs.GetInt("record.prepareDevice", 0) > 0;
            set => PlayerPrefs.SetInt("record.prepareDevice", value ? 1 : 0);
        }

        public bool UseWebView { get; set; }

        public bool EnteredClassroom = false;

        /// <summary>
        /// Guards StartDownLoad against a second run at the same time. The method returns at once
        /// while this is true, and sets it to true before fetching the checklists.
        /// </summary>
        private bool _downloading = false;

        public bool Downloading { get => _downloading; set => _downloading = value; }

        public bool IsInMorton;

        public bool IsAutoEnter;

        public Func<FSTask> OnStartMorton;

        public LockScreenData lockScreenData;

        /// <summary>
        /// Delegates to the learning proxy. When it is true, Shutdown skips marking the chapter
        /// finished and JumpScene skips the scene end events. The two submit methods report success
        /// after a two-second delay instead of uploading, and TrackReportEvent drops every action.
        /// </summary>
        public bool IsDebug
        {
            get { return _learningProxy.IsDebug; }
            set { _learningProxy.IsDebug = value; }
        }

        private AppProxy _appProxy;

        /// <summary>
        /// Looked up through the facade on first read and then cached in _appProxy. Members that
        /// read _appProxy directly, such as ShowUnitFinish and the download loop, see null until
        /// this getter has run once.
        /// </summary>
        private AppProxy appProxy
        {
            get
            {
                if (_appProxy == null)
                {
                    _appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
                }
                return _appProxy;
            }
        }

        /// <summary>
        /// Creates the learning proxy, the stopwatch and the lock-screen data that this proxy keeps
        /// for its whole lifetime, then registers the custom question templates.
        /// </summary>
        public CourseProxy() : base()
        {
            _learningProxy = new MortonLearningProxy();
            Wather = new Stopwatch();
            lockScreenData = new LockScreenData();
            InitCustomQuestionTemplate();
        }

        /// <summary>
        /// Stopwatch driven by Start_SW and Stop_SW. Elapsed time adds up across each start and
        /// stop pair until Reset sets it back to zero.
        /// </summary>
        public Stopwatch Wather { get; private set; }

        /// <summary>
        /// Maps each customType key that a question config can name to a factory for its template.
        /// EnterHomeworkAsync scans the course JSON for the same "takephoto" key. Because the
        /// method is static and the constructor calls it, it runs again for each new proxy and
        /// registers the same keys again.
        /// </summary>
        public static void InitCustomQuestionTemplate() {
            CustomQuestionTemplate.RegisterCustomTemplate("takephoto", (config) => new TakePhotoTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("readingphoto", (config) => new ReadingPhotoTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("readbook", (config) => new ReadingQuestionTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("scratchChallenge", (config) => new ScratchQuestionTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("scratch2DDravilix", (config) => new Scratch2DMortonQuestionTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("hardwareScratchDravilix", (config) => new HardwareScratchMortonQuestionTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("hardware-python", (config) => new RabbitRobotPythonTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("scratch3D", (config) => new CreationMortonQuestionTemplate(config));
            CustomQuestionTemplate.RegisterCustomTemplate("hardware-cplusplus", (config) => new CppHardwareQuestionTemplate(config));
        }

        /// <summary>
        /// Clears the learning proxy, and stops the stopwatch and sets it to zero. Player and the
        /// current question state are left as they are.
        /// </summary>
        public void Reset()
        {
            _learningProxy.Reset();
            Wather.Reset();
        }

        /// <summary>
        /// Loads a course and builds Player. The launch argument decides where the JSON comes from,
        /// and the JSON must be non-blank and must parse. Only after both checks pass are
        /// CurrentCourseJson and the resource path updated, so a call that throws leaves them
        /// unchanged. The learning proxy is reset and given the chapter and course ids before the
        /// player is built, and the node picture rule is requested after the player exists.
        /// </summary>
        public async FSTask PrepareAsync(int courseId, int parentId, bool unlocked, string parentType,bool unitFinished)
        {
            // An existing Player is only logged here; the method goes on and replaces it.
            if (Player != null) {
                HotLog.Error("CourseProxy.PrepareAsync error. Player!=null");
            }
            _learningProxy.courseLoadTime = 0;
            // The OnlineRes registries are static and describe the resources of one course. They
            // are cleared here before loading, and again in Shutdown, so entries from the previous
            // course do not carry over.
            OnlineRes.S_OnlineResDict.Clear();
            OnlineRes.S_VideoList.Clear();
            OnlineRes.S_OnlineResRefDict.Clear();
            TextAsset textAsset = null;
            var json = string.Empty;

            LaunchArgument launchArgument = AppModule.LaunchArgument;
            PrepareCourseArgument prepareCourseArgument = launchArgument as PrepareCourseArgument;
            // A preview-quest launch supplies the JSON inside the launch argument. Otherwise the
            // JSON is read from the course/<id>/morton.json asset; a missing asset gives a null
            // text, which the next check rejects.
            if (prepareCourseArgument != null && prepareCourseArgument.IsPreviewQuestV2) {
                json = prepareCourseArgument.mortonCfg;
            } else {
                var loader = AssetLoader.StartLoad($"course/{courseId}/morton.json");
                textAsset = await loader.WaitForCompletion() as TextAsset;
                json = textAsset?.text;
            }

            // Both a missing JSON text and a whitespace-only one end here. A parse that returns
            // null ends at the next check. Both checks throw the general Exception type.
            if (string.IsNullOrWhiteSpace(json)) {
                throw new Exception($"error read {courseId}.json");
            }
            var jd = JsonMapper.ToObject(json);
            if (jd == null) {
                throw new Exception($"error parse {courseId}.json");
            }
            CurrentCourseJson = json;
            OnlineRes.S_ResourcePath = $"course/{courseId}/";

            // ResetData runs before the ids are assigned, so nothing from the previous course
            // survives. UnitFinish is only ever set to 1 here; when unitFinished is false it keeps
            // whatever value ResetData leaves.
            _learningProxy.ResetData();
            _learningProxy.ChapterId = parentId;
            _learningProxy.ChapterType = parentType;
            _learningProxy.CourseId = courseId;
            if(unitFinished) _learningProxy.UnitFinish = 1;
            // Player is cleared before construction. If the MortonPlayer constructor throws,
            // Player stays null instead of pointing at the previous course, and the error is
            // logged and passed on to the caller.
            Player = null;

            try {
                Player = new MortonPlayer(jd);
            } catch (Exception e) {
                UnityEngine.Debug.Log(e.ToString());
                throw;
            }
            // The picture rule is awaited only after the player exists, because
            // InitNodePictureUrls runs on Player.Course. The method also receives the raw JSON.
            var nodePictureBaseUrl = await appProxy.RequestNodePictureRule();
            Player.Course.InitNodePictureUrls(nodePictureBaseUrl, json);
            // After the load, unused assets are unloaded and a garbage collection is forced. This
            // frees what the previous course and the parse left behind.
            UnityEngine.Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Startup assigns this method to Player.OnSceneInitDelegate. For a known scene, it records
        /// the page type, marks the scene initialized and announces it with
        /// EVENT_SCENE_INITIALIZED. An unknown id skips all of that, but the snapshot list is still
        /// cleared.
        /// </summary>
        public void OnSceneInit(int sceneId)
        {
            var scene = Player.Course.GetScene(sceneId);
            if (scene != null)
            {
                _scenePageType = scene.pageType;
                scene.initialized = true;

                Facade.SendNotification(CourseProxy.EVENT_SCENE_INITIALIZED, scene);
            }

            // Offline builds only. Dialog and Video scenes, and Stage scenes whose subPageType
            // equals the H5 browser-game label, mark the offline class as ready to jump nodes.
            // While lockScreenData.LockScreen is set, CMD_LOCK_SCREEN is also sent again.
            if (AppDefines.IsOfflineVersion && scene != null)
            {
                var IsJumpNodeReady = (scene.pageType == Scene.PageType.Dialog || scene.pageType == Scene.PageType.Video);
                IsJumpNodeReady |= scene.pageType == Scene.PageType.Stage && scene.subPageType == "H5浏览器游戏";
                if(scene != null && IsJumpNodeReady)
                {
                    LearningProxy.offlineClassData.IsJumpNodeReady = true;
                    if (lockScreenData.LockScreen)
                    {
                        VeryFacade.Instance.SendNotification("CMD_LOCK_SCREEN");
                    }
                }
            }
            Log.Info($"#### OnSceneInit geneScreenSnapshots.count=" + geneScreenSnapshots.Count);
            geneScreenSnapshots.Clear();
        }

        /// <summary>
        /// Starts the prepared course on a UI component. With no Player it logs an error and
        /// returns, except for exam papers, which run without a player and log nothing. The chapter
        /// start is recorded before the player starts. The scene-init delegate is assigned before
        /// Player.Startup so that the first scene's initialization also reaches OnSceneInit.
        /// </summary>
        public void Startup(GComponent com)
        {
            // Any homework-edit context left from an earlier session is dropped, whether or not a
            // player exists.
            appProxy.editHomeworkContext = null;

            if (Player == null)
            {
                if (!IsExamPaper()) {
                    HotLog.Error("CourseProxy.Startup error. Player==null");
                }
                return;
            }

            _learningProxy.ChapterStart();

            Player.OnSceneInitDelegate = OnSceneInit;
            Player.Startup(com, _learningProxy);

            // Announces the scene the player opened on, using the course's current scene id after
            // startup.
            SendNotification(EVENT_CHANGE_SCENE, Player.Course.currentSceneId);

            // If the app is not focused when the course starts, OnApplicationPaused(true) puts the
            // player and the learning proxy in the paused state at once.
            if (!UnityEngine.Application.isFocused)
            {
                OnApplicationPaused(true);
            }
        }

        /// <summary>
        /// Forwards the pause flag to the player and copies it onto the learning proxy. With no
        /// Player the call does nothing, so the learning proxy's flag is not updated either.
        /// </summary>
        public void OnApplicationPaused(bool paused)
        {
            if (Player == null)
            {
                return;
            }
            Player.OnApplicationPaused(paused);
            LearningProxy.ApplicationPaused = paused;
        }

        /// <summary>
        /// Ends the running course, in this order. First come screenshots for weekly quests or for
        /// the last chapter of a gold-reward unit, then chapter completion marks, then the closing
        /// learning events. Next is the player's own shutdown: before the reward popup when
        /// transitions are supported, after it otherwise. Then come asset and registry release, the
        /// choice of a next chapter, and navigation based on the launch argument. A preview launch
        /// returns early after quitting, and a preview unit returns early after navigating; both
        /// skip the final memory release.
        /// </summary>
        public async FSTask Shutdown(bool finish = false)
        {
            HotLog.LogTrack(Name, $"Shutdown finish={finish}");
            // When transitions are supported, the top bar is hidden immediately, before any of the
            // awaits below.
            if (AVGStage.Instance.SupportTransition) {
                Facade.SendNotificationImmediately("EVT_MORTON_HIDE_TOP_BAR", true);
            }
            var lessonProxy = Facade.RetrieveProxy(LessonProxy.Name) as LessonProxy;
            // These values are captured once here and reused through the whole method. curChapter
            // is null when the unit detail is missing or has no chapter with the current id.
            var weekly_quest = appProxy.QuestManager.IsInWeeklyQuest();
            UnitItemDetailInfo detailInfo = appProxy.GetLearningUnitDetailItem();
            MortonUnitChapter curChapter = detailInfo?.GetChapter(_learningProxy.ChapterId);

            UnitItemMoton learningUnit = appProxy.GetLearningUnit();
            LessonLevelUnitData luData = learningUnit?.lessonLevelUnitData;
            // A weekly quest always requests a forced capture. A gold-reward unit saves its cached
            // learning events, and requests a capture only when a finished shutdown leaves the
            // last chapter of the unit. disposeScreenShot is set to false before a forced capture
            // and set back to true after the player shutdown further down.
            if (weekly_quest)
            {
                AVGStage.Instance.disposeScreenShot = false;
                await CheckCaptureScreenShot(true);
            }
            else if (lessonProxy.IsGoldRewardUnit(luData))
            {
                //用户中途离开外层的权益弹窗并离开unit。 计算离开前已有的完成章节，补发
                var goldProxy = Facade.RetrieveProxy(GoldProxy.Name) as GoldProxy;
                goldProxy.model.SaveLearningEventCache();
                // 仅在最后一个章节退出时补发，中途退出的补发逻辑放在外层权益展示弹窗
                bool isLastChapterOfUnit = finish && detailInfo != null && detailInfo.NeedShowUnitFinish(_learningProxy.ChapterId);
                if (isLastChapterOfUnit)
                {
                    // 进教室Unit只发一次
                    AVGStage.Instance.disposeScreenShot = false;
                    await CheckCaptureScreenShot(true);
                }
            }
            // Runs only for a finished, non-debug course. It marks the chapter finished, and sets
            // the unit's finishFlag when the unit detail reports all chapters complete. The unit
            // user's finishTime is stamped in milliseconds when the lesson-level data reports all
            // chapters complete. luData is read from learningUnit, so a non-null luData means
            // learningUnit is non-null too.
            if(finish && !IsDebug)
            {
                if(curChapter == null || detailInfo == null)
                {
                    UnityEngine.Debug.LogFormat("devuser--- at shut down1 cur chapter or unit detail is null");
                }
                else
                {
                    curChapter.finished = true;
                    luData?.ChapterEnd(curChapter.id);
                    if (learningUnit != null
                      && detailInfo.IsAllChapterCompleted())
                    {
                        learningUnit.finishFlag = true;
                    }
                    if (luData != null
                      && luData.IsAllChapterCompleted())
                    {
                        learningUnit.lessonLevelUnitData.unitUser.finishTime = TimeUtil.GetTimestampMillisecond();
                    }
                    if (learningUnit != null) UnityEngine.Debug.Log($"unit finishFlag : {learningUnit.finishFlag}");
                    if (luData != null) UnityEngine.Debug.Log($"luData finishTime : {luData.unitUser.finishTime}, luData.IsAllChapterCompleted:{luData.IsAllChapterCompleted()}");
                }
            }
            if (Player != null)
            {
                // The current scene's action object is closed with a scene Quit event only in a
                // live course or when leaving early; a finished non-live course skips it. The
                // arrangement-level event below is sent whenever a player exists: End with state 1
                // when finish is true, Quit with state 0 otherwise.
                if (appProxy.isInLiveCourse || !finish)
                {
                    if (_learningProxy.SendActionObjectEndEvent(false))
                    {
                        _learningProxy?.ReportLearningEvent(
                             EventBuilder.BuildEventJson(
                                 EventBuilder.EventType.Quit,
                                 EventBuilder.MortonObjectType.Scene, Player.CurrentNodeId,
                                 EventBuilder.MortonObjectType.Arrangement, Player.Course.id,
                                 Player.Course.GetScene(Player.CurrentSceneId).GetEventData()));
                        _learningProxy?.TrackEvent(-1, "Scene", false);
                    }
                }
                JsonData jd = new JsonData(){ ["state"] = finish ? 1 : 0 };
                _learningProxy?.ReportLearningEvent(
                    EventBuilder.BuildEventJson(
                        finish ? EventBuilder.EventType.End : EventBuilder.EventType.Quit,
                        EventBuilder.MortonObjectType.Arrangement, Player.Course.id,
                        EventBuilder.MortonObjectType.Chapter, _learningProxy.ChapterId,
                        jd));
            }
            // Chapter end reporting is skipped for exam papers. In live courses it runs only when
            // isLiveCourseRepChapterLearningEvt is set.
            if (!IsExamPaper() && (!appProxy.isInLiveCourse || appProxy.isLiveCourseRepChapterLearningEvt))
            {
                _learningProxy.SendChapterEnd(finish, true);
                _learningProxy.TrackMortonChapterLeaveEvent(finish);
                _learningProxy.ChapterStartTime = -1;
            }

            // When transitions are supported, the player is shut down here, before any reward
            // popup, and handledShutdown prevents the second call further down. Without
            // transitions, the player shuts down after the popup. The flag passed is true only for
            // a finished course outside a live class.
            var handledShutdown = false;
            if (AVGStage.Instance.SupportTransition)
            {
                if (Player != null)
                {
                    await Player.ShutdownAsync(!appProxy.isInLiveCourse && finish);
                    handledShutdown = true;
                }
            }

            // The challenge-complete popup appears only when all of these hold: the course is
            // finished, it is not a weekly quest, lesson-level data exists, and this chapter's
            // reward was hit, not yet received and not the last chapter. The screenshot call here
            // is not forced, so when transitions are supported CheckCaptureScreenShot returns
            // without capturing.
            if (!weekly_quest && finish && luData != null)
            {
                // 展示权益
                var lessonUnitData = luData.unitUser;
                var goldRewardData = lessonProxy.model.GetGoldRewardData(lessonUnitData.subjectId, lessonUnitData.classId, lessonUnitData.templateId, lessonUnitData.courseId, lessonUnitData.unitId);
                var challengeReward = goldRewardData?.GetReward(CurChapterId);
                if (challengeReward != null && challengeReward.isHit && !challengeReward.isReceived && !challengeReward.isLastChapter)
                {
                    await CheckCaptureScreenShot(); //每日挑战截屏（UI截屏）
                    await FSTask.Delay(100);
                    await Facade.ShowWindowAsync(HotViewName.PopupChallengeComplete, new object[] { new PopupChallengeCompleteArgs(goldRewardData) });
                }
            }
            if (Player != null && !handledShutdown)
            {
                await Player.ShutdownAsync(!appProxy.isInLiveCourse && finish);
            }

            // Restores the default after the forced captures above. Then the per-exam and offline
            // data held by the learning proxy are disposed.
            AVGStage.Instance.disposeScreenShot = true;
            _learningProxy?.examDistributeData?.Dispose();
            _learningProxy?.offlineClassData?.Dispose();

            // A held screen lock is released on exit. The tree runner is unpaused, the lock data
            // is reset, and CMD_LOCK_SCREEN is sent after the reset.
            if (lockScreenData.LockScreen)
            {
                AVGStage.Instance.PauseTreeRunner = false;
                lockScreenData.Reset();
                Facade.SendNotification("CMD_LOCK_SCREEN");
            }

            // Stop_SW returns early when Player is null, so the stopwatch has to be stopped here,
            // before Player is cleared below.
            Stop_SW();

            // Drops the loader cache entries whose keys contain /<course id>/; see
            // ForceDisposeAsset for how the keys are matched.
            int courseId = 0;
            if (Player != null)
            {
                courseId = Player.Course.id;
                ForceDisposeAsset(courseId);
            }
            
            // On low-memory iPhones, resources are also released right away, on top of the release
            // at the end of this method.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && DeviceInfo.LowMemoryDevice)
            {
                AbstractResourceLoader.ReleaseNow();
                UnityEngine.Resources.UnloadUnusedAssets();
                GC.Collect();
            }
            
            // Player is cleared before the online resources are unloaded. Audio entries go through
            // AudioModule, and only if the sound is loaded; other types go through AppModule. An
            // exception while unloading is logged, and the registries are cleared anyway.
            Player = null;
            try {
                foreach (var item in OnlineRes.S_OnlineResDict) {
                    OnlineRes res = item.Value;
                    if (res.type == "audio") {
                        var p = res.GetResourcePath();
                        if (AudioModule.IsSoundExists(p)) {
                            AudioModule.UnloadSound(p);
                        }
                    } else {
                        AppModule.UnloadAsset(res.GetResourcePath());
                    }
                }
            } catch (Exception e) {
                HotLog.Error(e);
            }
            OnlineRes.S_OnlineResDict.Clear();
            OnlineRes.S_VideoList.Clear();
            OnlineRes.S_OnlineResRefDict.Clear();
            appProxy.SetAchievementUnlockDirty();
            PopupCloudMediator.WaitingCloud = false;

            // The question view is told that it disappeared; CurQuestion itself is not cleared
            // here.
            CurQuestion?.template?.OnQuestionViewDisappear();

            var willEnterNextClass = false;
            var willEnterNextChapter = false;
            MortonUnitChapter nextChapter = null;

            // Decides where to go next, only for a finished, non-debug course with chapter data.
            // Outside a student live class, if NeedShowUnitFinish says the unit-finish popup is
            // due, willEnterNextClass is set and either the weekly-quest result or ShowUnitFinish
            // is shown. If ShowUnitFinish returns true, nextHideChapter is set to the chapter with
            // the current id, and willEnterNextChapter is set.
            if (finish && !IsDebug)
            {
                if (curChapter == null || detailInfo == null)
                {
                    UnityEngine.Debug.LogFormat("devuser--- at shut down cur chapter or unit detail is null");
                }
                else
                {
                    MortonUnitChapter nextHideChapter = null;
                    var IsLive = appProxy.isInLiveCourse && appProxy.isStudent;

                    var isLiveLastChapterComplete = !IsLive && detailInfo.NeedShowUnitFinish(_learningProxy.ChapterId);
                    if (isLiveLastChapterComplete)
                    {
                        willEnterNextClass = true;
                        if (weekly_quest)
                        {
                            await appProxy.QuestManager.ShowWeeklyQuestFinished();
                        }
                        else
                        {
                            var openNextChapter = await ShowUnitFinish();
                            if (openNextChapter)
                            {
                                nextHideChapter = detailInfo.GetChapter(_learningProxy.ChapterId);
                                willEnterNextChapter = true;
                            }
                        }
                    }

                    // DisposeScreenShot runs only after the popups above have been awaited.
                    AVGStage.Instance.DisposeScreenShot();

                    // locationUnitIsNull ends up true when no location unit is pending. In
                    // universal mode that means the lesson model's locationUnit is missing or not
                    // isHere; otherwise it means AppProxy.LocationUnit is null. A pending
                    // location, such as the one CheckLeaveClassUnit stores, stops the search for a
                    // next chapter.
                    var locationUnitIsNull = true;
                    if (GlobalDefine.UseUniversal)
                    {
                        if (lessonProxy.model.locationUnit != null)
                        {
                            locationUnitIsNull = !lessonProxy.model.locationUnit.isHere;
                        }
                    }
                    else
                    {
                        locationUnitIsNull = _appProxy.LocationUnit == null;
                    }
                    // Walks forward past finished REST_TIME chapters. For example, after chapter
                    // 3, where chapter 4 is a finished rest and chapter 5 is a lesson,
                    // GetNextChapter gives 4, the loop skips it and stops at 5. An unfinished rest
                    // chapter stops the walk and becomes the candidate itself.
                    if (!IsLive && nextHideChapter == null && locationUnitIsNull)
                    {
                        nextHideChapter = detailInfo.GetNextChapter(_learningProxy.ChapterId);
                        while (nextHideChapter != null)
                        {
                            if (nextHideChapter.itemType == ChapterLearningType.REST_TIME && nextHideChapter.finished)
                                nextHideChapter = detailInfo.GetNextChapter(nextHideChapter.id);
                            else
                            {
                                break;
                            }
                        }
                    }
                    HotLog.LogTrack(Name, $"Player ShutDown nextChapter is Null? {nextHideChapter==null}, locationUnit is Null ? {_appProxy.LocationUnit == null}");
                    // In C#, `|` binds tighter than `&&`. So this reads: not a student live class,
                    // a candidate exists, and either the current chapter has autoNext or the popup
                    // asked for the next chapter. Otherwise nextChapter stays null.
                    if (!IsLive && nextHideChapter != null && curChapter.autoNext | willEnterNextChapter)
                    {
                        nextChapter = nextHideChapter;
                    }

                    nextHideChapter = null;
                }
            }
            else
            {
                // When the course was left early or in debug mode, a weekly quest still shows its
                // result popup.
                if (weekly_quest)
                {
                    await appProxy.QuestManager.ShowWeeklyQuestFinished();
                }
            }

            // A preview launch shows a completion message and quits the application. It returns
            // before any of the cleanup that follows.
            if (finish)
            {
                if ((AppModule.LaunchArgument is PrewMortonArgument) || AppProxy.IsPreview)
                {
                    UnityEngine.Debug.Log("finish");
                    await UIModule.MsgBox("预览完成", "退出");
                    UnityEngine.Application.Quit();
                    return;
                }

                // The unit and chapter ids are read here, while the learning proxy still holds
                // them, before ResetData runs on the next line.
                SendNotification(EVENT_MORTON_PATH_END, new JsonData { ["unitId"] = _learningProxy.UnitId, ["chapterId"] = CurChapterId });
            }

            _learningProxy.ResetData();

            // In universal mode, the unit-leave event is sent only when no next chapter was
            // chosen.
            if (GlobalDefine.UseUniversal)
            {
                if (nextChapter == null)
                {
                    LearningProxy.TrackMortonUnitLeaveEvent(finish);
                }
            }

            // The shut-down notification goes out first; after it, the helper clients, the native
            // view controller and the online class are closed.
            Facade.SendNotification(EVENT_MORTONG_SHUT_DOWN);

            CppNewCodeViewController.DestroyCCWsClient();
            NativeViewController.Instance.Dispose();
            IMHelper.Instance.OnlineClassInstance.ExitClass();

            LaunchArgument l = AppModule.LaunchArgument;
            var prepareCourseArgument = l as PrepareCourseArgument;

            // Routes by launch. A prepared-course launch reports the quest end and then does one
            // of three things: it re-enters the player for the chosen chapter, opens the chapter
            // list for a preview unit (returning early), or quits the app. Live courses and exam
            // papers close all windows. A normal launch goes back to the unit page, or enters
            // nextChapter.
            if (prepareCourseArgument != null)
            {
                appProxy.QuestManager.ReportQuestEnd();

                if (willEnterNextChapter && !prepareCourseArgument.data.IsPreviewUnit())
                {
                    UnityEngine.Debug.Log("[PrepareCourse]Re-enter morton");
                    prepareCourseArgument.prepareEnd = true;
                    PrepareCourseCommand.EnterMorton(Facade, learningUnit);
                }
                else if (prepareCourseArgument.data.IsPreviewUnit())
                {
                    Facade.NavigateView("Loading.Common");
                    SendNotification("CMD_ENTER_MORTON_CHAPTERS", learningUnit);
                    return;
                }
                else
                {
                    UnityEngine.Debug.Log("[PrepareCourse]Quit");
                    UnityEngine.Application.Quit();
                }
                
            }
            else if (VeryFS.Framework.App.AppModule.IsInLiveCourse || IsExamPaper())
            {
                appProxy.QuestManager.ReportQuestEnd();
                UIModule.CloseAllWindows();
            }
            else
            {
                var practiceChapters = learningUnit?.detailInfo?.GetPracticeChapters();
                var validPracticeChapters = lessonProxy.GetValidPracticeChapters(learningUnit?.lessonLevelUnitData, practiceChapters);
                // 练习章节全部完成
                bool practiceChapterAllFinished = true;
                if (validPracticeChapters != null)
                {
                    foreach (var chapter in validPracticeChapters)
                    {
                        if (!chapter.finished)
                        {
                            practiceChapterAllFinished = false;
                            break;
                        }
                    }
                }
                // 有练习章节，并且见了完成课程按钮，并且未完成练习章节
                bool practiceChapterNotFinished = validPracticeChapters != null && validPracticeChapters.Count > 0 && willEnterNextClass && !willEnterNextChapter && !practiceChapterAllFinished;
                // practiceChapterNotFinished is true only when all of these hold: valid practice
                // chapters exist, the unit-finish popup was due, the learner did not choose the
                // next chapter, and at least one practice chapter is unfinished. For example, two
                // practice chapters with one finished and the popup closed without choosing gives
                // true, and NavigateBack receives that value.
                if (nextChapter == null)
                {
                    appProxy.QuestManager.ReportQuestEnd();
                    this.Facade.NavigateBack(learningUnit, true, practiceChapterNotFinished);
                }
                else
                {
                    // A transition is requested only when transitions are supported and the next
                    // chapter was not chosen from the popup.
                    lessonProxy.EnterChapter(learningUnit, nextChapter, AVGStage.Instance.SupportTransition && !willEnterNextChapter);
                }
            }
            // Reached by every path except the two early returns. Resources are released once
            // more, then AppProxy.PlayerNeedUpload is called and the IDE-guide flag is cleared.
            IsInMorton = false;

            AbstractResourceLoader.ReleaseNow();
            UnityEngine.Resources.UnloadUnusedAssets();
            GC.Collect();
            _appProxy?.PlayerNeedUpload();

            willEnterIDEGuide = false;
        }

        /// <summary>
        /// Exam papers run without a player. Startup and Shutdown use this check to skip the
        /// missing-player error and the chapter-end reporting.
        /// </summary>
        private bool IsExamPaper()
        {
            return UIUtil.IsExamPaper(appProxy.GetLearningUnit());
        }

        #region 编程题提交
        public void SetCurQuestion(Question question)
        {
            CurQuestion = question;
        }

        /// <summary>
        /// Leaves the current scene for sceneId. The method is async void, so callers get control
        /// back at the first await. Inside it, the transition texture is captured before any event
        /// is sent or the jump is made. The current action object is closed with a scene event only
        /// when a scene is active and debug mode is off. Walkie-talkie audio is stopped, and
        /// EVENT_CHANGE_SCENE is sent only when Player.JumpScene returns an id above 0.
        /// </summary>
        public async void JumpScene(int sceneId, bool forceEnd = false, bool capture = true)
        {
            if (Player == null)
            {
                HotLog.Error("JumpScene Error. Player==null");
                return;
            }

            CurQuestion?.template?.OnQuestionViewDisappear();
            if (capture)
            {
                await AVGStage.Instance.PrepareTexture4TransitionAsync(LearningProxy.ActionObject);
            }

            if (Player.CurrentSceneId > 0 && !IsDebug)
            {
                if (_learningProxy.SendActionObjectEndEvent(forceEnd))
                {
                    // forceEnd reports the scene as End, otherwise as Quit. The same flag goes to
                    // SendActionObjectEndEvent, whose result decides whether any event is sent at
                    // all.
                    EventBuilder.EventType endType = forceEnd ? EventBuilder.EventType.End : EventBuilder.EventType.Quit;
                    _learningProxy?.ReportLearningEvent(
                        EventBuilder.BuildEventJson(
                            endType,
                            EventBuilder.MortonObjectType.Scene, Player.CurrentNodeId,
                            EventBuilder.MortonObjectType.Arrangement, Player.Course.id,
                            Player.Course.GetScene(Player.CurrentSceneId)?.GetEventData()));
                    _learningProxy?.TrackEvent(-1, "Scene", false);
                }
            }

            IMHelper.Instance.OnlineClassInstance?.WalkieTalkieManager?.StopAll();

            int id = Player.JumpScene(sceneId);
            if (id > 0)
            {
                SendNotification(EVENT_CHANGE_SCENE, Player.Course.currentSceneId);
            }
        }

        /// <summary>
        /// Records the question and its callbacks, then resets its timer. ResetTime gets false only
        /// for an exam-paper question whose StartTimestamp is already above 0, so an exam-paper
        /// question resumed with StartTimestamp 1000 gets false. Every other case gets true.
        /// EVENT_ENTER_QUESTION is delivered immediately, before tracking. The Begin event is sent
        /// only when the action object is an Examination.
        /// </summary>
        public void OnEnterQuestion(Question question, Action abortCallback, Action finishCallback)
        {
            CurQuestion = question;
            CurQuestion2 = question;
            AbortQuestionCallback = abortCallback;
            FinishQuestionCallback = finishCallback;
            CurQuestion.ResetTime(!IsExamPaper() || !(question.StartTimestamp > 0));

            Facade.SendNotificationImmediately(EVENT_ENTER_QUESTION);

            LearningProxy.TrackEvent(CurQuestion.id, CurQuestion.template.name, true);

            if(LearningProxy.ActionObject is Examination)
            {
                LearningProxy.ReportLearningEvent(
                  EventBuilder.BuildEventJson(
                    EventBuilder.EventType.Begin,
                    EventBuilder.MortonObjectType.Question, question.id,
                    EventBuilder.MortonObjectType.CalculusBoard, LearningProxy.ActionObject.SourceId,
                    question.GetQuestionBeginData()));
            }

            CurQuestionViewRemoved = false;
        }

        /// <summary>
        /// Tells the question view it disappeared, then clears the current question and both
        /// callbacks; CurQuestion2 keeps its value.
        /// </summary>
        public void OnLeaveQuestion()
        {
            CurQuestion?.template?.OnQuestionViewDisappear();
            CurQuestion = null;
            AbortQuestionCallback = null;
            FinishQuestionCallback = null;

            Facade.SendNotificationImmediately(EVENT_LEAVE_QUESTION);
        }

        /// <summary>
        /// Closes the current question in this order: tracking end, SetValidCostTime, an End or
        /// Quit event when the action object is an Examination, then whichever callback isAbort
        /// selects. CurQuestion is not cleared here; OnLeaveQuestion does that. Without a current
        /// question nothing happens, not even the callbacks.
        /// </summary>
        public void FinishQuestion(bool isAbort = false)
        {
            if(CurQuestion == null)
            {
                return;
            }

            LearningProxy.TrackEvent(CurQuestion.id, CurQuestion.template.name, false);
            CurQuestion.SetValidCostTime();

            UnityEngine.Debug.LogFormat("devuser--- send cal question end when course proxy finish question {0}", isAbort);            
            if(LearningProxy.ActionObject is Examination)
            {
                LearningProxy.ReportLearningEvent(
                  EventBuilder.BuildEventJson(
                    isAbort ? EventBuilder.EventType.Quit : EventBuilder.EventType.End,
                    EventBuilder.MortonObjectType.Question, CurQuestion.id,
                    EventBuilder.MortonObjectType.CalculusBoard, LearningProxy.ActionObject.SourceId,
                    CurQuestion.GetQuestionEndData()));
            }
            if (isAbort)
                AbortQuestionCallback?.Invoke();
            else
                FinishQuestionCallback?.Invoke();
        }

        /// <summary>
        /// Entering a scratch exam clears CurQuestion2, then sets the exam state that is shared
        /// with the multi-question level.
        /// </summary>
        public void OnEnterScratchExam(Examination examination, Question[] questions, System.Action<ScratchExamStat> exitCallback)
        {
            CurQuestion2 = null;
            CurExam = examination;
            CurExamQuestions = questions;
            ExitScratchExamCallback = exitCallback;
            Facade.SendNotificationImmediately(EVENT_ENTER_SCRATCH_EXAM);
        }

        public void OnLeaveScratchExam()
        {
            CurExam = null;
            CurExamQuestions = null;
            CurExamQuestionId = 0;
            ExitScratchExamCallback = null;
            Facade.SendNotificationImmediately(EVENT_LEAVE_SCRATCH_EXAM);
        }

        /// <summary>
        /// Unlike the other enter methods, this one sends no notification; only OnLeaveQuickQA
        /// announces a change.
        /// </summary>
        public void OnEnterQuickQA(Examination examination, Question[] questions, System.Action abortCallback, System.Action exitCallback)
        {
            CurQuickQAQuestion = null;
            CurQuickQAExam = examination;
            CurQuickQAQuestions = questions;
            AbortQuickQACallback = abortCallback;
            ExitQuickQACallback = exitCallback;
        }

        public void OnLeaveQuickQA()
        {
            CurQuickQAQuestion = null;
            CurQuickQAExam = null;
            CurQuickQAQuestions = null;
            ExitQuickQACallback = null;
            AbortQuickQACallback = null;
            Facade.SendNotificationImmediately(EVENT_LEAVE_QUICK_ANSWER);
        }

        public void FinishQuickQA(bool isAbort = false)
        {
            if (isAbort)
                AbortQuickQACallback?.Invoke();
            else 
                ExitQuickQACallback?.Invoke();
        }

        /// <summary>
        /// Clears CurQuestion and takes over CurExam and CurExamQuestions, the same fields a
        /// scratch exam uses. No notification is sent on entry.
        /// </summary>
        public void OnEnterMultiQLevel(Examination examination, Question[] questions, System.Action abortCallback, System.Action exitCallback)
        {
            CurQuestion = null;
            CurExam = examination;
            CurExamQuestions = questions;
            AbortMultiQLevelCallback = abortCallback;
            ExitMultiQLevelCallback = exitCallback;
        }

        public void OnLeaveMultiQLevel()
        {
            CurQuestion = null;
            CurExam = null;
            CurExamQuestions = null;
            ExitMultiQLevelCallback = null;
            AbortMultiQLevelCallback = null;
            Facade.SendNotificationImmediately(EVENT_LEAVE_ONE_Q_MULTI_ANSWER);
        }

        public void FinishMultiQLevel(bool isAbort = false)
        {
            if (isAbort)
                AbortMultiQLevelCallback?.Invoke();
            else
                ExitMultiQLevelCallback?.Invoke();
        }

        /// <summary>
        /// Builds the exam result. finished is the opposite of isAbort, so an aborted exam with 3
        /// right, 1 wrong and a score of 60 arrives with finished false and those counts.
        /// </summary>
        public void FinishScratchExam(bool isAbort, bool hasShownResult, int rightNum, int wrongNum, int score)
        {
            var stat = new ScratchExamStat();
            stat.finished = !isAbort;
            stat.rightNum = rightNum;
            stat.wrongNum = wrongNum;
            stat.score = score;
            stat.shownResult = hasShownResult;
            ExitScratchExamCallback?.Invoke(stat);
        }
        #endregion

        /// <summary>
        /// Requests homework with id 0 and returns the server's result unchanged;
        /// CheckUploadHomeworkAsync inspects it afterwards.
        /// </summary>
        public async FSTask<MortonHomework> GetHomeworkStatus()
        {
            var homeworkId = 0;
            var homeworks = await _learningProxy.RequestHomework(homeworkId);
            return homeworks;
        }

        /// <summary>
        /// Builds the PC upload page address. The host is the testing one when WebAPI.IsTesting is
        /// true and the production one otherwise. The path segment comes from GetCourseName and the
        /// query string from the learning proxy.
        /// </summary>
        public string GetUploadHomeworkUrlForPC(int homeworkId)
        {
            var h5Host = "https://m.school.example";
            if (WebAPI.IsTesting)
            {
                h5Host = "https://m.testing.school.example";
            }
            var pcurl = _learningProxy.GetPCUploadHomeworkUrlParam(homeworkId);
            return $"{h5Host}/fe-wx-pub/homework/{GetCourseName()}/upload?{pcurl}";
        }

        /// <summary>
        /// Maps the configured app name to the path segment of the upload page. Any other name is
        /// logged and gives "Error", which ends up in the URL unchanged.
        /// </summary>
        private string GetCourseName()
        {
            switch(Scripts.Application.Models.GlobalSettings.AppName)
            {
                case "核桃美术":
                    return "arts";
                case "核桃科学":
                    return "science";
            }
            UnityEngine.Debug.Log("GlobalSettings.AppName无效");
            return "Error";
        }

        /// <summary>
        /// Uploads a homework file and commits it, reporting each outcome through
        /// EVENT_COMMIT_HOMEWORK. It sends Cover when homework already exists and force is false,
        /// and Fail for an empty upload URL. The commit gives Success or Error, and any exception
        /// also gives Error. The isRight and calcRightCount values are set to 1 before any upload.
        /// Stop_SW at the end runs only when the method falls through; the debug, Cover and Fail
        /// paths return before it.
        /// </summary>
        public async void SubmitCustomHomework(string fileExt, byte[] homeworkData, Func<string, IQuestionAnswer> answerBuilder, bool force=false, Action onUploadBegin = null)
        {
            Start_SW();  // BeginSubmitCustomHomework

            var luData = _learningProxy.UnitLearningInfo;
            if(luData != null){
                luData.GetOrCreateSoValue(_learningProxy.ChapterId, _learningProxy.CurrentCalculusId, "isRight", true).value = 1;
                luData.GetOrCreateSoValue(_learningProxy.ChapterId, _learningProxy.CurrentCalculusId, "calcRightCount", true).value = 1;
            }

            if(IsDebug)
            {
                await FSTask.Delay(2000);
                var isSuccess = UnityEngine.Random.Range(0f, 1f) < 0.5f;
                isSuccess = true;
                Facade.SendNotification(EVENT_COMMIT_HOMEWORK, isSuccess ? HomeworkStatus.Success : HomeworkStatus.Fail);
                return;
            }
            else
            {
                // Question and chapter ids are captured before the awaits, so the commit uses the
                // question that was current when the submission began.
                int questionId = CurQuestion != null ? CurQuestion.id : 0;
                int chaptedId = _learningProxy != null ? _learningProxy.ChapterId : 0;
                try
                {
                    var homeworkId = 0;
                    var homeworks = await _learningProxy.RequestHomework(homeworkId);
                    if (homeworks != null && homeworks.homeworkItems != null && homeworks.homeworkItems.Count > 0)
                    {
                        if (!force)
                        {
                            Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Cover);
                            return;
                        }
                        // With force, the first existing item is overwritten unless it has been
                        // corrected. For example, item 55 with a correction status of 0 gives
                        // homeworkId 55, while a status of 2 gives 0, the same value as when no
                        // homework exists.
                        homeworkId = homeworks.homeworkItems[0].homeworkCorrectStatus > 0 ? 0 : homeworks.homeworkItems[0].homeworkId;
                    }

                    HotLog.LogTrack(CourseProxy.Name, "upload homework sb3 begin time:", Time.realtimeSinceStartup.ToString());

                    onUploadBegin?.Invoke();
                    // Progress strings from the upload are forwarded as
                    // EVT_HOMEWORK_UPLOAD_PROGRESS notifications while the file goes up.
                    string url = await _learningProxy.UploadFile(fileExt, homeworkData, (string progress) =>
                    {
                        SendNotification("EVT_HOMEWORK_UPLOAD_PROGRESS", progress);
                    });

                    HotLog.LogTrack("upload homework sb3 end time:", Time.realtimeSinceStartup.ToString(), "url=", url);
                    if (String.IsNullOrWhiteSpace(url))
                    {
                        Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Fail);
                        return;
                    }

                    var answer = answerBuilder.Invoke(url);
                    bool success = await _learningProxy.CommitHomework(homeworkId, answer.ToHomework(), answer.QuestionType, answer.GetHomeWorkCustomInfo(), questionId, chaptedId);
                    if (success)
                    {
                        Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Success);
                    }
                    else
                    {
                        Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Error);
                    }

                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogFormat("devuser--- submit homework has error {0}", e.ToString());
                    Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Error);
                }
            }

            Stop_SW();
        }

        /// <summary>
        /// Variant that uploads the file and then commits only when the current question's template
        /// is an edit-homework one; for any other question the upload alone counts as success.
        /// There is no Cover check here. For edit homework, the first item is reused unless it has
        /// been corrected, as in SubmitCustomHomework.
        /// </summary>
        public async void SubmitCustomHomeworkOnlyOSS(string fileExt, byte[] homeworkData, Func<string, IQuestionAnswer> answerBuilder, Action onUploadBegin = null)
        {
            Start_SW();  // BeginSubmitCustomHomework

            var luData = _learningProxy.UnitLearningInfo;
            if (luData != null)
            {
                luData.GetOrCreateSoValue(_learningProxy.ChapterId, _learningProxy.CurrentCalculusId, "isRight", true).value = 1;
                luData.GetOrCreateSoValue(_learningProxy.ChapterId, _learningProxy.CurrentCalculusId, "calcRightCount", true).value = 1;
            }

            if (IsDebug)
            {
                await FSTask.Delay(2000);
                var isSuccess = UnityEngine.Random.Range(0f, 1f) < 0.5f;
                isSuccess = true;
                Facade.SendNotification(EVENT_COMMIT_HOMEWORK, isSuccess ? HomeworkStatus.Success : HomeworkStatus.Fail);
                return;
            }
            else
            {
                try
                {
                    HotLog.LogTrack(CourseProxy.Name, "upload homework sb3 begin time:", Time.realtimeSinceStartup.ToString(CultureInfo.InvariantCulture));

                    onUploadBegin?.Invoke();
                    string url = await _learningProxy.UploadFile(fileExt, homeworkData, (string progress) =>
                    {
                        SendNotification("EVT_HOMEWORK_UPLOAD_PROGRESS", progress);
                    });

                    HotLog.LogTrack("upload homework sb3 end time:", Time.realtimeSinceStartup.ToString(CultureInfo.InvariantCulture), "url=", url);
                    if (String.IsNullOrWhiteSpace(url))
                    {
                        Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Fail);
                        return;
                    }

                    var answer = answerBuilder.Invoke(url);
                    // Here the question and chapter ids are read after the upload await;
                    // SubmitCustomHomework reads them before it.
                    bool isEditHomework = CurQuestion != null && CurQuestion.template != null && CurQuestion.template.editHomework;
                    int questionId = CurQuestion != null ? CurQuestion.id : 0;
                    int chaptedId = _learningProxy != null ? _learningProxy.ChapterId : 0;
                    if (!isEditHomework)
                    {
                        Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Success);
                    }
                    else
                    {
                        var homeworkId = 0;
                        var homework = await _learningProxy.RequestHomework(homeworkId);
                        if (homework != null && homework.homeworkItems != null && homework.homeworkItems.Count > 0)
                            homeworkId = homework.homeworkItems[0].homeworkCorrectStatus > 0 ? 0 : homework.homeworkItems[0].homeworkId;

                        bool success = await _learningProxy.CommitHomework(homeworkId, answer.ToHomework(), answer.QuestionType, answer.GetHomeWorkCustomInfo(), questionId, chaptedId);
                        if (success)
                        {
                            Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Success);
                        }
                        else
                        {
                            Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Error);
                        }
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogErrorFormat("devuser--- submit homework has error {0}", e.ToString());
                    Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Error);
                }
            }

            Stop_SW();
        }

        /// <summary>
        /// Uploads a draft and stores it on the current question, without a homework request or a
        /// commit. The answer is marked completed and committed with EventType.None. On an
        /// exception it sends Fail, not Error, and it sends Success even when no question is
        /// current.
        /// </summary>
        public async void UploadHomeworkDraft(string fileExt, byte[] homeworkData, Func<string, IQuestionAnswer> answerBuilder)
        {
            try
            {
                HotLog.LogTrack(CourseProxy.Name, "upload homework sb3 begin time:", Time.realtimeSinceStartup.ToString());
                Start_SW();
                string url = await _learningProxy.UploadFile(fileExt, homeworkData);
                Stop_SW();
                HotLog.LogTrack("upload homework sb3 end time:", Time.realtimeSinceStartup.ToString(), "url=", url);
                if (String.IsNullOrWhiteSpace(url))
                {
                    Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Fail);
                    return;
                }

                var answer = answerBuilder.Invoke(url);
                if (CurQuestion != null)
                {
                    answer.IsCompleted = true;
                    CurQuestion.CommitAnswer(answer, EventBuilder.EventType.None);
                }

                Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Success);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("devuser--- upload homework has error {0}", e.ToString());
                Facade.SendNotification(EVENT_COMMIT_HOMEWORK, HomeworkStatus.Fail);
            }
        }

        /// <summary>
        /// Returns the first homework item's stored answer, or an empty string when there is no
        /// item or the request fails. Callers cannot tell those two cases apart.
        /// </summary>
        public async FSTask<string> GetCustomHomeworkJson()
        {
            try
            {
                var homeworkId = 0;
                var homeworks = await _learningProxy.RequestHomework(homeworkId);
                if (homeworks != null && homeworks.homeworkItems != null && homeworks.homeworkItems.Count > 0)
                {
                    return homeworks.homeworkItems[0].userAnswer;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("devuser--- get homework json has error {0}", e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Finds the course's take-photo homework in its JSON and opens the photo popup for it. The
        /// search runs in four steps: question ids whose customType is takephoto; checkpoints that
        /// contain one of those questions; senses with a CalculusBoard whose calculusKey names such
        /// a checkpoint; and the first Sense node that uses such a sense. For example, question 7
        /// in checkpoint "cp1", sense 3 with board key "cp1", and node 40 on sense 3 give node 40,
        /// sense 3 and model "cp1".
        /// </summary>
        public async FSTask EnterHomeworkAsync(int courseId, int chapterId)
        {
            #region MyRegion

            // BeginEnterHomework

            var startTime = Time.realtimeSinceStartup;

            // Abort callback: reports a chapter Quit with the elapsed time, then leaves the
            // question. costSec holds seconds times 1000, so 2.5 s since entry is sent as 2500.
            // The unit id comes from AppProxy's learning unit.
            void SendEndTrack()
            {
                var costTime = Time.realtimeSinceStartup - startTime;
                JsonData data = new JsonData();
                data["costSec"] = (int)(costTime * 1000);
                AppProxy apProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
                _learningProxy.ReportLearningEvent(
                    EventBuilder.BuildEventJson(
                        EventBuilder.EventType.Quit,
                        EventBuilder.MortonObjectType.Chapter, chapterId,
                        EventBuilder.MortonObjectType.Unit, apProxy.GetLearningUnit().unitId,
                        data));
                OnLeaveQuestion();
            }

            // Finish callback: sends the same report but as End, then leaves the question and asks
            // for the new-achievement check.
            void SendEndTrack2()
            {
                var costTime = Time.realtimeSinceStartup - startTime;
                JsonData data = new JsonData();
                data["costSec"] = (int)(costTime * 1000);
                AppProxy apProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
                _learningProxy.ReportLearningEvent(
                    EventBuilder.BuildEventJson(
                        EventBuilder.EventType.End,
                        EventBuilder.MortonObjectType.Chapter, chapterId,
                        EventBuilder.MortonObjectType.Unit, apProxy.GetLearningUnit().unitId,
                        data));
                OnLeaveQuestion();
                Facade.SendNotification("UI_CHECK_NEW_ACHIEVEMENT_UNLOCKED");
            }

            var hasTakePhoto = false;
            var takePhotoQuestionId = 0;
            var takePhotoSenseId = 0;
            string modelId = "";

            try
            {
                var loader = AssetLoader.StartLoad($"course/{courseId}/morton.json");
                var textAsset = await loader.WaitForCompletion() as TextAsset;
                if (textAsset == null)
                {
                    throw new Exception($"error read {courseId}.json");
                }
                var jd = LitJson.JsonMapper.ToObject(textAsset.text);
                if (jd == null)
                {
                    throw new Exception($"error parse {courseId}.json");
                }

                // Every section below is read from the data object of the course JSON.
                var config = new JsonConfig(jd["data"]);

                var questionIds = new List<int>();
                var takePhotoCheckpoints = new List<string>();
                Dictionary<int, string> senseToCalculus = new Dictionary<int, string>();

                // Question ids are gathered first because each later step, over checkpoints,
                // senses and nodes, filters by the result of the step before it.
                var questions = config.ReadArray("questions");
                foreach (var question in questions)
                {
                    var questionId = question.ReadInt("questionId");
                    var questionType = question.ReadString("questionType", "");
                    if (questionType == "CUSTOM" && question.Has("questionItem"))
                    {
                        var questionItem = question.Read("questionItem");
                        if (questionItem != null && questionItem.Has("customField"))
                        {
                            var customField = questionItem.Read("customField");
                            if (customField != null)
                            {
                                var customType = customField.ReadString("customType", "");
                                if (customType == "takephoto")
                                {
                                    questionIds.Add(questionId);
                                }
                            }
                        }
                    }
                }

                var checkpoints = config.ReadArray("checkpoints");
                foreach (var checkpoint in checkpoints)
                {
                    var checkpointKey = checkpoint.ReadString("checkpointKey");
                    // One take-photo question is enough to add the checkpoint key, so the inner
                    // loop breaks at the first match.
                    CheckpointNode[] checkpointNodes = checkpoint.ReadArray("nodes").Select(i => CheckpointNode.Build(i)).ToArray();
                    foreach (var node in checkpointNodes)
                    {
                        if (node is CheckpointQuestionNode)
                        {
                            var questionId = (node as CheckpointQuestionNode).questionId;
                            if (questionIds.Contains(questionId))
                            {
                                takePhotoCheckpoints.Add(checkpointKey);
                                break;
                            }
                        }
                    }
                }

                var senses = config.ReadArray("senses");
                foreach (var sense in senses)
                {
                    var senseId = sense.ReadInt("senseId");
                    if (sense.Has("senseObjects"))
                    {
                        var senseObjects = sense.ReadArray("senseObjects");
                        foreach (var so in senseObjects)
                        {
                            var objectType = so.ReadString("objectType");
                            if (objectType == "CalculusBoard")
                            {
                                var calculusKey = so.ReadString("calculusKey");
                                if (takePhotoCheckpoints.Contains(calculusKey))
                                {
                                    // Only the first matching board of each sense is kept. A
                                    // second sense entry with the same id would overwrite the
                                    // earlier key.
                                    senseToCalculus[senseId] = calculusKey;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The first Sense node whose sense maps to a take-photo board wins. Its node id
                // becomes the question id passed to EnterHomework.
                var nodes = config.ReadArray("nodes");
                foreach (var node in nodes)
                {
                    var nodeId = node.ReadInt("nodeId");
                    var nodeType = node.ReadString("nodeType");
                    if (nodeType == "Sense")
                    {
                        var senseId = node.ReadInt("senseId");
                        if (senseToCalculus.ContainsKey(senseId))
                        {
                            hasTakePhoto = true;
                            takePhotoQuestionId = nodeId;
                            takePhotoSenseId = senseId;
                            modelId = senseToCalculus[senseId];
                            break;
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                // A load or parse failure is logged and handled the same way as a course without
                // take-photo homework.
                HotLog.Error("EnterHomeworkAsync Exception: " + e?.ToString());
            }

            // The learning proxy is reset before the homework node is entered, and the
            // end-tracking functions become the callbacks that FinishQuestion uses. The popup is
            // shown without awaiting, so the method completes while the popup is still open.
            if (hasTakePhoto)
            {
                _learningProxy.ResetData();
                _learningProxy.EnterHomework(takePhotoQuestionId, takePhotoSenseId, modelId);
                AbortQuestionCallback = SendEndTrack;
                FinishQuestionCallback = SendEndTrack2;
                Facade.ShowWindowAsync("PopupTakePhoto.Morton", new object[] { false });
            }
            else
            {
                HotLog.Info("No takephoto homework question in course " + courseId);
            }

            #endregion
        }

        /// <summary>
        /// Releases every cached AssetLoader whose key contains /&lt;mortonId&gt;/. With id 12, the
        /// fragment /12/ matches course/12/morton.json but not keys under course/123/, because the
        /// slashes mark where the number ends.
        /// </summary>
        public static void ForceDisposeAsset(int mortonId)
        {
            var kword = $"/{mortonId}/";
            OnDisposeAsset(kword, typeof(AssetLoader));
        }

        /// <summary>
        /// Downloads a unit's chapter bundles in two phases, and each phase retries on failure.
        /// Phase one fetches each chapter's server checklist, compares it with the local one and
        /// adds up the sizes of the files that differ. Phase two downloads those files, checks
        /// their hashes, writes them and the server checklist, merges the manifests, and then runs
        /// the 3D package downloader. Cancellation through unitUrlData.downloadCanceled is checked
        /// between files and inside request progress.
        /// </summary>
        public async void StartDownLoad(UnitItemMoton unitCfg)
        {
            if (_downloading)
            {
                return;
            }

            // force starts the stopwatch even when no Player exists during a download.
            Start_SW(true);

            // Download data for each arrangement from an earlier run is discarded, so both phases
            // below see this run's manifests.
            downloadFileDict.Clear();
            var totalSize = 0;

            unitCfg.detailInfo.downloadBytes = 0;
            List<ChapterUrlData> chapterUrlDataList = appProxy.unitUrlData.chapterUrlList;

            _appProxy.unitUrlData.downloadCanceled = false;
            _downloading = true;

            while (true)
            {
                try
                {
                    foreach (var c in chapterUrlDataList)
                    {
                        int arrangementID = c.arrangementID;
                        string chapterUrl = c.chapterUrl;
                        var d = GetDownloadData(arrangementID);
                        string checklistUrl = chapterUrl + "checklist";
                        UnityEngine.Debug.LogFormat("[CourseProxy] getmanifest {0}", checklistUrl);

                        using (var w = UnityWebRequest.Get(checklistUrl))
                        {
                            w.timeout = UpdateCheckTimeout;
                            w.certificateHandler = new AppWebRequestCert();
                            var netNotReachable = false;
                            // The progress callback aborts the request once the network becomes
                            // unreachable. After the await, the flag turns that abort into an
                            // exception, which the catch below handles like any other failure.
                            await w.SendWebRequest().AsTask(req => {
                                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                                {
                                    w.Abort();
                                    netNotReachable = true;
                                }
                            });
                            if (netNotReachable)
                            {
                                throw new Exception("NetworkReachability.NotReachable");
                            }
                            // The raw checklist bytes are copied and kept so that phase two can
                            // write the server checklist to disk once the files are in place.
                            var data = w.downloadHandler.data;
                            d.serverManifestBytes = new byte[data.Length];
                            Array.Copy(data, d.serverManifestBytes, data.Length);
                            d.serveManifest = new ResourceManifest(data);
                        }

                        ResourceManifest localManifest = null;
                        var checklistName = string.Format("course/{0}/checklist", arrangementID);
                        string fullPath = null;
                        // A local checklist counts only when it resolves to the persistent
                        // location. Without one, every bundle in the server manifest is
                        // downloaded.
                        if (ResourceModule.GetResourceFullPath(ResourceModule.BundlesPathRelative + checklistName, false, out fullPath) == ResourceModule.ResourceLocation.Persistent)
                        {
                            localManifest = ABLoader.LoadManifest(checklistName, false);
                        }

                        // 本地为空，全部下载
                        // 对比本地跟server，server文件都在本地是相同的跳过，不在本地的不同的下载
                        // 要本地不存在的文件，不同文件+目标文件列表
                        d.arrayDiff = localManifest == null ? d.serveManifest.bundles : ResourceManifest.GetDiffFiles(localManifest, d.serveManifest);
                        // A chapter with no differences adds nothing to the total, but phase two
                        // still merges its server manifest.
                        if (d.arrayDiff.Length == 0)
                        {
                            continue;
                        }

                        foreach (var updateFile in d.arrayDiff)
                        {
                            // totalSize is the int sum of the file sizes; for example, three files
                            // of 1,000, 2,500 and 500 bytes give 4,000.
                            totalSize += (int)updateFile.size;
                        }
                    }
                    break;
                }
                catch (Exception e)
                {
                    // A failure in phase one closes the wait dialog. Unless the download was
                    // cancelled, it reports the failure and asks the user what to do. If the low
                    // 16 bits of an IOException's HResult are 39 or 112, the disk-full message is
                    // shown; anything else shows the network message.
                    _downloading = false;
                    UIModule.CloseModalWait();
                    var message = e.ToString();
                    UnityEngine.Debug.Log("[CourseProxy] StartDownLoad exception: " + message);
                    if (!appProxy.unitUrlData.downloadCanceled)
                    {
                        var n = 0;
                        SendNotification("CMD_CHAPTER_DOWNLOAD_FAILD", unitCfg.unitId, message);
                        if (e is System.IO.IOException && (e.HResult & 0xFFFF) == 39 ||
                            e is System.IO.IOException && (e.HResult & 0xFFFF) == 112)
                        {
                            n = await UIModule.MsgBox("提示", "磁盘空间已满\n请清理磁盘后重试", MsgBoxType.Warning);
                        }
                        else
                        {
                            n = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.Warning, "networkError");
                        }
                        // A result of 0 cancels the download and asks for a retry through
                        // CMD_CHAPTER_DOWNLOAD_RETRY. Any other result waits 800 ms and runs phase
                        // one again from the first chapter.
                        if (n == 0)
                        {
                            appProxy.unitUrlData.downloadCanceled = true;
                            SendNotification("CMD_CHAPTER_DOWNLOAD_RETRY", unitCfg.unitId);
                            return;
                        }
                        // Retry
                        UIModule.ShowModalWait();
                        await FSTask.Delay(800);
                        UIModule.CloseModalWait();
                    }
                    // A cancellation set while the dialog was open also ends the method.
                    if (appProxy.unitUrlData.downloadCanceled) return;
                    continue;
                }
            }

            UIModule.CloseModalWait();
            if (_appProxy.unitUrlData.downloadCanceled)
            {
                _downloading = false;
                return;
            }
            // A positive total announces the package size here. When nothing differs, nothing is
            // announced here, and the 3D downloader may announce instead.
            if (totalSize > 0)
            {
                unitCfg.detailInfo.downloadBytes = totalSize;
                SendNotification("CMD_DOWNLOAD_COURSE_PACKAGE", unitCfg);
            }

            while (true)
            {
                try
                {
                    // downloadedBytes restarts at 0 on each attempt. A retry walks all chapters
                    // again from the first, using the diff lists from phase one, so files that
                    // were already written are fetched again.
                    var downloadedBytes = 0;
                    foreach (var c in chapterUrlDataList)
                    {
                        int arrangementID = c.arrangementID;
                        string chapterUrl = c.chapterUrl;
                        var d = GetDownloadData(arrangementID);
                        if ( d.arrayDiff.Length == 0)
                        {
                            ABLoader.Manifest.Merge(d.serveManifest);
                            continue;
                        }

                        string downloadPath = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative;
                        int di = 0;
                        while (di<d.arrayDiff.Length)
                        {
                            var updateFile = d.arrayDiff [di];
                            var fileHash = updateFile.name;
                            // The URL uses only the last path segment of the manifest name, while
                            // the disk path keeps the whole name. For example, course/12/abc.dat
                            // is fetched from chapterUrl + abc.dat and written to the persistent
                            // bundles folder under course/12/abc.dat.
                            fileHash = fileHash.Substring(fileHash.LastIndexOf("/") + 1);
                            var bundleUrl = chapterUrl + fileHash;
                            var fullPath = downloadPath + updateFile.name;

                            if (_appProxy.unitUrlData.downloadCanceled)
                            {
                                UnityEngine.Debug.Log("[CourseProxy] download canceld!");
                                _downloading = false;
                                return;
                            }

                            // 下载dat加密文件
                            bundleUrl = string.Format("{0}", bundleUrl);

                            UnityEngine.Debug.LogFormat("[CourseProxy] download ab {0}", bundleUrl);
                            using (UnityWebRequest w = UnityWebRequest.Get(bundleUrl))
                            {
                                w.timeout = UpdateCheckTimeout;
                                w.certificateHandler = new AppWebRequestCert();
                                var netNotReachable = false;
                                await w.SendWebRequest().AsTask(req =>
                                {
                                    // Progress counts the bytes of the file being fetched plus the
                                    // sizes of the files already written, measured against the
                                    // phase-one total.
                                    var downloadedBytesTemp = (int)req.downloadedBytes + downloadedBytes;
                                    SetDownloadProgress(downloadedBytesTemp, totalSize);
                                    if (_appProxy.unitUrlData.downloadCanceled)
                                    {
                                        w.Abort();
                                        UnityEngine.Debug.Log("CourseProxy download abort!");
                                    }
                                    if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                                    {
                                        w.Abort();
                                        netNotReachable = true;
                                    }
                                });
                                if (netNotReachable)
                                {
                                    throw new Exception("NetworkReachability.NotReachable");
                                }

                                if (_appProxy.unitUrlData.downloadCanceled)
                                {
                                    UnityEngine.Debug.Log("[CourseProxy] download canceld!");
                                    _downloading = false;
                                    return;
                                }

                                // 写入DataPath文件（.data,datalink）
                                var fileData = w.downloadHandler.data;
                                // An empty body, or a file without a hash, is written without
                                // checking. Any other hash mismatch throws and sends the attempt
                                // to the retry handling.
                                if (fileData.Length != 0 && !string.IsNullOrEmpty(updateFile.hash) && Utils.Hash_Bytes(fileData) != updateFile.hash)
                                {
                                    throw new Exception(string.Format("Download Error.invalid data. size={0}, hash={1}, {2}", fileData.Length, updateFile.hash, bundleUrl));
                                }

                                ResourceModule.WriteAllBytes(fullPath, fileData);
                                VeryFS.Framework.App.Log.Info(string.Format("Downloaded: {0}, byteSize:{1},updateFile.size={2}", bundleUrl, fileData.Length, updateFile.size));
                                // The manifest size is added, not the received length, so progress
                                // stays in step with a total computed from the same sizes.
                                downloadedBytes += (int)updateFile.size;
                                SetDownloadProgress(downloadedBytes, totalSize);
                            }
                            di++;
                        }

                        // The server checklist is written only after every file of the chapter has
                        // succeeded. An interrupted run therefore leaves the old local checklist
                        // in place, and the next run compares against it again.
                        var serverChecklistPath = downloadPath + string.Format("course/{0}/checklist", arrangementID);
                        ResourceModule.WriteAllBytes(serverChecklistPath, d.serverManifestBytes);
                        ABLoader.Manifest.Merge(d.serveManifest);
                    }
                    if (!_appProxy.unitUrlData.downloadCanceled)
                    {
                        UIModule.ShowModalWait();
                        // The 3D downloader runs after the bundles. Its first callback announces
                        // its size, and also announces the package itself when the bundle total
                        // was 0. Its progress callback cancels it once downloadCanceled is set.
                        CreationMortonUnitDownloader creationMortonDownloader = new CreationMortonUnitDownloader();
                        await creationMortonDownloader.StartDownload(_appProxy.unitUrlData, () => {
                            UIModule.CloseModalWait();
                            if (creationMortonDownloader.Size != 0)
                            {
                                if (totalSize == 0)
                                {
                                    unitCfg.detailInfo.downloadBytes = (int)creationMortonDownloader.Size;
                                    SendNotification("CMD_DOWNLOAD_COURSE_PACKAGE", unitCfg);
                                }

                                SendNotification("CMD_CHAPTER_NEWDOWNLOAD_INFO", new object[]
                                {
                                    (int)creationMortonDownloader.Size,
                                    "下载3D课包资源，请耐心等待......"
                                });
                            }
                        }, (size, message) => {
                            if (_appProxy.unitUrlData.downloadCanceled)
                            {
                                creationMortonDownloader.Cancel();
                                _downloading = false;
                            }
                            else
                            {
                                SetDownloadProgress((int)size, (int)creationMortonDownloader.Size);
                            }
                        });
                        
                    }

                    _downloading = false;
                    break;
                }
                catch (Exception e)
                {
                    // Phase two failures are handled the same way as phase one. A result of 0
                    // leaves the loop with break, and the completion notice at the end is skipped
                    // because the cancel flag is now set.
                    UnityEngine.Debug.LogFormat("[CourseProxy] download package exception : {0}", e.ToString());
                    _downloading = false;
                    UIModule.CloseModalWait();
                    UIMsgBox.WindowInstance?.HideImmediately();
                    await FSTask.Delay(10);
                    // hit error
                    if (!_appProxy.unitUrlData.downloadCanceled)
                    {
                        var n = 0;
                        SendNotification("CMD_CHAPTER_DOWNLOAD_FAILD", unitCfg.unitId, e.ToString());
                        if (e is System.IO.IOException && (e.HResult & 0xFFFF) == 39 ||
                            e is System.IO.IOException && (e.HResult & 0xFFFF) == 112)
                        {
                            n = await UIModule.MsgBox("提示", "磁盘空间已满\n请清理磁盘后重试", MsgBoxType.Warning);
                        }
                        else
                        {
                            n = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.Warning, "networkError");
                        }
                        if (n == 0)
                        {
                            appProxy.unitUrlData.downloadCanceled = true;
                            SendNotification("CMD_CHAPTER_DOWNLOAD_RETRY", unitCfg.unitId);
                            break;
                        }
                        // Retry
                        UIModule.ShowModalWait();
                        await FSTask.Delay(800);
                        UIModule.CloseModalWait();
                    }
                    continue;
                }
            }

            // A run that completed without being cancelled announces the unit again, with
            // downloadBytes set to 0.
            _downloading = false;            
            if (appProxy.unitUrlData.downloadCanceled == false)
            {
                unitCfg.detailInfo.downloadBytes = 0;
                SendNotification("CMD_DOWNLOAD_COURSE_PACKAGE", unitCfg);
            }
            
        }

        #region 下载相关
        /// <summary>
        /// Manifests and diff lists of the current download for each arrangement: phase one fills
        /// them and phase two reads them.
        /// </summary>
        private Dictionary<int, DownloadData> downloadFileDict = new Dictionary<int, DownloadData>();
        public class DownloadData
        {
            public byte[] serverManifestBytes = null;
            public ResourceManifest serveManifest = null;
            public ResourceManifestFile[] arrayDiff = null;
        }
        /// <summary>
        /// Returns the entry for the id, creating and storing an empty one the first time the id is
        /// seen.
        /// </summary>
        private DownloadData GetDownloadData(int courseId)
        {
            DownloadData d = null;
            var ok = downloadFileDict.TryGetValue(courseId, out d);
            if (!ok)
            {
                d = new DownloadData();
                downloadFileDict.Add(courseId, d);
            }
            return d;
        }
        /// <summary>
        /// Progress notification that carries the downloaded byte count, and the total as a string.
        /// </summary>
        private void SetDownloadProgress(int downloadedBytes, int totalSize)
        {
            SendNotification("CMD_CHAPTER_DOWNLOAD_PROGRESS", downloadedBytes, totalSize.ToString());
        }
        #endregion

        /// <summary>
        /// Fire-and-forget wrapper: the result of the check arrives as EVENT_CHECK_UPLOAD_HOMEWORK,
        /// not as a return value.
        /// </summary>
        public void CheckUploadHomework(int homeworkId, string lastAnswer)
        {
            CheckUploadHomeworkAsync(homeworkId, lastAnswer);
        }

        /// <summary>
        /// Waits two seconds, fetches the homework, and reports true when a new upload is visible.
        /// The stored answer is a JSON object whose data field is itself a JSON string holding an
        /// array, and the first element of that array is compared. With homeworkId 0, any item with
        /// an id above 0 counts. With homeworkId 42, the item must be 42 and its answer must differ
        /// from lastAnswer. A parse failure leaves the new answer empty.
        /// </summary>
        private async void CheckUploadHomeworkAsync(int homeworkId, string lastAnswer)
        {
            Start_SW();
            await FSTask.Delay(2000);
            var h = await GetHomeworkStatus();
            Stop_SW();

            var newhomeworkId = 0;
            var newanswer = "";
            if (h != null)
            {
                if (h.homeworkItems != null && h.homeworkItems.Count > 0)
                {
                    if ((homeworkId == 0 && h.homeworkItems[0].homeworkId > 0) || (homeworkId > 0 && h.homeworkItems[0].homeworkId == homeworkId))
                    {
                        newhomeworkId = h.homeworkItems[0].homeworkId;
                        var answerString = h.homeworkItems[0].userAnswer;
                        try
                        {
                            var outterData = JsonMapper.ToObject(answerString);
                            var answerData = JsonMapper.ToObject((string)outterData["data"]);
                            newanswer = (string)answerData[0];
                        }
                        catch
                        {
                            UnityEngine.Debug.Log("Parse answer error: " + answerString);
                        }
                    }
                }
            }

            if ((homeworkId == 0 && newhomeworkId > 0) || (homeworkId > 0 && newhomeworkId == homeworkId && lastAnswer != newanswer))
            {
                SendNotification(EVENT_CHECK_UPLOAD_HOMEWORK, true);
            }
            else
            {
                SendNotification(EVENT_CHECK_UPLOAD_HOMEWORK, false);
            }
        }

        /// <summary>
        /// Fills in the shared course, unit, chapter and node properties from the learning proxy.
        /// It then adds the node path, the three session ids from AppProxy, and the fixed event
        /// type.
        /// </summary>
        public void FillCommonLearningProperties(Dictionary<string, object> properties)
        {
            AppProxy apProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            LearningProxy.FillCourseCommonProperties(properties);
            LearningProxy.FillMortonUnitCommonProperties(properties);
            LearningProxy.FillMortonChapterCommonProperties(properties);
            LearningProxy.FillMortonNodeCommonProperties(properties);
            properties["refer_node_url"] = LearningProxy.ReferNodeUrl;
            properties["node_path"] = LearningProxy.NodePath;
            properties["node_session_id"] = apProxy.nodeSessionId;
            properties["chapter_session_id"] = apProxy.chapterSessionId;
            properties["unit_session_id"] = apProxy.unitSessionId;
            properties["event_type"] = "LEARNING_CONTENT";
        }

        /// <summary>
        /// Unit and chapter context for tracking. Arrangement details appear only when the chapter
        /// has an arrangement id above 0. Scene details appear only when a scene is active and
        /// isInnerScene is true; they read Player.Course, so they need a running player. scene_id
        /// is a number in testing and a string otherwise.
        /// </summary>
        public void FillCommonLearningTrackProperties(Dictionary<string, object> properties, MortonUnitChapter chapterInfo, bool isInnerScene = true)
        {
            properties["unit_id"] = LearningProxy.UnitId;
            properties["chapter_id"] = CurChapterId;
            properties["session"] = CurChapterSessionKey;
            properties["subject_id"] = appProxy.GetLearningSubjectId();
            if (appProxy.GetLearningUnit() != null)
            {
                properties["unit_type"] = appProxy.GetLearningUnit().unitType;
                properties["unit_content_type"] = appProxy.GetLearningUnit().unitContentType;
            }
            if (chapterInfo != null)
            {
                properties["chapter_type"] = chapterInfo.itemType.ToString();
                if (chapterInfo.arrangementId > 0)
                {
                    properties["arrangement_id"] = chapterInfo.arrangementId;
                    if (LearningProxy.CurrentSceneId > 0 && isInnerScene)
                    {
                        properties["class_id"] = LearningProxy.ClassId.ToString();
                        properties["node_id"] = LearningProxy.CurrentNodeId.ToString();
                        properties["scene_id"] = WebAPI.IsTesting ? (object)LearningProxy.CurrentSceneId : LearningProxy.CurrentSceneId.ToString();
                        properties["scene_type"] = Player.Course.CurrentNode.scene.pageType.ToString();
                    }
                }
            }
            else
            {
                properties["chapter_type"] = "null";
            }
        }

        /// <summary>
        /// JSON form of the same context. Here the node and scene ids stay numbers, and there are
        /// no subject, unit-type or class fields.
        /// </summary>
        public JsonData FillCommonLearningTrackJsonData(MortonUnitChapter chapterInfo, bool isInnerScene = true)
        {
            JsonData data = new JsonData();
            data["unit_id"] = LearningProxy.UnitId;
            data["chapter_id"] = CurChapterId;
            data["session"] = CurChapterSessionKey;
            if (chapterInfo != null)
            {
                data["chapter_type"] = chapterInfo.itemType.ToString();
                if (chapterInfo.arrangementId > 0)
                {
                    data["arrangement_id"] = chapterInfo.arrangementId;
                    if (LearningProxy.CurrentSceneId > 0 && isInnerScene)
                    {
                        data["node_id"] = LearningProxy.CurrentNodeId;
                        data["scene_id"] = LearningProxy.CurrentSceneId;
                        data["scene_type"] = Player.Course.CurrentNode.scene.pageType.ToString();
                    }
                }
            }
            else
            {
                data["chapter_type"] = "null";
            }
            return data;
        }

        /// <summary>
        /// Reports a chapter End. costSec is seconds times 1000, so 90.5 study seconds give 90500.
        /// unlockTime is the unit's beginTime, or JSON null when the learning unit is missing.
        /// </summary>
        public void ChapterEnd(int chapterId, float studySeconds)
        {
            JsonData data = new JsonData();
            data["costSec"] = (int)(studySeconds * 1000);
            long? beginTime = appProxy.GetLearningUnit()?.beginTime;
            data["unlockTime"] = beginTime.HasValue ? (JsonData)beginTime.Value : null;
            var courseProxy = VeryFacade.Instance.RetrieveProxy(Name) as CourseProxy;
            courseProxy?.LearningProxy.ReportLearningEvent(
                EventBuilder.BuildEventJson(
                    EventBuilder.EventType.End,
                    EventBuilder.MortonObjectType.Chapter, chapterId,
                    EventBuilder.MortonObjectType.Unit, appProxy.GetLearningUnit().unitId,
                    data));
        }

        /// <summary>
        /// Routes an action reported by the player. Debug mode drops it. An action starting with
        /// u3d_track_ide_ goes only to WebAPI.TrackU3D. Listed actions go to the learning proxy
        /// with the current question's id and template name, or 0 and an empty name when no
        /// question is current. The hardware actions parse customParams as JSON and call their own
        /// trackers, using defaults for missing fields.
        /// </summary>
        public void TrackReportEvent(string action, string customParams)
        {
            if (IsDebug)
            {
                return;
            }
            if (action.StartsWith("u3d_track_ide_"))
            {
                WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData(action, customParams, 0));
                return;
            }

            bool reportToLearning;
            switch (action)
            {
                case "u3d_ide_load_success_time":
                case "paidcharacter_tab_show":
                case "paidcharacter_tab_click":
                case "paidcharacter_pay_click":
                case "paidcharacter_comfirm_click":
                case "s3_stage_play_click":
                case "coding_morton_scratch_voice_assistant_click":
                case "coding_morton_scratch_voice_play_success":
                    reportToLearning = true;
                    break;
                default:
                    reportToLearning = false;
                    break;
            }
            if (reportToLearning)
            {
                LearningProxy?.TrackReportEvent(action, customParams, CurQuestion?.id ?? 0, CurQuestion?.template?.name ?? "");
            }

            // These hardware actions are checked after the list above. None of them is in that
            // list, so each goes only to its own tracker.
            if (action == "coding_hardware_connect_button_click")
            {
                JsonData jd = JsonMapper.ToObject(customParams);
                LearningProxy?.TrackHardwareConnectButtonClickEvent(jd.ReadString("hardware_name", ""), jd.ReadString("hardware_version", ""));
            }
            else if (action == "coding_hardware_connect_result")
            {
                JsonData jd = JsonMapper.ToObject(customParams);
                LearningProxy?.TrackHardwareConnectResultEvent(jd.ReadString("hardware_name", ""), jd.ReadBool("success", false), jd.ReadString("connect_type", ""), jd.ReadInt("error_code", 0), jd.ReadInt("cost_time", 0), jd.ReadBool("is_auto", false), jd.ReadString("hardware_ide_mode", ""));
            }
            else if (action == "coding_hardware_download_button_click")
            {
                JsonData jd = JsonMapper.ToObject(customParams);
                LearningProxy?.TrackHardwareDownloadClickEvent(jd.ReadString("hardware_name", ""), jd.ReadString("hardware_version", ""), "local", "connect_client");
            }
            else if (action == "coding_hardware_connect_start")
            {
                JsonData jd = JsonMapper.ToObject(customParams);
                LearningProxy?.TrackHardwareConnectStartEvent(jd.ReadString("hardware_name", ""), jd.ReadString("hardware_version", ""), jd.ReadBool("is_auto", false), jd.ReadString("hardware_ide_mode", ""));
            }
        }

        /// <summary>
        /// Shows the unit-finish popup and returns true only when the popup returns 1. A report URL
        /// is built for a few subject ids and passed as the popup's only argument. The URL is left
        /// out for certain unit types, for creative-space, extension-class or category-2 units with
        /// learningReportType 0, and for live public classes. Gold-reward units get the highlight
        /// popup, and the others choose between the plain and practice variants.
        /// </summary>
        private async FSTask<bool> ShowUnitFinish()
        {
            var luData = _appProxy.GetLearningUnit();
            var classId = luData.classId;
            var subjectId = luData.subjectId;
            var unitId = luData.unitId;
            var templateId = luData.templateId;
            var userId = _appProxy.UserId;
            var urlend = WebAPI.IsTesting ? WebAPI.UseT0 ? TESTING0_URL_KEY : TESTING1_URL_KEY : "";
            string finishHomeworkUrl = null;
            var unitContentSubjectIdTag = luData.unitContentSubjectIdTag;
            if (subjectId == 11)
            {
                finishHomeworkUrl = $"https://m.{urlend}school.example/fe-wx-pub/hardware/yzlk?reportUserId={userId}&subjectId={subjectId}&classId={classId}&unitId={unitId}&templateId={templateId}&enterway=qrcode&from=u3d-qrcode";
            }
            else if (subjectId == 17)
            {
                finishHomeworkUrl = $"https://m.{urlend}school.example/fe-wx-pub/learning-report/scratch?userId={userId}&subjectId={subjectId}&classId={classId}&unitId={unitId}&templateId={templateId}&enterway=qrcode&from=u3d-qrcode";
            }
            else if (subjectId == 19)
            {
                finishHomeworkUrl = $"https://m.{urlend}school.example/fe-wx-pub/learning-report/python?userId={userId}&subjectId={subjectId}&classId={classId}&unitId={unitId}&templateId={templateId}&enterway=qrcode&from=u3d-qrcode";
            }
            else if (subjectId == 21)
            {
                finishHomeworkUrl = $"https://m.{urlend}school.example/fe-wx-pub/learning-report/cpp?userId={userId}&subjectId={subjectId}&classId={classId}&unitId={unitId}&templateId={templateId}&enterway=qrcode&from=u3d-qrcode";
            }
            else if (subjectId == 22)
            {
                // Subject 22 builds a URL only when the content tag is something other than 0, 22
                // or 11.
                if (unitContentSubjectIdTag == 0 || unitContentSubjectIdTag == 22 || unitContentSubjectIdTag == 11)
                {
                    // 不展示
                }
                else
                {
                    finishHomeworkUrl = $"https://m.{urlend}school.example/fe-wx-pub/learning-report/aigc?userId={userId}&subjectId={subjectId}&classId={classId}&unitId={unitId}&templateId={templateId}&enterway=qrcode&from=u3d-qrcode&unitContentSubjectIdTag={unitContentSubjectIdTag}";
                }
            }

            // args stays empty unless a URL was built, and the checks below can empty it again.
            var args = new object[] { };
            if (!string.IsNullOrEmpty(finishHomeworkUrl))
            {
                args = new object[] { finishHomeworkUrl };
            }

            // 闯关页面跳转过来的不展示学习报告二维码
            if (luData.unitType == UnitTypeDefine.Parent || luData.unitType == (int)UnitTypeDefine.CePing || luData.unitType == 1)
            {
                args = new object[] { };
            }
            if ((luData.fromViewName == "CreativeSpace.Main" || luData.fromViewName == "ExtensionClass.Main" || luData.categoryId == 2) && luData.learningReportType == 0)
            {
                args = new object[] { };
            }

            LessonLevelUnitData lessonLevelUnitData = luData?.lessonLevelUnitData;
            if (lessonLevelUnitData?.unitInfo != null && lessonLevelUnitData.unitInfo.isLive)
            {
                if (lessonLevelUnitData.unitInfo.unitShowType == 1) // 公开课
                {
                    args = new object[] { };
                }
            }

            var ret = 0;
            var isGoldRewardUnit = false;
            var lessonProxy = Facade.RetrieveProxy(LessonProxy.Name) as LessonProxy;
            if (lessonLevelUnitData != null)
                isGoldRewardUnit = lessonProxy.IsGoldRewardUnit(lessonLevelUnitData);

            var practiceCharpters = luData.detailInfo?.GetPracticeChapters();
            var validPracticeChapters = lessonProxy.GetValidPracticeChapters(luData?.lessonLevelUnitData, practiceCharpters);

            if (!isGoldRewardUnit)
            {
                // Without valid practice chapters, the plain popup opens; otherwise the practice
                // variant opens. Both get the same args.
                if (validPracticeChapters == null || validPracticeChapters.Count == 0)
                {
                    ret = await Facade.ShowWindowAsync(HotViewName.PopupUnitFinish, args);
                }
                else
                {
                    ret = await Facade.ShowWindowAsync(HotViewName.PopupUnitFinishPractice, args);
                }
            }
            else
            {
                // Any exception while building the gold data or showing its popup is logged and
                // leaves ret at 0, so the method returns false.
                try
                {
                    var goldProxy = Facade.RetrieveProxy(GoldProxy.Name) as GoldProxy;
                    var unitFinishData = new UnitFinishData();
                    // The gold amount, highlight items and weekly reward are filled in only when
                    // gold display or highlights are on; otherwise only practiceDatas is set.
                    var showHightlight = goldProxy.model.ShowGoldWhenComplete || goldProxy.model.IsHighLightOpen;
                    if (showHightlight)
                    {
                        unitFinishData.goldNum = goldProxy.model.GetUnitFinishGoldAmount(luData.unitId);
                        unitFinishData.highLightItemDatas = goldProxy.model.GetHighLightItemDatas();
                        if (goldProxy.TryGetWeeklyFinishReward(lessonLevelUnitData, out var weeklyFinishCoin))
                        {
                            unitFinishData.weeklyFinishCoin = weeklyFinishCoin;
                        }
                    }
                    unitFinishData.practiceDatas = validPracticeChapters;
                    var jd = new LitJson.JsonData();
                    foreach (var highLightItemData in unitFinishData.highLightItemDatas)
                    {
                        jd.Add(highLightItemData.ToJsonString());
                    }
                    string jdStr = jd.ToJson();
                    GoldLog.Log("UnitFinish " + string.Format("goldNum-{0}, highlight-{1}", unitFinishData.goldNum, jdStr));

                    ret = await Facade.ShowWindowAsync(HotViewName.PopupUnitFinishHighLight, new object[] { unitFinishData });

                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("CourseProxy ShowUnitFinish " + e.Message);
                }
            }

            var isOpen = ret == 1;
            return isOpen;
        }

        /// <summary>
        /// 每一个Lesson见上报离开教室事件，app启动时上报给服务器一次，window关闭时上报一次。
        /// 播放unit是不上报
        /// </summary>
        /// <param name="finish"></param>
        /// <returns></returns>
        public async FSTask<int> CheckLeaveClassUnit(bool finish = false)
        {
            // Asks for a recommended unit and shows the leave-class popup, returning the popup's
            // result, or 0 when nothing is shown. It returns 0 in these cases: within an hour of a
            // manual dismissal, for units that are not formal courses, when the server gives no
            // unit, for subject 19 units that are not hardware projects, and when the unit's
            // subject is undefined.
            HotLog.LogTrack(CourseProxy.Name, "Begin CheckLeaveClassUnit");
            // 展示离开教室弹窗就存到本地，本地有缓存存一个小时就缓存下来的unitId不请求服务器
            string key = $"ClickRecommendCancel_{appProxy.UserId}";
            // The key, which is per user, holds the time of the last manual dismissal in seconds.
            // For example, a dismissal at 1,000 checked at 4,000 gives 3,000, which is under
            // 3,600, so the popup is skipped. A missing key reads as 0. GetNextRecommendedLesson
            // shares this key.
            long cacheTimestamp = long.Parse(PlayerPrefs.GetString(key, "0"));
            long now = TimeUtil.GetTimestampSecond();
            if (now - cacheTimestamp < 60 * 60)
            {
                return 0;
            }

            // 判断是否是主线课程包
            var luData = appProxy.GetLearningUnit();
            if (!SubjectsDefine.IsFormalCourse(luData.subjectId, luData.categoryId))
            {
                return 0;
            }

            var sd = SubjectsDefine.GetSubjectDefine(luData.subjectId);
            var leaveUnit = await appProxy.GetLeaveClassUnit(appProxy.UserId, luData.subjectId, luData.templateId, luData.categoryId, 
                luData.courseLevel,luData.sequence, true);
            try
            {
                if (leaveUnit == null || leaveUnit.unitId == 0) // 没有获取到unit
                {
                    return 0;
                }

                // 硬件课离开教室只显示python编程
                if (leaveUnit.subjectId == 19 && leaveUnit.unitContentType != "HARDWARE_PROJECT")
                {
                    return 0;
                }

                var nextUnitSubjectDefine = SubjectsDefine.GetSubjectDefine(leaveUnit.subjectId);
                if (nextUnitSubjectDefine == null)
                {
                    return 0;
                }

                var dt = TimeUtil.TimeStampSecondsToDateTime(leaveUnit.courseTime);
                // The unlock time is formatted with the localized date pattern that the popup
                // shows.
                var unlockString = dt.ToString("yyyy年MM月dd日 HH:mm 解锁");
                object[] args = { $"学科：{nextUnitSubjectDefine.name}", $"项目信息：L{leaveUnit.courseLevel}-{leaveUnit.unitName}", unlockString, leaveUnit.isUnlock, finish };
                var ret = await Facade.ShowWindowAsync("PopupLeaveClassRecommend.Main", args, false);
                // Accepting stores the unit as AppProxy.LocationUnit. Outside universal mode,
                // Shutdown treats that as a pending location and so picks no next chapter.
                if (ret == 1)
                {
                    LocationUnitData locationData = new LocationUnitData();
                    locationData.subjectId = leaveUnit.subjectId;
                    locationData.templateId = leaveUnit.templateId;
                    locationData.levelId = leaveUnit.courseId;
                    locationData.unitId = leaveUnit.unitId;
                    locationData.autoEnter = leaveUnit.isUnlock;
                    appProxy.LocationUnit = locationData;
                }

                // Only a manual close of the popup starts the one-hour quiet period; other results
                // leave the cache as it is.
                if (ret == 0)  // 人工关闭此界面才记录缓存
                {
                    if (PopupLeaveClassRecommendMediator.MannualHide)
                    {
                        PlayerPrefs.SetString(key, TimeUtil.GetTimestampSecond().ToString());
                        PlayerPrefs.Save();
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("[CourseProxy] CheckLeaveClassUnit exception: {0}", e.StackTrace);
                return 0;
            }

        }
        /// <summary>
        /// 每一个Lesson见上报离开教室事件，app启动时上报给服务器一次，window关闭时上报一次。
        /// 播放unit是不上报
        /// </summary>
        /// <param name="finish"></param>
        /// <returns></returns>
        public async FSTask<LeaveClassRecommendUnit> GetNextRecommendedLesson(bool finish = false)
        {
            // Runs the same checks as CheckLeaveClassUnit but returns the unit, with its subject
            // name filled in, instead of showing the popup. It returns null in a live course or
            // when any check fails. The subject 19 filter applies only when
            // AppProxy.IsFilterSoftPython returns true.
            if (VeryFS.Framework.App.AppModule.IsInLiveCourse)
            {
                return null;
            }
            HotLog.LogTrack(CourseProxy.Name, "Begin CheckNextLesson");
            // 展示离开教室弹窗就存到本地，本地有缓存存一个小时就缓存下来的unitId不请求服务器
            string key = $"ClickRecommendCancel_{appProxy.UserId}";
            long cacheTimestamp = long.Parse(PlayerPrefs.GetString(key, "0"));
            long now = TimeUtil.GetTimestampSecond();
            if (now - cacheTimestamp < 60 * 60)
            {
                return null;
            }

            // 判断是否是主线课程包
            var luData = appProxy.GetLearningUnit();
            if (!SubjectsDefine.IsFormalCourse(luData.subjectId, luData.categoryId))
            {
                return null;
            }

            var sd = SubjectsDefine.GetSubjectDefine(luData.subjectId);
            var leaveUnit = await appProxy.GetLeaveClassUnit(appProxy.UserId, luData.subjectId, luData.templateId, luData.categoryId, luData.courseLevel, luData.sequence, true);
            try
            {
                if (leaveUnit == null || leaveUnit.unitId == 0) // 没有获取到unit
                {
                    return null;
                }

                // 硬件课离开教室只显示python编程
                bool isSoftPython = await appProxy.IsFilterSoftPython();
                if (leaveUnit.subjectId == 19 && isSoftPython && leaveUnit.unitContentType != "HARDWARE_PROJECT")
                {
                    return null;
                }

                var nextUnitSubjectDefine = SubjectsDefine.GetSubjectDefine(leaveUnit.subjectId);
                if (nextUnitSubjectDefine == null)
                {
                    return null;
                }
                leaveUnit.subjectName = nextUnitSubjectDefine.name;
                return leaveUnit;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("[CourseProxy] GetNextRecommendedLesson exception: {0}", e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// Starts the stopwatch of the registered proxy. With force, only a registered proxy is
        /// needed. Otherwise a Player must exist and the player must not be in a share node, which
        /// leaves share-node time out of the count.
        /// </summary>
        public static void Start_SW(bool force = false)
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy(Name) as CourseProxy;
            if (force && courseProxy != null)
            {
                courseProxy.Wather?.Start();
                return;
            }
            if (courseProxy == null || courseProxy.Player == null)
            {
                return;
            }
            if (courseProxy.IsInShareNode())
            {
                return;
            }
            courseProxy.Wather?.Start();
        }

        /// <summary>
        /// Applies the same conditions as Start_SW before stopping the stopwatch.
        /// </summary>
        public static void Stop_SW(bool force = false)
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy(Name) as CourseProxy;
            if (force && courseProxy != null)
            {
                courseProxy.Wather.Stop();
                return;
            }
            if (courseProxy == null || courseProxy.Player == null)
            {
                return;
            }
            if (courseProxy.IsInShareNode())
            {
                return;
            }
            courseProxy.Wather.Stop();
        }

        /// <summary>
        /// Makes each matching cached loader release. Its reference count is set to 1 before
        /// Release, so the release does not depend on how many holders had counted it.
        /// </summary>
        private static void OnDisposeAsset(string kword, Type type)
        {
            var cacheDict = AbstractResourceLoader.GetTypeDict(type);
            var iter = cacheDict.GetEnumerator();
            while (iter.MoveNext())
            {
                var key = iter.Current.Key;
                if (!key.Contains(kword)) continue;
                var value = iter.Current.Value;
                value.SetRefCount(1);
                value.Release();
            }
        }

        /// <summary>
        /// Tells whether finishing an object ends its scene. This is true in either of two cases.
        /// First, a listen event watches the object's isComplete, isClose or isRight output, and
        /// that event's logic starts with senseOver. Second, reading the scene's auto commands from
        /// the end, this object's command is followed only by senseOver commands. With commands
        /// [obj 5, obj 7, senseOver], object 7 qualifies and object 5 does not, and an object whose
        /// command is the very last one ends the scan with false.
        /// </summary>
        static bool IsSceneEndObject(SceneObject so)
        {
            Scene scene = so.scene;
            if (scene == null)
                return false;

            if (scene.listenEvents != null)
            {
                foreach (Scene.Event evt in scene.listenEvents)
                {
                    if (evt == null || evt.listenVars == null)
                    {
                        continue;
                    }

                    // Output variable names follow the pattern var_out_<type>_<id>_<suffix>, so an
                    // object of type T with id 12 matches var_out_T_12_isComplete.
                    if (evt.listenVars.Any(v => v == $"var_out_{so.type}_{so.id}_isComplete" || v == $"var_out_{so.type}_{so.id}_isClose" || v == $"var_out_{so.type}_{so.id}_isRight") && ExecStartsWithSenseOver(evt.execLogic))
                        return true;
                }
            }

            // Commands are scanned from the last one backwards, and trailing senseOver commands
            // are skipped so that the object's own command is found.
            var commands = scene.autoExecLogic?.commands;
            if (commands == null)
                return false;
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                var system = commands[i] as SystemCommand;
                if (system != null && system.funcKey == "senseOver")
                    continue;

                var objectCommand = commands[i] as ObjectCommand;
                if (objectCommand != null && objectCommand.objectId == so.id)
                {
                    if (i + 1 >= commands.Count)
                        break;

                    var endSenseOnly = true;
                    for (int j = i + 1; j < commands.Count; j++)
                    {
                        var sys = commands[j] as SystemCommand;
                        if (sys == null || sys.funcKey != "senseOver")
                        {
                            endSenseOnly = false;
                            break;
                        }
                    }

                    if (endSenseOnly)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the command is senseOver, or, for a group, when its first non-null command
        /// starts with senseOver, checked recursively. An empty group gives false.
        /// </summary>
        static bool ExecStartsWithSenseOver(SceneCommand cmd)
        {
            var system = cmd as SystemCommand;
            if (system != null)
                return system.funcKey == "senseOver";

            var group = cmd as GroupCommand;
            if (group != null && group.commands != null)
            {
                foreach (var c in group.commands)
                {
                    if (c == null)
                        continue;
                    return ExecStartsWithSenseOver(c);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the current node's name, or the placeholder 无 when there is no node id above 0
        /// or no matching node.
        /// </summary>
        public string GetCurrnetNodeName()
        {
            if (_learningProxy==null ||_learningProxy.CurrentNodeId <= 0)
            {
                return "无";
            }
            var node = Player?.Course?.GetNodeById(_learningProxy.CurrentNodeId);
            if(node==null)
            {
                return "无";
            }
            return node.nodeName;
        }

        /// <summary>
        /// Ends a scene: announces EVENT_END_SCENE, clears the offline jump readiness, and records
        /// the scene's node as completed with a millisecond timestamp. When that node is the one
        /// that last triggered an unlock, the marker is reset to -1 and the node's variables are
        /// reported through RuleProxy.
        /// </summary>
        public void EndScene(int sceneId)
        {
            Facade.SendNotification(CourseProxy.EVENT_END_SCENE, sceneId);
            if (AppDefines.IsOfflineVersion)
            {
                LearningProxy.offlineClassData.IsJumpNodeReady = false;
            }
            var node = Player.Course.GetNodeBySceneId(sceneId);
            LearningProxy.ChapterLearningProcess.CompleteNode(node.id, TimeUtil.GetTimestampMillisecond());
            // 播放剧情时，通过else->end判定为过了判定节点，此时需要关闭
            // 针对item类型判断的情况，其他情况需要在列表里刷新
            if (Player.LastUnlockTriggerNodeId == node.id)
            {
                Player.LastUnlockTriggerNodeId = -1;
                var ruleProxy = Facade.RetrieveProxy(RuleProxy.Name) as RuleProxy;
                ruleProxy?.TryReportNodeVars(node.id);
            }
        }

        public bool IsInShareNode()
        {
            return Player?.IsInShareNode() ?? false;
        }

        public bool IsCourseNodePassed(int nodeId)
        {
            return Player?.Course.IsCourseNodePassed(nodeId) ?? false;
        }

        /// <summary>
        /// A node counts as passed either by course order or by the chapter's completion record.
        /// Once the course is completed, only the record counts. For example, order true and record
        /// false give true normally, but false after completion.
        /// </summary>
        public bool IsCurrentNodePassed()
        {
            var nodeId = LearningProxy.CurrentNodeId;
            var nodePassedByOrder = IsCourseNodePassed(nodeId);
            var nodePassedDynamic = LearningProxy.ChapterLearningProcess.IsCourseNodeCompleted(nodeId);
            var passed = nodePassedByOrder || nodePassedDynamic;
            if (LearningProxy.CourseCompleted) //分支节点有可能使用了otherUnit的变量，导致有些时候CourseCompleted已经为true了
            {
                passed = nodePassedDynamic;
            }
            UnityEngine.Debug.Log($"nodePassed: {nodeId} {nodePassedByOrder} {nodePassedDynamic}, final: {passed}");
            return passed;
        }

        /// <summary>
        /// Page name for tracking: the edit-homework label when the current template edits
        /// homework, and the in-class label otherwise.
        /// </summary>
        public string GetTrackPageName()
        {
            if (CurQuestion != null && CurQuestion.template != null && CurQuestion.template.editHomework)
            {
                return "我的作业";
            }
            return "课中";
        }

        //发送全屏截图及Ui快照跨模块
        public async FSTask CheckCaptureScreenShot(bool force = false, bool checkActionObject = false)
        {
            // Takes a global screenshot at most once per node, and only at end nodes. An unforced
            // call returns when transitions are supported, and the node captured last time is
            // skipped. A capture needs an end node plus one of these: a pending daily reward, a
            // gold-reward unit, or an active weekly content quest. With checkActionObject, the
            // end-node flag is checked again against the current action object. Errors are logged
            // and swallowed.
            try
            {
                if (!force && AVGStage.Instance.SupportTransition)
                {
                    //云课堂不支持Morton切换过渡，
                    //这里只是为了提前截屏用于抢救，所以Morton切换过渡时不截屏
                    return;
                }

                var courseProxy = Facade.RetrieveProxy(CourseProxy.Name) as CourseProxy;
                var lessonProxy = Facade.RetrieveProxy(LessonProxy.Name) as LessonProxy;
                var learningProxy = courseProxy.LearningProxy;
                if (lessonProxy.model.lastCaptureScreenNodeId == learningProxy.CurrentNodeId)
                    return;

                var luData = lessonProxy.model.learningUnit;
                if (luData == null || luData.lessonLevelUnitData == null)
                    return;

                var lessonUnitData = luData.lessonLevelUnitData.unitUser;
                var goldRewardData = lessonProxy.model.GetGoldRewardData(lessonUnitData.subjectId, lessonUnitData.classId, lessonUnitData.templateId, lessonUnitData.courseId, lessonUnitData.unitId);
                var challengeReward = goldRewardData?.GetReward(learningProxy.ChapterId);

                var willShowDayTimes = challengeReward != null && challengeReward.isHit && !challengeReward.isReceived;
                var isGoldRewardUnit = lessonProxy.IsGoldRewardUnit(luData.lessonLevelUnitData);
                var isWeeklyQuestEnabled = courseProxy.appProxy.QuestManager.IsInWeeklyQuest(QuestContentType.ContentPath);
                var isEndNode = learningProxy.nodesLearnPercent.isEndNode;
                // For an examination, the matching calculus board of the current scene is tested;
                // for a scene object, the object itself is tested. Any other action object counts
                // as not ending the scene.
                if (checkActionObject && isEndNode && learningProxy.ActionObject != null)
                {
                    //一个节点有可能没有声明'isCalculusEnd'/'isEnd='等属性，此时要从scene的listenEvent里找
                    var ao = learningProxy.ActionObject;
                    var exam = ao as Examination;
                    if (exam != null)
                    {
                        var scene = courseProxy.Player?.Course?.currentScene;
                        var subject = scene?.Find<SoCalculusBoard>().FirstOrDefault(b => b.id == exam.SourceId);
                        isEndNode = subject != null && CourseProxy.IsSceneEndObject(subject);
                    }
                    else
                    {
                        var so = ao as SceneObject;
                        isEndNode = so != null && CourseProxy.IsSceneEndObject(so);
                    }
                }

                if (isEndNode && (willShowDayTimes || isGoldRewardUnit || isWeeklyQuestEnabled))
                {
                    await AVGStage.Instance.CaptureScreenShot(true, force); // 全局快照
                    // Stored so that the next call for the same node returns early.
                    lessonProxy.model.lastCaptureScreenNodeId = learningProxy.CurrentNodeId;
                }

            }
            catch (Exception)
            {
                Log.Info($"#### 节点快照截取失败");
                return;
            }
        }

        /// <summary>
        /// 确定是否弹出退出课堂的提示弹窗
        /// </summary>
        /// <returns></returns>
        public async FSTask<int> AskExitCourse()
        {
            // Shows the exit confirmation and returns its raw result, tracking 1 as continue_exit
            // and anything else as continue_learn. An unfinished gold-reward unit gets the gold
            // message, including the remaining weekly time while that window is open. Other units
            // get the generic localized prompt.
            LessonLevelUnitData data = appProxy.GetLearningUnit()?.lessonLevelUnitData;
            var lessonProxy = Facade.RetrieveProxy(LessonProxy.Name) as LessonProxy;

            var isGoldRewardUnit = lessonProxy.IsGoldRewardUnit(data, false);
            UniversalEventTrack.TrackCodingClassExitWindowShow(data);

            int exitRet = 0;
            if (isGoldRewardUnit && !data.unitProgress.IsFinished())
            {
                var gp = Facade.RetrieveProxy(GoldProxy.Name) as GoldProxy;
                var weeklyWindowEnabled = gp != null && gp.model.IsWeeklyFinishRewardOpen;
                string exitToString;
                if (weeklyWindowEnabled && data.IsWithinWeeklyFinishWindow())
                {
                    // The remaining milliseconds are formatted, then wrapped in the UI rich-text
                    // tags for image and colour.
                    var remain = Homepage.FormatWeeklyFinishRemain(data.WeeklyFinishRemainMs());
                    var remainImg = "[img]ui://QuestionGold/clock[/img]";
                    var remainColor = $"[color=#000000]{remain}内[/color]";
                    var gainColor = "[color=#000000]+100[/color]";
                    exitToString = $"{remainImg}{remainColor}完成课程，还能多得[img]ui://QuestionGold/gold_26x26[/img]{gainColor}\n确定退出吗?";
                }
                else
                {
                    exitToString = $"{"还有更多金币"}[img]ui://QuestionGold/gold_26x26[/img]{"待领取"}\n{"确定退出吗？"}";
                }
                exitRet = await UIUtil.MsgBox("MsgBoxStyle3.Common", "温馨提示", exitToString, "确定退出", "返回课程", MsgBoxType.Warning, null, "exit");
            }
            else
            {
                exitRet = await UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"), MsgBoxType.Warning, "quitCourse", "exit");
            }
            var result = exitRet == 1 ? "continue_exit" : "continue_learn";
            UniversalEventTrack.TrackCodingClassExitWindowClick(data, result);
            return exitRet;
        }

        //据此以判断Morton内是否要隐藏云课堂界面,存在分支互动的场景，应该以节点为准是否显示交互，而需要定制化兼容其他的场景需要被隐藏，倘若以每个场景为准需要兼容的场景过多
        public bool BuildSceneIMShow(bool outer)
        {
            // When the current scene has a valid IM flag, the result is outer AND that flag, so a
            // scene can hide what the outer state shows but cannot show what it hides. For
            // example, outer true with the flag false gives false, and outer false gives false
            // either way. Without a valid flag, outer passes through unchanged.
            if (Player != null && Player.Course != null && Player.Course.currentScene != null && Player.Course.currentScene.enableIMShow.isValid)
            {
                //视频场景标记是否显示交互的字段不走继承父节点情况
                //比如视频内标记不显示交互，但是外部首先显示交互（目前如此）
                return outer && Player.Course.currentScene.enableIMShow.value;
            }
            return outer;
        }

        //逻辑：lockScreenData.LockScreen，CourseProxy.BuildSceneIMShow()，to OutClass.Main. 
        //与Morton交互之间的判断必须严丝合缝，尽量精简优化交互的条件判断

        //嵌套了多层的Morton节点互动判断会存在隙缝导致判断的不准确性，所以这条API使用于编辑模式和IDE模式的判断
        public bool BuildSceneIMShow()
        {
            // Uses the scene flag alone and ignores any outer state; the result is false when the
            // scene or its valid flag is missing.
            if (Player != null && Player.Course != null && Player.Course.currentScene != null && Player.Course.currentScene.enableIMShow.isValid)
            {
                return Player.Course.currentScene.enableIMShow.value;
            }
            return false;
        }
        
        public void VisitOtherUnits(int curUnitId, List<OtherUnitVarDef> otherUnitVars)
        {
            if (Player == null)
            {
                return;
            }
            // Collects listener variables that refer to other units. Names containing the
            // server-calculation or learning-duration markers are skipped. Names starting with
            // var_out_live_Unit are parsed; the current unit is skipped, and an id above 0 is
            // added together with the name and the live flag. A parse that gives an id of 0 or
            // less is logged.
            Player.Course.VisitListeners((x) =>
            {
                if (x.Contains("ServerCalCul") || x.Contains("effectiveLearningDurationPercentCalculBoard") || x.Contains("effectiveLearningDurationPercentUnit"))
                {
                    return;
                }
                
                if (x.StartsWith("var_out_live_Unit"))
                {
                    int unitIdVal;
                    bool live;
                    if (!OtherUnitCourseVar.TryParseUnitVar(x, out unitIdVal, out live))
                    {
                        return;
                    }

                    if (unitIdVal == curUnitId)
                    {
                        return;
                    }

                    if (unitIdVal > 0)
                    {
                        var otherUnitVar = new OtherUnitVarDef
                        {
                            unitId = unitIdVal,
                            varName = x,
                            live = live
                        };
                        otherUnitVars.Add(otherUnitVar);
                    }
                    else
                    {
                        HotLog.Debug($"[MortonBranch]Parse unit variable {x} failed");
                    }
                }
            }, false);
        }
    

        /// <summary>What the units asked about depend on, their special branches and variables, by unit id (the answers' data).</summary>
        public readonly Dictionary<int, JsonData> UnitDependenceInfos = new Dictionary<int, JsonData>();
        public readonly Dictionary<int, JsonData> UnitSpecialBranchInfos = new Dictionary<int, JsonData>();
        public readonly Dictionary<int, JsonData> UnitVariableInfos = new Dictionary<int, JsonData>();

        /// <summary>How many learning events each other unit (module id) has.</summary>
        public readonly Dictionary<string, int> OtherUnitEventCounts = new Dictionary<string, int>();

        /// <summary>The resource files of the course being played (null: the whole package is here).</summary>
        public CourseFileList CourseFiles { get; set; }

        /// <summary>
        /// True when the node's resource files must still be fetched before it opens: only the
        /// needed files are loaded and the node's are not here yet.
        /// </summary>
        public bool IsNeedPrepareRes(MortonUnitNode node)
        {
            // True only when the course loads just the needed resources and the node's id is not
            // yet among the prepared ones. A null node or a null file list gives false.
            return node != null && CourseFiles != null && CourseFiles.LoadOnlyNeededRes && !CourseFiles.PreparedNodeIds.Contains(node.nodeId);
        }

        /// <summary>Loads the subject's templates (and, for a template id above 0, its levels) into the app's course data.</summary>
        public async FSTask GetTemplateConfig(long userId, int subjectId, int templateId)
        {
            // Passes 0 for the level id and the unit id.
            await appProxy.GetCourseInfo(subjectId, templateId, 0, 0);
        }

        /// <summary>Loads the template's levels (and, for a level id above 0, its units) into the app's course data.</summary>
        public async FSTask GetLevelConfig(long userId, int subjectId, int templateId, int levelId, bool forceRequest)
        {
            // Passes 0 for the unit id, along with the forceRequest flag.
            await appProxy.GetCourseInfo(subjectId, templateId, levelId, 0, forceRequest);
        }

        /// <summary>Asks the server whether the learner may enter the challenge course.</summary>
        public async FSTask<ChallengeCourseState> GetChallengeCourseState(long userId, int classId)
        {
            // ShowEntrance becomes 1 only when the request succeeded with errorCode 0 and
            // data.canEnter is true; otherwise the default state is returned.
            var state = new ChallengeCourseState();
            var webApi = WebAPI.Instance;
            await webApi.GetChallengeCourseState(userId);
            if (webApi.errorCode == 0 && webApi.requestedData != null && webApi.requestedData.ContainsKey("data"))
            {
                JsonData data = webApi.requestedData["data"];
                if (data != null && data.ContainsKey("canEnter") && (bool)data["canEnter"])
                {
                    state.ShowEntrance = 1;
                }
            }
            return state;
        }

        /// <summary>
        /// The app's course data (held by AppProxy); a fresh one, seeded with the defined
        /// subjects, when the app holds none yet.
        /// </summary>
        public FSTask<CourseData> GetCourseDataAsync()
        {
            // A new CourseData made here is not stored in AppProxy, so each call made while
            // AppProxy holds none returns a separate instance.
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            return FSTask.FromResult(appProxy?.CourseData ?? new CourseData());
        }
    }
}
