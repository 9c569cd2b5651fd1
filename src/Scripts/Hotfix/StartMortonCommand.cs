/*
 * Starts a course lesson when its command fires. It rejects repeat starts, records the chosen
 * learning unit on the shared proxies and may prepare or download the course package. It then
 * loads the config, learning progress, sounds and scenes while it sends loading-progress
 * notifications, and ends on the stage view. Execute passes the notification body, a CommandParam,
 * to the async worker. The worker reads and writes state only through proxies it gets from the
 * facade. Each failure type has its own handler, which shows a message, ends the weekly study
 * quest and then quits, leaves the live course or goes back, depending on how the app was
 * launched. A finally block resets the entering flag and the start hook unless the call was a
 * repeat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using Scripts.Application;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A command that runs a single lesson start. All lasting state lives in the proxies, so the
    /// instance keeps no fields apart from the log tag.
    /// </summary>
    public class StartMortonCommand : VeryCommand
    {
        private const string TAG = "[StartMortonCommand]"; 
        /// <summary>
        /// The notification body for this command. The worker casts the body to this struct before
        /// its try block, so a body of any other type throws there, outside every handler below.
        /// </summary>
        public struct CommandParam
        {
            public int mortonId;
            public int parentId;
            public string parentType;
            /// <summary>
            /// Passed unchanged to CourseProxy.PrepareAsync, like parentType and unitFinished.
            /// </summary>
            public bool unlocked;
            public bool unitFinished;
            /// <summary>
            /// When true, the server learning-progress restore and the online class exit/enter are
            /// skipped, and an empty UnitLearningInfo is used instead.
            /// </summary>
            public bool isDebug;
            /// <summary>
            /// May be null. If it is, package preparation, the order-grade lookup, the offline jump
            /// request and gold reward records are all skipped.
            /// </summary>
            public UnitItemMoton unitCfg;
            /// <summary>
            /// When true, package preparation and the loading view are skipped, and a black
            /// full-screen cover is shown instead.
            /// </summary>
            public bool isAuto;
        }
        /// <summary>
        /// Does not wait for the worker. The command returns once the worker reaches its first
        /// await.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }
        private async void ExecuteAsync(INotification notification)
        {
            // This check sits before the try block, so returning here also skips the finally block
            // and changes no flags.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show)
            {
                return;
            }

            TimeUtil.ResetPaused();

            #region log devices
            Dravilix.Morton3D.Player.Config.DeviceVar.LogDevices();
            #endregion
            AppProxy appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            // Declared outside the try block so that every catch handler can dispose the cover if
            // it was created.
            GGraph blackGraph = null;
            // Declared outside the try block so the finally block can tell a rejected repeat
            // apart. A repeat must not clear the entering flag or the hook that belong to the
            // start already running.
            bool repeatEnter = false;
            CommandParam cmdParam = (CommandParam)notification.Body;
            try
            {
                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                var proxy = (Hotfix.Proxies.CourseProxy)Facade.RetrieveProxy("CourseProxy");
                // An optional hook is awaited behind a modal wait before anything else. The
                // finally block of a start that is not a repeat clears it.
                if (proxy.OnStartMorton != null)
                {
                    UIModule.ShowModalWait();
                    await proxy.OnStartMorton();
                    UIModule.CloseModalWait();
                }
                //repeat response...
                if ((lessonProxy.model.isEnteringMorton || proxy.IsInMorton) && !appProxy.isInLiveCourse)
                {
                    // A start counts as a repeat while another one is entering or the player is
                    // already in a lesson. During a live course the start goes ahead anyway.
                    HotLog.LogTrack(TAG, "repeat enter morton");
                    repeatEnter = true;
                    return;
                }

                Hotfix.Proxies.CourseProxy.Start_SW(false);

                // Stays LOADING until it is set to InClass near the end, or to Lobby by GoBack.
                appProxy.Status = AppStatus.LOADING;
                appProxy.ResetAdCampaign();

                var mortonId =  cmdParam.mortonId;
                var parentId =  cmdParam.parentId;
                var unlocked =  cmdParam.unlocked;
                var unitFinished =  cmdParam.unitFinished;
                var isDebug = cmdParam.isDebug;
                var parentType = cmdParam.parentType;
                proxy.IsDebug = isDebug;

                // Loading percentage sent to the loading view. It gains 10 after config, 10 after
                // learning progress and a share of the remainder over the online resources, and is
                // then set to 100.
                double progress = 0f;

                // Start time in milliseconds, taken before any loading is awaited.
                appProxy.sensorStartTime = TimeUtil.GetTimestampMillisecond();
                
                //课程进度处理
                appProxy.firstEnterCurScene = true;
                appProxy.LocationUnit = null;
                appProxy.RequestQuestionCount = 0;
                proxy.LearningProxy.examDistributeData = new ExamDistributeData();
                proxy.LearningProxy.offlineClassData = new OfflineClassData();
                lessonProxy.model.learningUnit = cmdParam.unitCfg;
                // Stays true until the finally block. While it is set, a second start returns
                // early as a repeat.
                lessonProxy.model.isEnteringMorton = true;
                var unitCfg = cmdParam.unitCfg;
                if (unitCfg != null)
                {
                    appProxy.SetLearningSubjectId(unitCfg.subjectId);
                    appProxy.SetLearningUnitId(unitCfg.unitId);
                    appProxy.SetLearningUnit(unitCfg);
                    appProxy.SetLearningUnitDetailItem(unitCfg.detailInfo);
                    
                }
                //学习目标神策埋点
                HotLog.LogTrack("StartMortonCommand" , "mortonId:" + cmdParam.mortonId.ToString(), "chapterId:" + cmdParam.parentId.ToString());
                
                
                IProxy scratch2DProxy = this.Facade.RetrieveProxy("Scratch2DProxy");
                Scratch2DProxy scrachProxy = scratch2DProxy as Scratch2DProxy;
                // The as-cast gives null if the proxy is missing or has another type, in which
                // case the chapter id is not recorded.
                if (scrachProxy != null)
                {
                    scrachProxy.CurrentLearningChapterId = cmdParam.parentId;
                }

                // Each link in the chain is null-checked. The result picks the code-loading popup
                // over the normal loading view and is passed to the gold checks.
                bool isFunnyCUnit = false;
                if (lessonProxy != null && lessonProxy.model != null && lessonProxy.model.learningUnit != null && lessonProxy.model.learningUnit.lessonLevelUnitData != null && lessonProxy.model.learningUnit.lessonLevelUnitData.isFunnyCUnit())
                {
                    isFunnyCUnit = true;
                }
                // Streaming needs all three: not in a live course, not a low-memory device, and
                // the player setting on. In a live course, for example, transitions are turned
                // off.
                var enableVideoStreaming = !appProxy.isInLiveCourse && !DeviceInfo.LowMemoryDevice && MortonPlayer.UseVideoStreaming;
                AVGStage.Instance.SupportTransition = enableVideoStreaming;

                proxy.IsAutoEnter = cmdParam.isAuto;
                if (!cmdParam.isAuto)
                {
                    Stopwatch sw = new Stopwatch();
                    if (cmdParam.unitCfg != null)
                    {
                        // Packages are prepared only for a normal course launch, or for a
                        // prepare-course launch marked as a preview task. Every other launch only
                        // checks for a JS code update.
                        bool needDownloadCourse = AppModule.LaunchArgument is NormalCourseArgument || (AppModule.LaunchArgument is PrepareCourseArgument arg && arg.data.IsPreviewTask);
                        if (needDownloadCourse)
                        {
                            var unitData = unitCfg.lessonLevelUnitData;
                            // The default is NeedDownload. If the same task is already running in
                            // the queue, that task is reused and the result stays NeedDownload, so
                            // the download path below waits on the running task.
                            CourseRequestTask.PrepareResult prepareResult = CourseRequestTask.PrepareResult.NeedDownload;
                            var courseTask = new CourseRequestTask(cmdParam.unitCfg);
                            if (CourseRequestTaskQueue.Instance.IsRunning(courseTask, out var task))
                            {
                                courseTask = task;
                            }
                            else
                            {
                                sw.Restart();
                                prepareResult = await courseTask.Prepare(true);
                                sw.Stop();
                                HotLog.LogTrack("[MessageCost]", "courseTask.Prepare()", sw.ElapsedMilliseconds.ToString());

                                // Thrown as ApplicationException, so the ApplicationException
                                // handler shows its text in a message box.
                                if (prepareResult == CourseRequestTask.PrepareResult.Failed)
                                {
                                    throw new ApplicationException("准备课包失败");
                                }
                            
                                if (prepareResult == CourseRequestTask.PrepareResult.NeedDownload)
                                {
                                    // 不需要等待task完成
                                    courseTask = CourseRequestTaskQueue.Instance.Add(courseTask);
                                }
                            }
                            
                            // NoDownload skips the JS check and the popup and goes straight to
                            // texture processing.
                            if (prepareResult != CourseRequestTask.PrepareResult.NoDownload)
                            {
                                UniversalEventTrack.TrackCodingLearningClassCardDownloadBegin(unitCfg);
                                
                                float downloadBeginTime = Time.time;
                                sw.Restart();
                                UIModule.ShowModalWait();
                                Debug.Log(" call PythonSoftUtil.CheckJsCodeUpdate() start");
                                await PythonSoftUtil.CheckJsCodeUpdate();
                                UIModule.CloseModalWait();
                                Debug.Log(" call PythonSoftUtil.CheckJsCodeUpdate() end");
                                sw.Stop();
                                HotLog.LogTrack("[MessageCost]", "CheckJsCodeUpdate", sw.ElapsedMilliseconds.ToString());

                                // The task status is read after the JS check. Failed or Error lets
                                // the lesson start without the package. Success needs nothing
                                // more. Any other status means the download is still running, so a
                                // loading popup is shown.
                                if (courseTask.status == RequestTask.Status.Failed || courseTask.status == RequestTask.Status.Error)
                                {
                                    // 网络异常，直接进
                                }
                                else if (courseTask.status == RequestTask.Status.Success)
                                {
                                    // nothing
                                }
                                else
                                {
                                    goldProxy?.CheckAndShowAttendClassGold(unitCfg.lessonLevelUnitData , isFunnyCUnit);
                                    
                                    //强制更新课包
                                    int windowResult = 0;
                                    if (unitData != null && unitData.isFunnyCUnit())
                                    {
                                        // The popup gets the unit and the task. A result of 1 is
                                        // tracked as a successful download.
                                        windowResult = await Facade.ShowWindowAsync("PopupCommonCodeLoading.Common", new object[] { unitCfg, courseTask }, true);
                                    }
                                    else
                                    {
                                        windowResult = await Facade.ShowWindowAsync("PopupLoading.Common", new object[] { unitCfg, courseTask }, true);
                                    }

                                   
                                    // The duration is in seconds from Time.time. For example, a
                                    // start at 12.0 and an end at 15.5 gives 3.5.
                                    UniversalEventTrack.TrackCodingLearningClassCardDownloadResult(unitCfg, windowResult == 1, Time.time - downloadBeginTime);

                                    
                                    if (courseTask.status != RequestTask.Status.Success)
                                    {
                                        // Returning inside the try block still runs the finally
                                        // block, so the entering flag and the hook are cleared.
                                        GoBack();
                                        return;
                                    }
                                }
                            }
                            
                            // Reached for every prepare result that did not go back.
                            AppProxy.CompressTextureSpecialProcess(cmdParam.unitCfg.detailInfo);
                        }
                        else
                        {
                            //准备体验课时下载
                            float downloadBeginTime = Time.time;
                            // Same JS update check and timing as the download path, but with no
                            // package task involved.
                            sw.Restart();
                            UIModule.ShowModalWait();
                            Debug.Log(" call PythonSoftUtil.CheckJsCodeUpdate() start");
                            await PythonSoftUtil.CheckJsCodeUpdate();
                            UIModule.CloseModalWait();
                            Debug.Log(" call PythonSoftUtil.CheckJsCodeUpdate() end");
                            sw.Stop();
                            HotLog.LogTrack("[MessageCost]", "CheckJsCodeUpdate", sw.ElapsedMilliseconds.ToString());
                        }
                    }

                    // 跳转Loading界面
                    if (isFunnyCUnit)
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common");
                    }
                    else
                    {
                        Facade.NavigateView("Loading.Common");
                    }
                    // Waits 100 ms after opening the loading UI before going on.
                    await FSTask.Delay(100);
                }
                else
                {
                    // Auto entry skips the loading UI. A full-screen black graph at sorting order
                    // 2000 hides the scene setup. It is disposed only after the player reports
                    // Started, or in the error handlers.
                    blackGraph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                    // The 100 by 100 size is only a starting size. MakeFullScreen resizes the
                    // graph after it is added to the root.
                    blackGraph.DrawRect(100, 100, 0, Color.black, Color.black);
                    blackGraph.sortingOrder = 2000;
                    GRoot.inst.AddChild(blackGraph);
                    blackGraph.MakeFullScreen();
                }

                // 清理其他弹出窗口
                List<string> notClearWindow = new List<string>();
                
                if (isFunnyCUnit)
                {
                    notClearWindow.Add("PopupCommonCodeLoading.Common");
                }
                notClearWindow.Add("PopupGoldReward.QuestionGold");

                UIModule.CloseAllWindows(UIModule.IsSubWindowMode, notClearWindow);
                                
                //---进入课程弹窗
                goldProxy?.CheckAndShowAttendClassGold(unitCfg?.lessonLevelUnitData, isFunnyCUnit);
                
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
                Facade.SendNotificationImmediately("UI_LOADING_TEXT", I18NEx.Str("ReadConfig"));
                // Must finish before proxy.Player is used below, because the course, its listeners
                // and its nodes are read from it.
                await proxy.PrepareAsync(mortonId, parentId, unlocked, parentType, unitFinished);

                progress += 10;
                
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
                
                // Resumes after the next frame update, so the progress notification above is
                // handled before more work starts.
                await new WaitForUpdate().AsTask();
                
                // -1 means no tenant. A prepare-course launch replaces it, and the drafts request
                // maps -1 to 1.
                int tenantId = -1;
                // The order grade is fetched only when the loaded course listens for
                // "UserOrderGrade" and a unit config exists.
                if (proxy.Player != null 
                    && proxy.Player.Course !=null 
                    && proxy.Player.Course.ExistListener("UserOrderGrade")
                    && cmdParam.unitCfg!=null)
                {
                    var httpProxy = proxy.LearningProxy;
                    UserOrderGrade orderGrade = await appProxy.GetUserOrderGrade(appProxy.UserId, cmdParam.unitCfg.classId, cmdParam.unitCfg.unitId);
                    httpProxy.UserOrderGrade = orderGrade;
                }
                
                // The advisor id is the class counselor if the class is found in the lesson model,
                // and otherwise the unit's teacher id.
                if (AppDefines.IsOfflineVersion && cmdParam.unitCfg != null)
                {
                    var curUnit = cmdParam.unitCfg;
                    var classInfo = lessonProxy.model.classData?.GetClassItem(curUnit.classId);
                    var advisorId = curUnit.teacherId;
                    // 费用级的课程是没有classinfo的，需要教师Id是用做顾问Id，但是a类只能通过classInfo获得
                    if (classInfo != null)
                    {
                        advisorId = classInfo.counselorId;
                    }
                    proxy.LearningProxy.RequestJumpToNodeData(curUnit.classId, curUnit.unitId, cmdParam.parentId,
                        advisorId);
                }
                
                // There are three branches: re-prepare a live course and fetch its scene videos,
                // restore full learning progress, or, in debug mode, start with empty learning
                // info.
                if (appProxy.needRePrepareLiveCourse)
                {
                    appProxy.PrepareLiveCourse();
                    var player = proxy?.Player;
                    if (cmdParam.unitCfg != null)
                    {
                        await player.GetSceneVideoResAsync(cmdParam.unitCfg.classId, cmdParam.unitCfg.sequence, cmdParam.unitCfg.courseLevel);
                    }
                }
                else if (!isDebug)
                {
                    var curUnit = cmdParam.unitCfg;
                    if (AppModule.LaunchArgument is PrepareCourseArgument args)
                    {
                        AppModule.HideBootstrap();
                        tenantId = args.data.tenantId;
                    }

                    var learningProgress = await appProxy.GetChapterLearningProgress(proxy.Player.Course,
                        appProxy.UserId, curUnit.classId, curUnit.subjectId,
                        curUnit.templateId, curUnit.unitId, parentId, tenantId, curUnit.extendLesson);

                    learningProgress.lastSceneId = proxy.Player.Course.ConvertNodeIdToSceneId(learningProgress.lastSceneId);
                    int tempLastSceneId = learningProgress.lastSceneId;
                    for (var i = 0; i < learningProgress.unLockScenes.Count; i++)
                    {
                        learningProgress.unLockScenes[i] = proxy.Player.Course.ConvertNodeIdToSceneId(learningProgress.unLockScenes[i]);
                    }
                    proxy.LearningProxy.UpdateCourseComplete(learningProgress);

                    // 集训营口语课加载预设录音
                    if (curUnit.classId > 0 && SubjectsDefine.IsFormalCourse(curUnit.subjectId, curUnit.categoryId))
                    {
                        // Preset voices are fetched once per unit id. A unit already in the
                        // dictionary is not fetched again.
                        if (!appProxy.PresetVoicesData.ContainsKey(curUnit.unitId))
                        {
                            await appProxy.GetPresetVoiceAndVideoConfig(curUnit.classId, curUnit.unitId);
                        }
                    }

                    // 获取其他Unit保存的学习信息
                    // 学习信息
                    await proxy.LearningProxy.ProcessOtherUnitInfo(proxy, curUnit.unitId);
                    var unitLearningInfo = await appProxy.GetUnitLearningInfo(appProxy.UserId, curUnit.classId, curUnit.subjectId, 
                        curUnit.templateId, curUnit.unitId, versionKey:AppProxy.UnitInfoVersionKey, appProxy.QuestManager.BuildQuestModule());
                    proxy.LearningProxy.SetUnitLearningInfo(unitLearningInfo);

                    var savedProcess = proxy.LearningProxy.UnitLearningInfo.GetChapterLearningProcess(proxy.LearningProxy.ChapterId);
                    // Offline builds ignore the saved process and always take the else branch,
                    // which builds a new chapter process.
                    if (savedProcess != null && !AppDefines.IsOfflineVersion)
                    {
                        MortonLog.Info("[MortonBranch]GetChapterInfo of chapter id={0} from server success!",
                            proxy.LearningProxy.ChapterId);
                        // Server scenes after the last saved scene are appended. For example,
                        // saved [3,5] with server [3,5,7,9] finds 5 at index 1 and appends 7 and
                        // 9. If the last saved scene is not in the server list, nothing is
                        // appended. An empty saved list copies the whole server list.
                        if (savedProcess.unLockScenes.Count > 0)
                        {
                            var last = savedProcess.unLockScenes[^1];
                            var idx = learningProgress.unLockScenes.IndexOf(last);
                            if (-1 != idx)
                            {
                                for (var i = idx + 1; i < learningProgress.unLockScenes.Count; i++)
                                {
                                    savedProcess.unLockScenes.Add(learningProgress.unLockScenes[i]);
                                }
                            }
                        }
                        else
                        {
                            savedProcess.unLockScenes.AddRange(learningProgress.unLockScenes);
                        }

                        // check scene id
                        List<int> scenes = new List<int>();
                        // Drops scene ids with no node in the loaded course, so later unlocking
                        // and caching only see scenes that exist.
                        foreach (int sceneId in savedProcess.unLockScenes)
                        {
                            CourseNode node = proxy.Player.Course.GetNodeBySceneId(sceneId);
                            if (node == null)
                            {
                                HotLog.Debug($"{TAG}Scene {sceneId} is not found in course, ignore it!");
                                continue;
                            }
                            
                            scenes.Add(sceneId);
                        }
                        
                        savedProcess.unLockScenes = scenes;
                        // The node list always comes from the server progress, even when the saved
                        // scenes are used.
                        savedProcess.nodes = learningProgress.nodes;
                        // From here on, learningProgress is the merged saved process, so the last
                        // scene and the unlock loop below use the merged data.
                        learningProgress = savedProcess;
                        proxy.LearningProxy.ChapterLearningProcess = learningProgress;
                        proxy.Player.Course.MakeScenesContinous(proxy.LearningProxy);
                    }
                    else
                    {
                        MortonLog.Info("[MortonBranch]GetChapterInfo of chapter id={0} from server failed, use learning info!",
                            proxy.LearningProxy.ChapterId);
                        // Used when nothing is saved or the build is offline. A new chapter
                        // process copies the server unlock list and nodes and is added to the
                        // unit's chapters.
                        proxy.LearningProxy.ChapterLearningProcess = new ChapterLearningProcess();
                        proxy.LearningProxy.ChapterLearningProcess.chapterId = proxy.LearningProxy.ChapterId;
                        proxy.LearningProxy.ChapterLearningProcess.unLockScenes.AddRange(learningProgress.unLockScenes);
                        proxy.LearningProxy.ChapterLearningProcess.nodes = learningProgress.nodes;
                        proxy.Player.Course.MakeScenesContinous(proxy.LearningProxy);
                        proxy.LearningProxy.UnitLearningInfo.chapters.Add(proxy.LearningProxy.ChapterLearningProcess);
                    }

                    if (AppModule.LaunchArgument is PrepareCourseArgument arg)
                    {
                        // A positive node id in the launch data overrides the last scene. Start
                        // and end nodes are rejected with a plain Exception, which the general
                        // handler turns into a quit for prepare launches.
                        if (arg.data.nodeId > 0)
                        {
                            CourseNode node = proxy.Player.Course.GetNodeById(arg.data.nodeId);
                            if (node.nodeType == CourseNode.Type.Start || node.nodeType == CourseNode.Type.End)
                            {
                                throw new Exception("不能进入开始/结束节点");
                            }
                                
                            learningProgress.lastSceneId = proxy.Player.Course.ConvertNodeIdToSceneId(arg.data.nodeId);
                            proxy.LearningProxy.ChapterLearningProcess.lastSceneId = learningProgress.lastSceneId;
                        }
                        else if (tempLastSceneId > 0)
                        {
                            learningProgress.lastSceneId = tempLastSceneId;
                            proxy.LearningProxy.ChapterLearningProcess.lastSceneId = tempLastSceneId;
                        }
                    }

                    var LearningProxy = proxy.LearningProxy;
                    // tenantId -1 is sent as 1.
                    await appProxy.GetDraftsInChapter(LearningProxy.ChapterId, curUnit.classId, curUnit.subjectId,
                        curUnit.templateId,
                        tenantId == -1 ? 1 : tenantId, cmdParam.unitCfg.unitId, appProxy.UserId);
                    // Every scene in the final list is unlocked by its string id before the cached
                    // scene is set and the event variables are initialised.
                    foreach (int unLockScene in learningProgress.unLockScenes)
                    {
                        proxy.LearningProxy.SetSceneUnlock(unLockScene.ToString());
                    }

                    proxy.LearningProxy.SetCacheSceneId(learningProgress.lastSceneId);
                    proxy.Player.Course.InitEventVars(proxy.LearningProxy);
                }
                else
                {
                    proxy.LearningProxy.SetUnitLearningInfo(new UnitLearningInfo());
                }
                
                progress += 10;
                
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
                
                await new WaitForUpdate().AsTask();

                // Skipped when there are no online resources, and so are the four fixed sounds.
                // Progress is 20 here on every branch.
                if (OnlineRes.S_OnlineResDict.Count > 0)
                {
                    // 10 points are kept for the model stage. For example, with progress 20 and 3
                    // entries, maxProgress is 70, each step is about 23.33, and the loop ends at
                    // 90.
                    var maxProgress = 100 - progress - 10;// 10 仍然给模型remain
                    var stepProgress = maxProgress/OnlineRes.S_OnlineResDict.Count;
                    await AudioModule.LoadSound("audio/answerright.mp3");
                    await AudioModule.LoadSound("audio/answerwrong.mp3");
                    await AudioModule.LoadSound("audio/manfen.mp3");
                    await AudioModule.LoadSound("audio/sb3Pass.mp3");
                    var dynamicCount = 0;
                    var totalCount = 0;
                    foreach (var kv in OnlineRes.S_OnlineResDict)
                    {
                        var onlineRes = kv.Value;

                        progress += stepProgress;

                        // Only audio entries are counted. Dynamic audio is counted but not loaded.
                        // Static audio is referenced and then loaded. Other types only move the
                        // progress bar forward.
                        if (onlineRes.type == "audio")
                        {
                            totalCount++;
                            if (onlineRes.@dynamic)
                            {
                                dynamicCount++;
                            }
                            else
                            {
                                onlineRes.AddRef();
                                await AudioModule.LoadSound(onlineRes.GetResourcePath());
                            }
                            
                        }

                        // Sent once per entry, with a text naming the resource type.
                        Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progress,
                            I18NEx.Str("LoadingRes").Format(onlineRes.type));
                    }
                    HotLog.Debug($"[OnlineRes]Audio total={totalCount}, dynamic={dynamicCount}");
                }

                await PrepareCourseCommand.DownQuestionRes();

                // Runs after the question resources are downloaded, using the learning proxy built
                // above.
                await proxy.Player.PrecacheScene(proxy.LearningProxy);

                Facade.SendNotificationImmediately("UI_LOADING_TEXT", I18NEx.Str("LoadingModel"));
                
                AppModule.PopPrefabLoaderStacks();
                // Set straight to 100, whatever the step sum reached.
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                await new WaitForUpdate().AsTask();
                // The gold record is requested only for gold-reward units. Gold is shown on
                // completion only if the course was not already completed.
                if (goldProxy != null && unitCfg != null && lessonProxy.IsGoldRewardUnit(unitCfg.lessonLevelUnitData,false))
                {
                    goldProxy.model.ShowGoldWhenComplete = !proxy.LearningProxy.CourseCompleted;
                    await goldProxy.RequestGoldRewardRecord(appProxy.UserId, unitCfg.subjectId,
                        unitCfg.classId, unitCfg.templateId, unitCfg.unitId);
                }
                
                
                // If the app proxy's learning unit is null at this point, the values set near the
                // start are written again.
                if (unitCfg != null && appProxy.GetLearningUnit() == null)
                {
                    appProxy.SetLearningSubjectId(unitCfg.subjectId);
                    appProxy.SetLearningUnitId(unitCfg.unitId);
                    appProxy.SetLearningUnit(unitCfg);
                    appProxy.SetLearningUnitDetailItem(unitCfg.detailInfo);
                }
                appProxy.Status = AppStatus.InClass;

                Facade.SendNotificationImmediately("EVT_HIDE_POPUP_LOADING");
                // The loading popup is hidden before the immediate navigation to the stage view.
                Facade.NavigateViewImmediately("Stage.Morton");
                
                if (!isDebug)
                {
                    // Leaves and then re-enters the online class for this lesson, except in debug
                    // mode.
                    IMHelper.Instance.OnlineClassInstance.ExitClass();
                    IMHelper.Instance.OnlineClassInstance.EnterClass();
                }

                // Only auto entries create the cover. It is removed one frame after the player
                // reports Started.
                if (blackGraph != null)
                {
                    await FSTask.When(() => proxy.Player.Started);
                    await new WaitForUpdate().AsTask();
                    blackGraph?.Dispose();
                }

            }
            
            catch (ResourceLoaderException e)
            {
                // C# uses the first catch clause that matches, so the general Exception handler
                // must stay last after the specific types.
                HotLog.Error(e.Message);
                blackGraph?.Dispose();
                await UIModule.MsgBox(I18NEx.Str("ResError"), "资源加载异常，退出重试");
                appProxy.QuestManager.TerminateWeeklyStudyQuest();

                // The loader carried by the exception is released after the user closes the
                // message.
                e.loader.Release();

                // Prepare and preview launches quit the app. Live courses exit through
                // LiveCourseExceptionExit, and other launches go back.
                if (AppModule.LaunchArgument is PrepareCourseArgument || AppModule.LaunchArgument is PrewMortonArgument)
                {
                    UnityEngine.Application.Quit();
                }
                else if (AppModule.IsInLiveCourse)
                {
                    await LiveCourseExceptionExit(appProxy, "资源加载异常，退出重试");
                }
                else
                {
                    GoBack();
                }
            }
            catch (ApplicationException e)
            {
                HotLog.Debug(e.Message);
                blackGraph?.Dispose();
                await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
                appProxy.QuestManager.TerminateWeeklyStudyQuest();

                if (AppModule.LaunchArgument is PrepareCourseArgument || AppModule.LaunchArgument is PrewMortonArgument)
                {
                    UnityEngine.Application.Quit();
                }
                else if (AppModule.IsInLiveCourse)
                {
                    await LiveCourseExceptionExit(appProxy, "ApplicationException");
                }
                else
                {
                    GoBack();
                }
            }
            catch (HttpRequestException e)
            {
                HotLog.Error(e.ToString());
                blackGraph?.Dispose();

                // Error code 100 ends the lesson at once. Any other HTTP error shows its message
                // first, then ends the lesson as well.
                if (e.errorCode != 100)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
                }
                appProxy.QuestManager.TerminateWeeklyStudyQuest();

                if (AppModule.IsInLiveCourse)
                {
                    await LiveCourseExceptionExit(appProxy, "HttpRequestException");
                }
                else
                {
                    GoBack();
                }
            }
            catch (Exception e)
            {
                HotLog.Error($"StartMortonCommand exception:  {e}");
                blackGraph?.Dispose();
                // Preview launches show the full exception text. Other launches show a generic
                // message.
                bool isPreview = AppModule.LaunchArgument is PrewMortonArgument;
                await UIModule.MsgBox(I18NEx.Str("Error"), isPreview ? e.ToString() : "未知异常，退出重试");
                appProxy.QuestManager.TerminateWeeklyStudyQuest();

                if (AppModule.LaunchArgument is PrepareCourseArgument || isPreview)
                {
                    UnityEngine.Application.Quit();
                }
                else if (AppModule.IsInLiveCourse)
                {
                    await LiveCourseExceptionExit(appProxy, "未知异常，退出重试");
                }
                else
                {
                    GoBack();
                }
            }
            finally
            {
                if (!repeatEnter)
                {
                    // Closes any modal wait left open when an exception struck between a show and
                    // its close.
                    UIModule.CloseModalWait();
                    LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    lessonProxy.model.isEnteringMorton = false;
                    var proxy = (Hotfix.Proxies.CourseProxy)Facade.RetrieveProxy("CourseProxy");
                    proxy.OnStartMorton = null;
                }
            }
        }

        /// <summary>
        /// Shows a fixed message, then disposes the live course and clears the learning unit. It
        /// then goes to the universal homepage or the main view, depending on
        /// GlobalDefine.UseUniversal. The info argument is only logged.
        /// </summary>
        private async FSTask LiveCourseExceptionExit(AppProxy appProxy, string info ="")
        {
            UnityEngine.Debug.Log($"[Live Course] Start Morton exception: {info}");
            await UIModule.MsgBox(I18NEx.Str("Error"), "莫顿课程异常，请退出直播间重试！");
            await appProxy.DisposeMortonLiveCourse();
            appProxy.SetLearningUnit(null);
            if (GlobalDefine.UseUniversal)
            {
                VeryFacade.Instance.NavigateView("HomepageView.Universal");
            }
            else
            {
                VeryFacade.Instance.NavigateView("Main.Main");
            }
        }

        /// <summary>
        /// In universal mode, the homepage is opened only if its mediator is not registered.
        /// Otherwise the class center view is always opened. In both cases the learning unit is
        /// cleared and the status is set to Lobby.
        /// </summary>
        private void GoBack()
        {
            HotLog.LogTrack(TAG, "GoBack");
            if (GlobalDefine.UseUniversal)
            {
                var isShowHome = Facade.RetrieveMediator("HomepageMediator");
                if (isShowHome == null)
                    VeryFacade.Instance.NavigateView("HomepageView.Universal");
            }
            else
            {
                VeryFacade.Instance.NavigateView("ClassCenter2.Main");
            }
            AppProxy appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            appProxy.SetLearningUnit(null);
            appProxy.Status = AppStatus.Lobby;
        }
    }
}
