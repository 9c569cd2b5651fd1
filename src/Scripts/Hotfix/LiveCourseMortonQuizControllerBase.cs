/*
 * Moves a live-course view into and out of an embedded 3D quiz player, driven by PureMVC
 * notifications. Start notifications pass through a cooldown check and a state gate, then
 * OnStartQuiz plays a transition and calls EnableMortonCourse. EnableMortonCourse flips
 * isInMortonCourse, records the enter and exit timestamps, and enters or leaves the quiz. Stop
 * notifications wait out a cooldown, may capture the IDE screen, and fade the view back in.
 * OnQuizEnd then either waits on an answer upload behind a progress popup or reports the question
 * end and leaves. OnCreate must run first, because it fetches the proxies that every later method
 * reads, and every async path re-checks isLeaveLiveCourse after its awaits.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using SensorsAnalytics;
using UnityEngine;
using Time = UnityEngine.Time;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Subclasses supply logTag and may override the cooldown properties. The constructor callbacks
    /// let the owning view react to the quiz being shown or hidden, to IDE save results and to exit
    /// requests.
    /// </summary>
    public abstract class LiveCourseMortonQuizControllerBase : MediatorViewController
    {
        /// <summary>
        /// Returns true while an IDE save is still pending. EnableQuitLiveRoom refuses to leave
        /// while it does.
        /// </summary>
        public delegate bool boolCallBack();

        /// <summary>
        /// Every name here has a matching case in HandleNotification. A name left out of this list
        /// is never delivered to the controller.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_LIVE_COURSE_START_QUIZ",
            "EVT_LIVE_COURSE_STOP_QUIZ",
            "EVT_LIVE_COURSE_MORTON_SCENE_END",
            "EVENT_CHANGE_SCENE",
            "IDE_QUIT_FROM_ERR",
            "EVENT_MORTONG_SHUT_DOWN",
            "EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END",
            "EVENT_LIVE_ROOM_LEAVE",
            "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT_RESULT",
            "EVT_IDE_LOAD_SUCCESS",
            "EVT_LIVE_COURSE_QUIZ_TEST",
            "EVT_LIVE_COURSE_MORTON_QUIZ_EXIT_LIVE",
            "EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE",
        };

        /// <summary>
        /// False from OnRegister and true after OnRemove. Async paths read it after each await so
        /// that work begun before removal stops instead of touching the view or the quiz.
        /// </summary>
        public bool isLeaveLiveCourse;
        /// <summary>
        /// Consumed once by OnStartQuiz: when set, the quiz popup transition plays instead of a
        /// plain hint.
        /// </summary>
        protected bool showStartAnswerTrans;
        protected GObject mortonArea;

        protected AppProxy appProxy;
        protected CourseProxy courseProxy;
        /// <summary>
        /// Read by OnDelayCheckTimerFinished to decide whether to prompt a retry, and cleared
        /// together with the other wait flags.
        /// </summary>
        private bool waitRetryEnterQuiz;
        /// <summary>
        /// Set by OnQuizEnd on IDE nodes while the answer uploads. While it is set,
        /// TryEnterMortonCourse refuses new entries, EnableQuitLiveRoom asks for confirmation and
        /// further OnQuizEnd calls return at once. It is cleared by OnQuizEndSubmitFinish,
        /// EnableMortonCourse(false) or ClearMortonWaitStatus.
        /// </summary>
        private bool waitSubmitAnswerOnQuizEnd;
        private FSTimer delayCheckTimer;


        protected abstract string logTag { get; }

        /// <summary>
        /// Written by EnableMortonCourse, by the state-only fallback in OnStartQuiz and by
        /// OnEnterMortonScene.
        /// </summary>
        protected virtual bool isInMortonCourse { get; set; } = false;

        /// <summary>
        /// Cooldowns are in seconds and are compared against Time.realtimeSinceStartup differences.
        /// </summary>
        protected virtual float enterMortonIntervalTime { get => 10.0f; }

        protected virtual float enterMortonAfterLastEndIntervalTime { get => 5.0f; }

        protected virtual float stopMortonIntervalTime { get => 10.0f; }

        /// <summary>
        /// Both timestamps start at -100 so the first check never delays: at 3 s after startup, 3 -
        /// (-100) = 103 s, which is above every default cooldown.
        /// </summary>
        private float lastEnterMortonTime = -100f;
        private float lastExitMortonTime = -100f;

        /// <summary>
        /// Invoked with true when the quiz is shown and false when it is hidden; a null callback is
        /// skipped.
        /// </summary>
        protected System.Action<bool> enableMortonCourse;
        protected System.Action<LiveCourseIDESaveStatus> onIdeSaveResult;
        protected boolCallBack waitIDESaveRestult;
        protected System.Action mortonQuizExitLive;
        public LiveCourseMortonQuizControllerBase(GComponent view, VeryMediator mediator, System.Action<bool> enableMortonCourse, boolCallBack waitIDESaveRestult, System.Action<LiveCourseIDESaveStatus> onIdeSaveResult, System.Action mortonQuizExitLive)
            : base(view, mediator)
        {
            this.enableMortonCourse = enableMortonCourse;
            this.waitIDESaveRestult = waitIDESaveRestult;
            this.onIdeSaveResult = onIdeSaveResult;
            this.mortonQuizExitLive = mortonQuizExitLive;
        }

        public override void OnCreate()
        {
            // Each lookup uses `as`, so a proxy that is not registered leaves the field null.
            // Almost every other method reads these fields.
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            mortonArea = ViewComponent.GetChild("mortonArea");
        }

        public override void OnRegister(object[] args)
        {
            // Sizes the sub window to the root's current size and position for the live subject.
            MortonMultiWindowUtils.ResizeSubWindow(FairyGUI.GRoot.inst.size, FairyGUI.GRoot.inst.xy, appProxy.liveCourseSubjectId);
            isLeaveLiveCourse = false;
        }

        public override void OnRemove()
        {
            ClearViewStatus();
            ClearMortonWaitStatus();
            // Eye protection is re-initialized on removal only when its status is None.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.None)
            {
                EyeProtection.Instance.Init();
            }
            isLeaveLiveCourse = true;
        }


        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_LIVE_COURSE_QUIZ_TEST":
                    // The body is expected to be an object array, which LiveCourseQuizTestData
                    // unpacks.
                    OnLiveCourseQuizTest(new LiveCourseQuizTestData(notification.Body as object[]));
                    break;
                case "EVT_LIVE_COURSE_START_QUIZ":
                    Debug.Log($"{logTag} Try enter quiz on quiz start!");

                    // Makes the coming OnStartQuiz play the popup transition instead of a plain
                    // hint.
                    showStartAnswerTrans = true;
                    OnEneterQuizByIntervalCheck();
                    // The analytics event is sent only when the body is a CourseInfo whose
                    // business type is LiveWindow; entry is attempted either way.
                    if (notification.Body is CourseInfo courseInfo)
                    {
                        var tempType = courseInfo.businessType;
                        if (tempType == "LiveWindow")
                        {
                            var properties = appProxy.BuildLiveTrackProperties();
                            properties["fz_type"] = "LiveWindow";
                            SensorsDataAPI.Track("jr_fz_exercises", properties);
                        }
                    }
                    break;
                case "EVT_LIVE_COURSE_STOP_QUIZ":
                    Debug.Log($"{logTag} Quiz end stop quiz.");
                    var courseInfoEnd = notification.Body as CourseInfo;
                    OnStopQuizWithIntervalCheck(courseInfoEnd);
                    break;
                case "EVT_LIVE_COURSE_MORTON_SCENE_END":
                    // The body must be a boxed (int, int) tuple of start and end scene ids, or the
                    // cast throws. Scene ids map to node ids, with -2 when no node is found.
                    var scenes = ((int, int))(notification.Body);
                    var startSceneId = scenes.Item1;
                    var startNodeId = GetNodeIdBySceneId(startSceneId);
                    var endNodeId = GetNodeIdBySceneId(scenes.Item2);
                    Debug.Log($"{logTag} On morton scene end. {startNodeId} -> {endNodeId}.");

                    appProxy.currentQuizNode?.OnNodeEnd(startNodeId, endNodeId);

                    // A non-branch node commits when the ended scene is the live scene, its node
                    // is the current quiz node, or the quiz is showing. A branch node commits only
                    // when isCommit is set. For example, a branch node with isCommit false leaves
                    // commitQuiz false, so endNodeId is recorded as a branch entry instead.
                    var commitQuiz = !appProxy.currentQuizNode.isBranch &&
                                         (startSceneId == appProxy.liveCourseSceneId
                         || startNodeId == appProxy.currentQuizNodeId || isInMortonCourse);
                    if (appProxy.currentQuizNode.isBranch&& appProxy.currentQuizNode.isCommit ){
                        commitQuiz = true;
                    }
                    if (commitQuiz)
                    {
                        // The answer is marked as committed locally before the fade and the stop
                        // run.
                        var quizInfo = appProxy.GetLiveCourseNodeAnswer( startNodeId);
                        quizInfo.isLocalCommit = true;
                        Debug.Log($"{logTag} Commit stop quiz {startNodeId}");
                        OnQuizCommit();
                    }
                    else
                    {
                        appProxy.branchAnswerProgress?.AddEntryNode(endNodeId);
                    }
                    break;
                case "IDE_QUIT_FROM_ERR":
                    Debug.Log($"{logTag} IDE error stop quiz.");
                    // Load time is measured from the last entry timestamp. The first argument
                    // distinguishes a failed load here from the success case below.
                    appProxy.TrackLoadQuizDuration(false, Time.realtimeSinceStartup - lastEnterMortonTime, true);
                    OnStopQuiz();
                    break;
                case "EVT_IDE_LOAD_SUCCESS":
                    Debug.Log($"{logTag} IDE load success.");
                    appProxy.TrackLoadQuizDuration(true, Time.realtimeSinceStartup - lastEnterMortonTime, true);
                    break;
                case "EVENT_CHANGE_SCENE":
                    OnEnterMortonScene((int)notification.Body);
                    break;
                case "EVENT_MORTONG_SHUT_DOWN":
                    // After the player shuts down, the quiz is re-entered only while a live
                    // non-branch quiz is still running on a node other than the loaded one.
                    if (appProxy.isInLiveCourse && appProxy.isInQuizStatus && !appProxy.currentQuizNode.isBranch && appProxy.currentQuizNodeId != appProxy.liveCourseNodeId)
                    {
                        showStartAnswerTrans = true;
                        OnEneterQuizByIntervalCheck();
                    }
                    break;
                case "EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_END":
                    OnQuizEndSubmitFinish();
                    break;
                case "EVENT_LIVE_ROOM_LEAVE":
                    ClearMortonWaitStatus();
                    break;
                case "EVT_LIVE_COURSE_SAVE_IDE_BEFORE_QUIT_RESULT":
                    // The body is cast to LiveCourseIDESaveStatus and passed to the owner's
                    // callback.
                    onIdeSaveResult?.Invoke((LiveCourseIDESaveStatus)notification.Body);
                    break;
                case "EVT_LIVE_COURSE_MORTON_QUIZ_EXIT_LIVE":
                    mortonQuizExitLive?.Invoke();
                    break;
                case "EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE":
                    // The body must be a boxed bool; it directly sets the view's visibility.
                    var tempVisibility = (bool)notification.Body;
                    this.ViewComponent.visible = tempVisibility;
                    break;
            }
        }

        /// <summary>
        /// Resolves false, after a hint, while an IDE save is pending. While an end-of-quiz upload
        /// is pending it resolves true only if the user answers Yes. Otherwise it resolves true.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask<bool> EnableQuitLiveRoom()
        {
            if (waitIDESaveRestult?.Invoke() ?? false)
            {
                Facade.ShowHint("正在等待IDE保存结束");
                return false;
            }

            if(waitSubmitAnswerOnQuizEnd)
            {
                var answer = await UIModule.MsgBoxMultiMian("", "学习数据上传中，是否确认退出", MsgBoxType.YesNo);
                return answer == MsgBoxResult.Yes;
            }


            return true;
        }

        /// <summary>
        /// Enabling records lastEnterMortonTime and starts entry without awaiting it. Disabling
        /// records lastExitMortonTime, awaits leaving, resets the app status to LivingClass, and
        /// ends any pending upload wait by hiding its loading popup.
        /// </summary>
        protected async FSTask EnableMortonCourse(bool enable)
        {
            Debug.LogFormat("EnableMortonCourse {0}", enable);
            isInMortonCourse = enable;

            if (isInMortonCourse)
            {
                enableMortonCourse?.Invoke(true);
                lastEnterMortonTime = Time.realtimeSinceStartup;
                appProxy.EnterLiveCourseMortonQuiz(appProxy.isStudent);
            }
            else
            {
                enableMortonCourse?.Invoke(false);
                lastExitMortonTime = Time.realtimeSinceStartup;
                await appProxy.LeaveLiveCourseMortonQuiz();
                appProxy.Status = AppStatus.LivingClass;
                
                if(waitSubmitAnswerOnQuizEnd)
                {
                    waitSubmitAnswerOnQuizEnd = false;
                    Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING");
                }
            }
        }

        /// <summary>
        /// The delay is the larger of the remaining enter cooldown and the remaining after-exit
        /// cooldown. With the defaults, entering 4 s ago and exiting 2 s ago gives max(10 - 4, 5 -
        /// 2) = 6 s, so 6000 ms. Entering 50 s ago and exiting 1 s ago gives max(-40, 4) = 4 s.
        /// Being async void, callers do not wait, and TryEnterMortonCourse re-checks state after
        /// the delay.
        /// </summary>
        protected async void OnEneterQuizByIntervalCheck()
        {
            var durationSinceLastEnter = Time.realtimeSinceStartup - lastEnterMortonTime;
            var durationSinceLastExit = Time.realtimeSinceStartup - lastExitMortonTime;
            if (durationSinceLastEnter < enterMortonIntervalTime || durationSinceLastExit < enterMortonAfterLastEndIntervalTime)
            {
                var delayS = Mathf.Max(enterMortonIntervalTime - durationSinceLastEnter, enterMortonAfterLastEndIntervalTime - durationSinceLastExit);
                var delayMs = (int)(delayS * 1000f);
                Debug.Log($"{logTag} Delay enter quiz. delay time: {delayMs}. {durationSinceLastEnter} _ {durationSinceLastExit} now: {Time.realtimeSinceStartup}  lastEn: {lastEnterMortonTime}  cdEn: {enterMortonIntervalTime} lastEx: {lastExitMortonTime}  cdEx: {enterMortonAfterLastEndIntervalTime}");
                await FSTask.Delay(delayMs);

            }

            TryEnterMortonCourse();
        }

        /// <summary>
        /// Entry needs all of the following: the live course, quiz status, an uncommitted current
        /// quiz for this user, the player initialized and downloaded, no upload wait and no leave
        /// in progress. Otherwise it only logs.
        /// </summary>
        protected void TryEnterMortonCourse()
        {
            var commitedQuiz = appProxy.IsCommitQuiz(appProxy.currentQuizNodeId, appProxy.UserId);
            var ready = appProxy.isMortonInitialed && appProxy.isMortonDownloaded;
            if (appProxy.isInLiveCourse && appProxy.isInQuizStatus && !commitedQuiz && ready && !waitSubmitAnswerOnQuizEnd && !isLeaveLiveCourse)
            {
                OnStartQuiz();
                StartDelayCheck();
            }
            else
            {
                Debug.Log($"{logTag} Status error skip.  inlive: {appProxy.isInLiveCourse}. in quiz: {appProxy.isInQuizStatus}.  morton: {ready}. commit: {commitedQuiz}. node: {appProxy.liveCourseNodeId} -> {appProxy.currentQuizNodeId} isLeaving: {isLeaveLiveCourse}");
            }
        }

        protected void StartDelayCheck()
        {
        }

        /// <summary>
        /// True when no quiz is expected (not live, not in quiz status, or already committed), or
        /// when the player is loaded on that node. OnDelayCheckTimerFinished retries only when this
        /// is false.
        /// </summary>
        protected bool CheckMortonState(int quizId)
        {
            return !(appProxy.isInLiveCourse && appProxy.isInQuizStatus && !appProxy.IsCommitQuiz(quizId, appProxy.UserId))
                || (isInMortonCourse && quizId == appProxy.liveCourseNodeId && courseProxy.Player != null);
        }

        protected async void OnStartQuiz()
        {
            // Returns early when the player already shows the current quiz node, so repeated start
            // notifications do not reload it.
            if (isInMortonCourse && appProxy.currentQuizNodeId == appProxy.liveCourseNodeId && courseProxy.Player != null)
            {
                Debug.Log($"{logTag} Already in node. {appProxy.liveCourseNodeId} -> {appProxy.currentQuizNodeId}");
                return;
            }
            Debug.Log($"{logTag} 老师开启练习题，快来完成吧！nodeId: {appProxy.currentQuizNodeId}");
            if (showStartAnswerTrans)
            {
                showStartAnswerTrans = false;
                await OnEnterQuizFadeOut();
            }
            else
            {
                if (!isLeaveLiveCourse)
                {
                    Facade.ShowHint($"老师开启练习题，快来完成吧！", true);
                }
            }

            // Checked again because the fade above awaits, and the view may be removed during it.
            if (isLeaveLiveCourse)
            {
                Debug.Log($"{logTag} Abort enter quiz when leaving live course.");
                return;
            }

            if (isInMortonCourse)
            {
                Debug.Log($"{logTag} Renter quiz. {appProxy.liveCourseNodeId} -> {appProxy.currentQuizNodeId}");
                // Re-entry reloads only when the node changed: it leaves under a loading popup,
                // hides the popup, then enters the new node.
                if (appProxy.liveCourseNodeId != appProxy.currentQuizNodeId)
                {
                    if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                    Facade.SendNotificationImmediately("UI_LOADING_TEXT", "正在加载练习题...");
                    Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100d);
                    await EnableMortonCourse(false);
                    Facade.SendNotificationImmediately("EVT_HIDE_POPUP_LOADING");
                    await EnableMortonCourse(true);
                }
            }
            else
            {
                Debug.Log($"{logTag} Enter quiz. {appProxy.liveCourseNodeId} -> {appProxy.currentQuizNodeId}");
                // When the node matches and a player exists, the state is only flagged without
                // entering again, so the loaded player is reused.
                if (appProxy.liveCourseNodeId != appProxy.currentQuizNodeId || courseProxy.Player == null)
                {
                    await EnableMortonCourse(true);
                }
                else
                {
                    Debug.Log($"{logTag} Enable morton when state error.");
                    isInMortonCourse = true;
                    enableMortonCourse?.Invoke(true);
                }
            }
        }

        /// <summary>
        /// The stop delay is measured from the last entry time. A stop arriving 3 s after entry
        /// waits (10 - 3) s = 7000 ms, so the quiz stays up at least stopMortonIntervalTime after
        /// entry.
        /// </summary>
        protected async void OnStopQuizWithIntervalCheck(CourseInfo courseInfo)
        {
            if (courseInfo == null)
            {
                Debug.LogError($"{logTag} OnStopQuizWithIntervalCheck. courseInfo is null.");
                return;
            }

            var durationSinceLastStop = Time.realtimeSinceStartup - lastEnterMortonTime;
            if (durationSinceLastStop < stopMortonIntervalTime)
            {
                var delayMs = (int)((stopMortonIntervalTime - durationSinceLastStop) * 1000f);
                Debug.Log($"{logTag} Delay stop quiz. delay time: {delayMs}.  now: {Time.realtimeSinceStartup}  last: {lastEnterMortonTime}  cd: {stopMortonIntervalTime}");
                await FSTask.Delay(delayMs);
            }

            byte[] imageData = null;

            // A screenshot is taken only when the stopped node is an IDE checkpoint that is
            // currently loaded with a player present; otherwise imageData stays null.
            var curQuizNodeData = appProxy.GetLiveCourseNode(courseInfo.parentSourceId);
            if (curQuizNodeData != null && curQuizNodeData.checkpointEnumType == LiveCourseCheckpointType.IDE
                && appProxy.liveCourseNodeId == courseInfo.parentSourceId && courseProxy.Player != null)
            {
                imageData = await CaptureIDE();
            }

            await OnQuitQuizFadeIn(LiveCourseMortonQuizStatus.OutOfTime);
            OnQuizEnd(courseInfo.parentSourceId, imageData);
        }

        /// <summary>
        /// The submit fade runs fully before the quiz is left.
        /// </summary>
        protected async void OnQuizCommit()
        {
            await OnQuitQuizFadeIn(LiveCourseMortonQuizStatus.Submit);
            OnStopQuiz();
        }

        /// <summary>
        /// Does nothing when the quiz is not showing or the view is being removed.
        /// </summary>
        protected async void OnStopQuiz()
        {
            if (isInMortonCourse && !isLeaveLiveCourse)
            {
                await EnableMortonCourse(false);
            }
        }

        protected void OnQuizEnd(int quizNodeId, byte[] imageData)
        {
            // While an upload is pending, repeated quiz-end calls are ignored, so the upload
            // starts only once.
            if (!isInMortonCourse || waitSubmitAnswerOnQuizEnd || isLeaveLiveCourse)
            {
                return;
            }

            // The examination panel is looked up only for a non-empty checkpoint key and is told
            // its question has ended.
            var calcPanelById = string.IsNullOrEmpty(appProxy.liveCourseCheckpointKey) ? null: courseProxy?.Player?.GetExamination(appProxy.liveCourseCheckpointKey);
            calcPanelById?.LiveSetEndQuestion(true);
            var currentQuizNode = appProxy.GetLiveCourseNode(quizNodeId);
            // Same IDE condition as in OnStopQuizWithIntervalCheck. Only this branch waits on an
            // upload; the other branch leaves the quiz at once.
            if (currentQuizNode != null && currentQuizNode.checkpointEnumType == LiveCourseCheckpointType.IDE
                && appProxy.liveCourseNodeId == quizNodeId && courseProxy.Player != null)
            {
                waitSubmitAnswerOnQuizEnd = true;

                // A failed capture still uploads the answer, only without the screenshot.
                StartUploadIDEImg(imageData, quizNodeId);
            }
            else
            {
                // The question-end event is reported only when both a current question and its
                // panel exist.
                if (courseProxy?.CurQuestion != null && calcPanelById != null)
                {
                    Debug.LogFormat($"devtrace--- send cal question end when live quit");

                    courseProxy.LearningProxy.ReportLearningEvent(
                        Dravilix.Morton3D.Player.EventBuilder.BuildEventJson(
                            Dravilix.Morton3D.Player.EventBuilder.EventType.QuestionEnd,
                            Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.Question,
                            courseProxy.CurQuestion.id,
                            Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.CalculusBoard,
                            calcPanelById.SourceId,
                            courseProxy.CurQuestion.GetQuestionEndData()
                        ),
                        false,
                        null
                    );

                }

                // The player's current scene is flagged as ended by the teacher before the IDE
                // quits.
                Scene scene = courseProxy?.Player?.Course?.GetScene(courseProxy.Player.CurrentSceneId);
                if (scene != null)
                {
                    scene.SetIsOverFromTeacher(true);
                }

                Facade.SendNotificationImmediately("EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END");
                OnStopQuiz();
            }
        }

        /// <summary>
        /// Resolves null when the capture throws, after logging the error, so the caller still
        /// proceeds.
        /// </summary>
        protected async VeryFS.Utilities.Async.FSTask<byte[]> CaptureIDE()
        {
            byte[] bytes = null;
            try
            {
                bytes =
                    await MortonMultiWindowUtils.GetMortonScreenCaptureData(appProxy.isStudent);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CaptureScreenshotCommand ExecuteSendCaptureInClass {0}. {1}", e.Message,
                    e.StackTrace);
            }

            return bytes;
        }

        /// <summary>
        /// Shows a progress popup while waiting for the upload to end. Progress rises by 1 every
        /// 250 ms and the loop exits at 100, so the timeout is 100 steps, about 25 s. The loop
        /// stops early when the wait flag clears or the view is removed.
        /// </summary>
        protected async void StartUploadIDEImg(byte[] imageData, int quizNodeId)
        {
            var curQuizNodeData = appProxy.GetLiveCourseNode(quizNodeId);

            // The image may be null when the capture failed or was skipped.
            Facade.SendNotification("EVT_ON_QUIZ_END_UPLOAD_IDE_ANSWER_START", imageData);
            int length = imageData?.Length ?? -1;
            Debug.Log($"[Upload IDE Img] img data length: {length}");

            // Python IDE nodes capture the web view during the wait; each exit path below ends
            // that capture.
            if (curQuizNodeData.isPyIDE)
            {
                await UIUtil.BeginCaptureWebView(this, allowDuplicate: false, hideWebView: false);
            }

            if(!PopupLoadingMultiMainMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoadingMulti.MultiWindowMain", null, true);
            Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_UI_LOADING_TEXT", "老师已收题，正在同步学习数据，请稍等哦...");
            var progress = 0d;
            while (progress < 99.9)
            {
                await FSTask.Delay(250);
                progress++;
                Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_LOADING_PROGRESS", progress);

                // The flag clears when OnQuizEndSubmitFinish, EnableMortonCourse(false) or
                // ClearMortonWaitStatus runs, so the loop then exits early.
                if (!waitSubmitAnswerOnQuizEnd || isLeaveLiveCourse)
                {
                    if (curQuizNodeData.isPyIDE)
                    {
                        UIUtil.EndCaptureWebView(this);
                    }
                    Debug.Log($"{logTag} End quiz. skip uploading. waitSubmitAnswerOnQuizEnd: {waitSubmitAnswerOnQuizEnd} isLeaveLiveCourse：{isLeaveLiveCourse}");
                    Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING");
                    return;
                }
            }

            // On timeout the upload is treated as finished, so the quiz still ends.
            Debug.Log($"{logTag} End quiz. Submit answer timeout.");
            Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
            if (curQuizNodeData.isPyIDE)
            {
                UIUtil.EndCaptureWebView(this);
            }
            OnQuizEndSubmitFinish();
        }

        /// <summary>
        /// Outside the quiz, entering the current quiz node's scene only switches state on. Inside
        /// the quiz, an inconsistent state leaves the quiz; otherwise the new scene is recorded. A
        /// branch node accepts scenes of any node.
        /// </summary>
        protected void OnEnterMortonScene(int sceneId)
        {
            var nodeId = GetNodeIdBySceneId(sceneId);

            if (!isInMortonCourse)
            {
                if (nodeId == appProxy.currentQuizNodeId)
                {
                    Debug.Log($"{logTag} Enter morton scene. Change state only. {appProxy.isInLiveCourse} {appProxy.isInQuizStatus} {nodeId} -> {appProxy.currentQuizNodeId}");
                    isInMortonCourse = true;
                    appProxy?.SetCurScene(sceneId);
                    enableMortonCourse?.Invoke(true);
                    VeryFacade.Instance.SendNotification("EVT_MORTON_HIDE_TOP_BAR", true);
                }
            }
            else
            {
                if (!appProxy.isInLiveCourse || !appProxy.isInQuizStatus ||
                    (!appProxy.currentQuizNode.isBranch && nodeId != appProxy.currentQuizNodeId))
                {
                    Debug.LogError($"{logTag} Error state in morton scene. {appProxy.isInLiveCourse} {appProxy.isInQuizStatus} {nodeId} -> {appProxy.currentQuizNodeId}");
                    // Leaving here is started without awaiting its completion.
                    EnableMortonCourse(false);
                }
                else
                {
                    appProxy?.SetCurScene(sceneId);
                    VeryFacade.Instance.SendNotification("EVT_MORTON_HIDE_TOP_BAR", true);
                }
            }
        }

        protected void OnQuizEndSubmitFinish()
        {
            // Returns early when nothing is pending, so a late upload-end notification after a
            // timeout or leave does nothing.
            if (!waitSubmitAnswerOnQuizEnd || isLeaveLiveCourse)
            {
                return;
            }

            // The flag is cleared before OnStopQuiz, so EnableMortonCourse(false) skips its own
            // popup hide, and the popup is hidden once below.
            waitSubmitAnswerOnQuizEnd = false;
            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_QUIT_IDE_ON_QUIZ_END");
            OnStopQuiz();
            Facade.SendNotificationImmediately("EVT_UI_MULTI_MAIN_HIDE_POPUP_LOADING");
        }

        protected int GetNodeIdBySceneId(int sceneId)
        {
            // Returns -2 for non-positive scene ids, or when the player, course or node is
            // missing.
            return sceneId <= 0 ? -2 : courseProxy?.Player?.Course?.GetNodeBySceneId(sceneId)?.id ?? -2;
        }

        protected void ClearMortonWaitStatus()
        {
            waitSubmitAnswerOnQuizEnd = false;
            waitRetryEnterQuiz = false;
            // Cancels any pending delayed check so its callback cannot prompt after the wait state
            // is cleared.
            delayCheckTimer?.Cancel();
            delayCheckTimer = null;
        }

        /// <summary>
        /// Restores the view to fully opaque and visible, undoing the fade-out of
        /// OnEnterQuizFadeOut.
        /// </summary>
        protected void ClearViewStatus()
        {
            showStartAnswerTrans = false;
            ViewComponent.alpha = 1f;
            ViewComponent.visible = true;
        }

        /// <summary>
        /// Prompts a retry only when a retry is awaited, the quiz is expected but not loaded, and
        /// the view is not being removed. It then runs the entry gate again after the user
        /// confirms.
        /// </summary>
        private async void OnDelayCheckTimerFinished(bool completed)
        {
            delayCheckTimer = null;
            if (waitRetryEnterQuiz && !CheckMortonState(appProxy.currentQuizNodeId) && !isLeaveLiveCourse)
            {
                waitRetryEnterQuiz = false;
                Debug.Log($"{logTag} Retry enter course.  inlive: {appProxy.isInLiveCourse}. in quiz: {appProxy.isInQuizStatus}.  morton: {appProxy.isMortonDownloaded}.  node: {appProxy.liveCourseNodeId} -> {appProxy.currentQuizNodeId} player:{courseProxy.Player != null} appStatus: {appProxy.Status}");
                await UIUtil.MsgBox("MsgBoxStyle3.MultiWindowMain", "", "题目获取异常，请点击重试", "重试", boxType: MsgBoxType.Ok);
                Debug.Log($"{logTag} Start re-enter course.");
                TryEnterMortonCourse();
            }
        }

        /// <summary>
        /// Only a screenshot response is acted on; null teacher ids and urls become empty strings.
        /// Every test message is logged.
        /// </summary>
        private void OnLiveCourseQuizTest(LiveCourseQuizTestData testData)
        {
            if (testData == null)
                return;

            switch ((LiveDataInteractiveStatus)testData.type)
            {
                case LiveDataInteractiveStatus.ScreenshotResp:
                appProxy.SendStudentIdeCapture(testData.nodeId, testData.teacherId ?? "", testData.url ?? "", 0, "");
                break;
            }

            Debug.Log($"{logTag} [Quiz Test] type: {testData.type} nodeId: {testData.nodeId} userId: {testData.userId ?? ""} teacherId: {testData.teacherId ?? ""} url: {testData.url ?? ""}");
        }

        /// <summary>
        /// Opens the quiz popup, then hides this view after 2 s unless the view is being removed.
        /// </summary>
        private async FSTask OnEnterQuizFadeOut()
        {
            if (!isLeaveLiveCourse)
            {
                Facade.ShowWindowAsync("PopupLiveCourseQuiz.MultiWindowMain", null, false);
                await FSTask.Delay(2000);
                ViewComponent.visible = false;
            }
            
        }

        /// <summary>
        /// Reports the quiz state change, then makes this view visible again after 600 ms unless it
        /// is being removed.
        /// </summary>
        private async FSTask OnQuitQuizFadeIn(LiveCourseMortonQuizStatus status)
        {
            if (!isLeaveLiveCourse)
            {
                Facade.SendNotificationImmediately("EVT_LIVE_COURSE_QUIZ_STATE_CHANGE", (int)status);
                await FSTask.Delay(600);
                ViewComponent.visible = true;
            }
        }
    }
}
