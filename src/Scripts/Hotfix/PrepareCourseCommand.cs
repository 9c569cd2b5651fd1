/*
 * Prepares and starts a course session from the launch argument. The PureMVC command checks the
 * app version and sets the web API flags. It then starts a per-frame watcher that quits on user
 * cancellation, logs in, runs lobby setup and course data loading, and finally enters either a
 * preview quest or a Morton unit through a notification. Static helpers, called from elsewhere,
 * build the unit detail from the argument, route a chapter to its entry routine, report begin
 * events, choose which scenes to unlock, and fetch preview question config and resource zips. The
 * shared state is AppModule.LaunchArgument as PrepareCourseArgument. Its state field moves from
 * Preparing to Started, and that change ends the watcher loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using SkiaSharp;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Command run through PureMVC notifications. Most of its helpers are static so other commands
    /// can reuse them with their own facade.
    /// </summary>
    public class PrepareCourseCommand : VeryCommand
    {
        /// <summary>
        /// Set from the launch argument once ExecuteAsync has checked that the argument is present.
        /// </summary>
        private PrepareCourseArgument _prepareCourseArgument;

        /// <summary>
        /// Starts the async flow without waiting, so Execute returns at once. ExecuteAsync handles
        /// its own exceptions, because an async void method gives the caller nothing to catch.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        /// <summary>
        /// Runs the full preparation in order. Every step that throws ends in the single catch
        /// below, which shows the message and quits the application.
        /// </summary>
        private async void ExecuteAsync(INotification notification)
        {
            try
            {
                // Runs before any check can fail, so the more-module button opens the extended
                // popup through OnBtnMoreClick.
                IDEProxy.OnBtnMoreModuleClick = OnBtnMoreClick;
                // Only a PrepareCourseArgument launch is accepted. A missing argument or one of
                // another type throws here and so quits the app.
                var prepareCourse = AppModule.LaunchArgument as PrepareCourseArgument;
                if (prepareCourse == null) {
                    throw new ApplicationException("PrepareCourseArgument is null!");
                }
                _prepareCourseArgument = prepareCourse;
                // While the state stays Preparing, the HandlePrepareErrors loop keeps polling.
                // PrepareStartMorton later sets it to Started.
                prepareCourse.state = PrepareCourseArgument.State.Preparing;

                Debug.LogFormat("[PrepareCourse]app version:{0},latest version:{1}",
                    AppDefines.AppVersion.ToString(),prepareCourse.data.latestversion);
                // An empty or null latestversion skips the check. A malformed string makes the
                // Version constructor throw into the catch. Example: latestversion "2.4.0" against
                // AppVersion 2.3.9 is greater, so the user is prompted, the download page opens
                // and the app quits.
                if (!string.IsNullOrEmpty(prepareCourse.data.latestversion))
                {
                    Version latestVersion = new Version(prepareCourse.data.latestversion);
                    if (latestVersion > AppDefines.AppVersion)
                    {
                        await UIModule.MsgBox("提示", "发现新版本，请去官网下载！",
                            MsgBoxType.OneBtn);
                        // Quit does not stop this method, so the return below is needed to keep
                        // the login and course steps from running.
                        UnityEngine.Application.OpenURL("https://download.course-platform.example/");
                        UnityEngine.Application.Quit();
                        return;
                    }
                }
                
                // The static WebAPI flags are copied before any request, so login and the later
                // calls see them.
                WebAPI.UseT0 = prepareCourse.useT0;
                WebAPI.IsTesting = prepareCourse.isTesting;

                // 等待热更新VLC插件，为了防止点外部开始上课，跳过初始界面！
                while (PluginVLC.onThreading)
                    await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                
                // Performance data upload is turned on only for AirTest builds.
                HTAPMUtil.isNeedUploadPerformanceData = AppDefines.IsAirTest;

                // Not awaited. The async void call starts a loop that runs alongside the rest of
                // this method, once per frame, until the state leaves Preparing or a cancellation
                // quits the app.
                HandlePrepareErrors(prepareCourse);
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                // 先从Native获得客户端签名，保证 透传 Native 的数据值设置完成(FairyV2:#41388)
                appProxy.DoAccessLogin(prepareCourse.data.userId, prepareCourse.data.token);
                // Must finish before InitCourseData. It resets CourseProxy, initialises IM and the
                // material check, and throws if the material check reports an error code.
                await ExecuteLobbyLogic();
                // 这里不能走okhttp通道，会有循环引用（自定义异步模式造成），导致fsm框架的await失败，造成过程没有按预期执行！
                await appProxy.InitCourseData();
                // The course proxy may not be registered, so it is null-checked. Its LearningProxy
                // gets the AppProxy handle only after the course data is loaded.
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null) {
                    courseProxy.LearningProxy.AppProxyHandle = appProxy;
                }
                // Class info is fetched only for a positive class id; zero or a negative id skips
                // the request.
                if (prepareCourse.data.classId > 0) {
                    // FairyV2 #28153
                    await appProxy.GetClassInfo(prepareCourse.data.classId);
                }
                // Clears any stored IM messages before new content is entered.
                IMHelper.Instance.MessagesData.Clear();
                // Preview tasks go through the quest system with server-loaded tasks. Every other
                // launch sends CMD_ENTER_MORTON_UNIT with a UnitItemMoton built from the argument.
                if (prepareCourse.data.IsPreviewTask)
                {
                    appProxy.QuestManager.SetQuestFeatureEnabled(true);
                    // Loads the unit's parts and tasks from the server. Each task comes back as a
                    // Quest in detailInfo.quests.
                    var detailInfo = await GetUnitChaptersZipInfo(prepareCourse.data.unitInfo.unitId);
                    // With no configured tasks there is nothing to enter, so this throws and the
                    // app quits.
                    if (detailInfo.quests.Count == 0)
                    {
                        throw new Exception("没有配置任务");
                    }
                    // The whole task list is registered as the weekly list before the target task
                    // is looked up.
                    appProxy.QuestManager.UpdateWeeklyStudyQuestList(detailInfo.quests.ToArray(), false);
                    // The target is matched on taskId. If no quest has that id, the code throws.
                    Quest target = detailInfo.quests.Find(x => x.Id == prepareCourse.data.taskId);
                    if (target == null)
                    {
                        throw new Exception($"没有找到目标任务id={prepareCourse.data.taskId}");
                    }
                    // Forced to unlocked-incomplete so GotoQuest can open it whatever status the
                    // server sent.
                    target.Status = QuestStatus.UnlockedIncomplete;
                    // The integer overload of UnityEngine.Random.Range excludes its maximum, so
                    // the reward is between 100 and 499.
                    target.RewardCoins = UnityEngine.Random.Range(100, 500);
                    // The recommendation carries the unit identity from the argument, with
                    // courseLevel fixed at -1, and is set on the QuestManager before GotoQuest.
                    HomepageRecommend recommend = new HomepageRecommend();
                    recommend.unitData = new LessonLevelUnitData();
                    recommend.unitData.unitUser = new LessonUnitUser()
                    {
                        unitId = prepareCourse.data.unitId,
                        subjectId = prepareCourse.data.subjectId,
                        classId = prepareCourse.data.classId,
                        templateId = prepareCourse.data.templateId,
                        courseId = prepareCourse.data.courseId,
                        courseLevel = -1,
                        unitSequence = prepareCourse.data.unitSeq,
                    };
                    appProxy.QuestManager.SetHomepageRecommend(recommend);
                    appProxy.QuestManager.GotoQuest(target);
                }
                else
                {
                    // 进入少说多做
                    SendNotification("CMD_ENTER_MORTON_UNIT", BuildUnitItemMorton(prepareCourse));
                }
            }
            catch (Exception e)
            {
                // Logs first, waits for the user to close the message box, and only then quits.
                HotLog.Error(e.Message);
                await UIModule.MsgBox(I18NEx.Str("Error"),e.Message, MsgBoxType.OneBtn);
                HotLog.Info("[PrepareCourse]QuitApplication when exception occurs");
                UnityEngine.Application.Quit();
            }
        }
        
        /// <summary>
        /// Polls two cancellation flags every frame while preparation is running. Either flag leads
        /// to one error box and an application quit. The quit flag stops the loop at once, without
        /// waiting for the state to change.
        /// </summary>
        private async void HandlePrepareErrors(PrepareCourseArgument argument)
        {
            WebAPI api = WebAPI.Instance;
            bool quit = false;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The loop ends on either condition. If PrepareStartMorton never runs, it keeps
            // polling for as long as the state stays Preparing.
            while (!quit && argument.state == PrepareCourseArgument.State.Preparing)
            {
                try
                {
                    // The WebAPI singleton exposes user cancellation of a request as a flag. This
                    // loop turns that flag into an exception so it reaches the shared error
                    // handling.
                    if (api.IsRequestCanceled)
                    {
                        throw new ApplicationException("[PrepareCourse]Web request is canceled by user!");
                    }

                    // A cancelled course resource download is read from the AppProxy unit URL data
                    // fetched once before the loop.
                    if (appProxy.unitUrlData.downloadCanceled)
                    {
                        await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                        throw new ApplicationException("[PrepareCourse]Download course resource is canceled by user!");
                    }
                }
                catch (Exception e)
                {
                    // Sets quit after the message box closes, so the loop runs no further check
                    // after Quit is requested.
                    HotLog.Error(e.Message);
                    await UIModule.MsgBox(I18NEx.Str("Error"),e.Message, MsgBoxType.OneBtn);
                    HotLog.Info("[PrepareCourse]QuitApplication when exception occurs");
                    quit = true;
                    UnityEngine.Application.Quit();
                }

                // Yields until the end of the frame, so the loop checks once per frame instead of
                // blocking the main thread.
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
            }
        }
        
        /// <summary>
        /// Runs the lobby-level setup in a fixed order. The modal wait threshold stays raised for
        /// the whole run.
        /// </summary>
        private async FSTask ExecuteLobbyLogic()
        {
            // 防止和另一端网络请求冲突，修改K延长DEBUG环境下调用耗时的问题
            long tmp = HttpRequest.Instance.showModalWaitTimeMs;
            // The old value is saved in tmp and restored in finally, so the 100000 ms threshold
            // never outlives this method, even when it throws.
            HttpRequest.Instance.showModalWaitTimeMs = 100000;
            try
            {
                // Video streaming is off only in AirTest builds.
                MortonPlayer.UseVideoStreaming = !AppDefines.IsAirTest;
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                // The upload-log check is set up before the log is initialised; the WebAPI
                // instance is fetched in between for the error check below.
                appProxy.InitCheckUploadLog();
                WebAPI api = WebAPI.Instance;
                appProxy.InitLog();

                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                // Clears course proxy state left from any earlier session, when the proxy is
                // registered.
                if (courseProxy != null) {
                    courseProxy.Reset();
                }

                // IM is initialised with the AppProxy before the material check, which uses the
                // same proxy's user id.
                IMHelper.Instance.Init(appProxy);
                await appProxy.CheckMaterialUpdateAsync(appProxy.UserId);
                // The material check reports failure through WebAPI.errorCode instead of throwing.
                // Here any nonzero code is treated as failure and raised with the message.
                if (api.errorCode != 0) {
                    throw new Exception($"[PrepareCourse]CheckMaterialUpdateAsync errorCode: {api.errorCode}, {api.errorMsg}");
                }
                // General initialisation runs last, only after the material check has passed.
                await UniversalInitialization.Initialize();
            }
            finally
            {
                // Runs on success and on failure, so the shared HttpRequest threshold always
                // returns to its earlier value.
                HttpRequest.Instance.showModalWaitTimeMs = tmp;
            }
        }

        /// <summary>
        /// Copies launch data onto a UnitItemMoton. Some fields are renamed: ccid becomes
        /// categoryId, levelSeq becomes courseLevel and openTime becomes beginTime. detailInfo is
        /// not filled here.
        /// </summary>
        private UnitItemMoton BuildUnitItemMorton(PrepareCourseArgument argument)
        {
            var unitMorton = new UnitItemMoton
            {
                classId = argument.data.classId,
                subjectId = argument.data.subjectId,
                templateId = argument.data.templateId,
                levelId = argument.data.levelId,
                unitId = argument.data.unitId,
                categoryId = argument.data.ccid,
                name = argument.data.unitName,
                sequence = argument.data.unitSeq,
                // 第几级
                courseLevel = argument.data.levelSeq,
                unitContentType = argument.data.unitContentType,
                unitType = argument.data.unitType,
                beginTime = argument.data.openTime,
                unitVersion = argument.data.unitVersion
            };
            return unitMorton;
        }

        /// <summary>
        /// Builds a one-part, one-chapter unit detail from the launch argument. It throws if the
        /// argument is missing or the chapter type is unknown, and it returns null when no zip
        /// source is given.
        /// </summary>
        public static UnitItemDetailInfo BuildUnitItemDetailInfo()
        {
            var argument = AppModule.LaunchArgument as PrepareCourseArgument;

            if (argument == null) {
                throw new ApplicationException("BuildUnitItemDetailInfo PrepareCourseArgument is null!");
            }

            // chapterType arrives as a string. The switch maps each known name to its
            // ChapterLearningType, and any other value, including null, throws
            // ArgumentOutOfRangeException.
            MortonUnitChapter chapter = new MortonUnitChapter()
            {
                id = argument.data.chapterId,
                name = argument.data.chapterName,
                // 有编排id的，走编排
                arrangementId = argument.data.unitInfo.arrangementId,
                unitId = argument.data.unitId,
                itemType = argument.data.chapterType switch
                {
                    "LEARNING_LINK"=> ChapterLearningType.LEARNING_LINK,
                    "WRITE_HOMEWORK"=> ChapterLearningType.WRITE_HOMEWORK,
                    "PACKAGE_HOMEWORK"=> ChapterLearningType.PACKAGE_HOMEWORK,
                    "LEARNING_REPORT"=> ChapterLearningType.LEARNING_REPORT,
                    "PREPARATION"=> ChapterLearningType.PREPARATION,
                    "PRACTICE"=> ChapterLearningType.PRACTICE,
                    "READ_STORY"=> ChapterLearningType.READ_STORY,
                    "TALK_ABOUT"=> ChapterLearningType.TALK_ABOUT,
                    "DRAW_A_PICTURE"=> ChapterLearningType.DRAW_A_PICTURE,
                    "KNOWLEDGE_DEVELOPMENT"=> ChapterLearningType.KNOWLEDGE_DEVELOPMENT,
                    "EXPRESSION_GAS_STATION"=> ChapterLearningType.EXPRESSION_GAS_STATION,
                    "EXPRESSION_TIME"=> ChapterLearningType.EXPRESSION_TIME,
                    "REST_TIME"=> ChapterLearningType.REST_TIME,
                    _ => throw new ArgumentOutOfRangeException()
                }
            };
            // Zip sources are checked in priority order: the normalZipList entries, then a single
            // zipUrl, then a placeholder for preview quest V2. Only the first match is used.
            if (argument.data.unitInfo.normalZipList.Count > 0)
            {
                foreach (var zipData in argument.data.unitInfo.normalZipList)
                {
                    var normalZip2 = new NormalZip()
                    {
                        path = zipData.path,
                        zipUrl = zipData.zipUrl,
                        type = zipData.type
                    };
                    chapter.normalZipList.Add(normalZip2);
                }
            }else if (String.IsNullOrEmpty(argument.data.unitInfo.zipUrl) == false)
            {
                var normalZip = new NormalZip()
                {
                    zipUrl = argument.data.unitInfo.zipUrl,
                    type = argument.data.unitInfo.type
                };
                chapter.normalZipList.Add(normalZip);   
            }else if (argument.data.IsPreviewQuestV2) {
                // Preview quest V2 has no real package, so the chapter gets one entry whose zipUrl
                // is the literal text empty, keeping the zip list non-empty.
                var normalZip = new NormalZip() {
                    zipUrl = "empty",
                    type = argument.data.unitInfo.type
                };
                chapter.normalZipList.Add(normalZip);   
            }
            else {
                // With no usable source, the error is logged and shown and null is returned, so
                // callers have to handle a null result.
                Debug.LogError("[PrepareCourse]传入的normalZipList、zipUrl参数错误！");
                UIModule.MsgBox("错误提示", "传入的normalZipList、zipUrl参数错误！",  MsgBoxType.OneBtn);
                return null;
            }

            // The single chapter is wrapped in one Part, so parts[0] is the only part and holds
            // this chapter.
            var part1 = new Part();
            part1.chapters.Add(chapter);

            // The unit starts unfinished with zero homework and comment counts. Only its identity,
            // type and version come from the argument.
            var unit = new UnitItemDetailInfo
            {
                finishFlag = false,
                commitHomeworkCount = 0,
                commentFlag = 0,
                avatar = string.Empty,
                id = argument.data.unitId,
                name = argument.data.unitName,
                unitType = argument.data.unitType,
                unitVersion = argument.data.unitVersion
            };

            unit.parts.Add(part1);
            
            return unit;
        }

        /// <summary>
        /// Enters the chapter named by the launch argument inside a given unit. It first sets the
        /// learning context, then runs the type-specific entry and finally reports begin events.
        /// Any exception shows the message and quits.
        /// </summary>
        public static async void EnterMorton(VeryFacade facade, UnitItemMoton unitCfg)
        {
            try
            {
                var appProxy = facade.RetrieveProxy("AppProxy") as AppProxy;
                var cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
                var argument = AppModule.LaunchArgument as PrepareCourseArgument;
                appProxy.SetLearningSubjectId(unitCfg.subjectId);
                appProxy.SetLearningUnitId(unitCfg.unitId);
                appProxy.SetLearningUnit(unitCfg);
                // The template id is set only in Morton or quest V2 preview, and only when it is
                // positive.
                if ((argument.IsPreviewMorton || argument.IsPreviewQuestV2) && unitCfg.templateId > 0)
                {
                    appProxy.SetLearningTemplateId(unitCfg.templateId);
                }
                // Device info is reported before the chapter starts, tagged with the unit id.
                UploadDeviceInfo(facade, unitCfg.unitId);
                // IM is marked ready only for subject and category pairs that SubjectsDefine
                // treats as formal courses.
                if (SubjectsDefine.IsFormalCourse(unitCfg.subjectId, unitCfg.categoryId)) {
                    IMHelper.Instance.Ready = true;
                }
                
                // The chapter is looked up by the argument's chapterId in the unit's detail. If no
                // chapter matches, the code throws and the app quits.
                MortonUnitChapter chapterData = unitCfg.detailInfo.GetChapter(argument.data.chapterId);
                if (chapterData == null) {
                    throw new NotImplementedException($"[PrepareCourse]Can not find chapter data with id=>{argument.data.chapterId}");
                }
                // Set here so the entry routines below see the chapter type.
                // ReportChapterBeginEvent sets it again.
                cProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                bool predictEnd = false;
                // Only five types are routed. PACKAGE_HOMEWORK goes to EnterWriteHomework, and any
                // other type, WRITE_HOMEWORK included, throws. Each routine shown returns false,
                // so this path never forces a chapter end.
                switch (chapterData.itemType)
                {
                    case ChapterLearningType.PREPARATION:
                    case ChapterLearningType.LEARNING_LINK:
                    {
                        predictEnd = EnterLearningChapter(facade, unitCfg, chapterData);
                    }
                        break;
                    case ChapterLearningType.PACKAGE_HOMEWORK:
                    {
                        predictEnd = EnterWriteHomework(facade, unitCfg, chapterData);
                    }
                        break;
                    case ChapterLearningType.LEARNING_REPORT:
                    {
                        predictEnd = EnterLearningReport(facade, unitCfg, chapterData);
                    }
                        break;
                    case ChapterLearningType.PRACTICE:
                    {
                        predictEnd = EnterPracticeChapter(facade, unitCfg, chapterData);
                    }
                        break;
                    default:
                        throw new NotImplementedException($"[PrepareCourse]Unsupported chapter learning type=>{chapterData.itemType}");
                }
                // 再上报 Chapter 的 begin 事件
                ReportChapterBeginEvent(facade, unitCfg, chapterData, predictEnd);
            }
            catch (Exception e)
            {
                HotLog.Error(e.Message);
                await UIModule.MsgBox(I18NEx.Str("Error"), e.Message, MsgBoxType.OneBtn);
                HotLog.Info("[PrepareCourse]QuitApplication when exception occurs");
                UnityEngine.Application.Quit();
            }
        }

        /// <summary>
        /// Called when playback is about to start. It hides the bootstrap, switches the state to
        /// Started, which ends the HandlePrepareErrors loop, and fills a new ChapterLearningProcess
        /// with the resume scene and the unlocked scenes.
        /// </summary>
        public static void PrepareStartMorton(VeryFacade facade)
        {
            // The bootstrap screen is hidden before the launch argument and course proxy are read.
            AppModule.HideBootstrap();
            var arg = AppModule.LaunchArgument as PrepareCourseArgument;
            CourseProxy cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var cLearningProcess = new ChapterLearningProcess();
            // 说明准备进入上课流程兼容上课引导
            arg.state = PrepareCourseArgument.State.Started;
            // The chapter id comes from LearningProxy, which ReportChapterBeginEvent has already
            // set.
            cLearningProcess.chapterId = cProxy.LearningProxy.ChapterId;
            // 跳转至指定节点逻辑，若没有存储节点即从头开始
            cLearningProcess.lastSceneId = arg.prepareEnd ? -1 : cProxy.Player.Course.ConvertNodeIdToSceneId(arg.data.nodeId);
            // Resume rule: when prepareEnd is true, lastSceneId is -1 so playback starts from the
            // beginning. Otherwise it is the scene for nodeId. The process and a fresh unit
            // learning info are then stored on LearningProxy.
            cProxy.LearningProxy.ChapterLearningProcess = cLearningProcess;
            cProxy.LearningProxy.SetUnitLearningInfo(new UnitLearningInfo());
            // 是否按照预设节点解锁场景
            bool usedNodeList = false;

            // With a preset node list, every path from the first child of the start node is
            // listed. Only paths that contain the target nodeId are kept, and the one covering the
            // most listed nodes wins.
            if (arg.data.nodeList.Count > 0)
            {
                List<CourseNode> listAllPath = new List<CourseNode>();
                List<List<CourseNode>> allPath = new List<List<CourseNode>>();
                List<List<CourseNode>> availablePath = new List<List<CourseNode>>();
                // Requires the start node to have at least one child; otherwise the index throws.
                CourseNode startNode = cProxy.Player.Course.startNode.children[0];
                // Fills allPath with every path found from startNode, using listAllPath as the
                // working list.
                cProxy.LearningProxy.VisitAvailablePath(startNode, listAllPath, allPath);
                
                // 检查可配置路径（在配置中展示有含目标节点的路径）
                for (int i = 0; i < allPath.Count; i++)
                {
                    var list = allPath[i];
                    // A path is kept only if it contains the target node, so the chosen path
                    // always leads through the resume point.
                    if (list.FindIndex(x => x.id == arg.data.nodeId) != -1)
                    {
                        availablePath.Add(list);
                    }
                }
                
                // 校验通过 绝对选择能解锁最大节点的路径
                int maxPathIndex = -1;
                // maxCount starts at 0, so a path covering none of the listed nodes is never
                // chosen and maxPathIndex stays -1.
                int maxCount = 0;
                // Example: nodeList [3,5,8], path A holds 3 and 5 (count 2) and path B holds 3, 5
                // and 8 (count 3), so B is picked.
                for (int i = 0; i < availablePath.Count; i++)
                {
                    var list = availablePath[i];
                    int count = 0;
                    for (int j = 0; j < arg.data.nodeList.Count; j++)
                    {
                        if (list.Exists(x => x.id == arg.data.nodeList[j]))
                        {
                            count++;
                        }
                    }
    
                    // The comparison is strictly greater, so on a tie the earlier path in
                    // availablePath is kept.
                    if (count > maxCount)
                    {
                        maxPathIndex = i;
                        maxCount = count;
                    }
                }
                
                // 使用配置节点列表
                if (maxPathIndex != -1)    
                {
                    // Every node on the chosen path is unlocked, including nodes that are not in
                    // nodeList.
                    var list = availablePath[maxPathIndex];
                    usedNodeList = true;
                    var debugStr = "预制优先节点列表:";
                    for (int i = 0; i < arg.data.nodeList.Count; i++)
                    {
                        debugStr += arg.data.nodeList[i] + " ";
                    }

                    debugStr += "，选择的路径节点:";
                    for (int i = 0; i < list.Count; i++) {
                        debugStr += list[i].id + " ";
                    }
                    HotLog.Debug($"[PrepareCourse]{debugStr}");
                    // Each node id on the path is converted to its scene id, and that scene id is
                    // added to the unlock set.
                    foreach (var cNode in list)
                    {
                        int sceneId = cProxy.Player.Course.ConvertNodeIdToSceneId(cNode.id);
                        cLearningProcess.unLockScenes.Add(sceneId);
                    }
                }
                else
                {
                    // Logged only. usedNodeList stays false, so the fallback below runs.
                    HotLog.Debug("[PrepareCourse]未找到配置的优先节点，使用包含目标节点的最长路径");
                }
            }
            
            // Fallback when there is no node list or no path matched: the longest path through the
            // target node is unlocked.
            if (false == usedNodeList)
            {
                List<CourseNode> path = new List<CourseNode>();
                // An unknown target falls back to the first child of the start node. The new id is
                // written back into arg.data.nodeId, so later readers see the replacement.
                CourseNode node = cProxy.Player.Course.GetNodeById(arg.data.nodeId);
                if (node == null) {
                    int defaultNodeId = cProxy.Player.Course.startNode.children[0].id;
                    HotLog.Error($"[PrepareCourse]Config target node={arg.data.nodeId} is not found, use default={defaultNodeId}");
                    arg.data.nodeId = defaultNodeId;
                }
                // Fills path with the longest path that contains the target node. Its scenes are
                // unlocked the same way as above.
                cProxy.LearningProxy.VisitLongestPathExistNode(arg.data.nodeId, path);
                foreach (var cNode in path)
                {
                    int sceneId = cProxy.Player.Course.ConvertNodeIdToSceneId(cNode.id);
                    cLearningProcess.unLockScenes.Add(sceneId);
                }
            }
        }

        /// <summary>
        /// 进入课程章节
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="unitCfg"></param>
        /// <param name="chapterData"></param>
        /// <returns>是否需要预先执行章节结束动作</returns>
        private static bool EnterLearningChapter(VeryFacade facade, UnitItemMoton unitCfg, MortonUnitChapter chapterData)
        {
            // Starts the Morton player. The chapter's arrangement id is the content to play, the
            // chapter id is the parent, and the chapter's finished flag decides whether it opens
            // unlocked.
            facade.SendNotification("CMD_START_MORTON", new StartMortonCommand.CommandParam
            {
                unitCfg = unitCfg,
                mortonId = chapterData.arrangementId,
                parentId = chapterData.id,
                unlocked = chapterData.finished,
                unitFinished = unitCfg.finishFlag,
                isDebug = false,
                parentType = chapterData.itemType.ToString()
            });
            // 课程章节结束事件将在少说多做完整的体验后上报
            return false;
        }
        
        /// <summary>
        /// 进入在线作业章节
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="unitCfg"></param>
        /// <param name="chapterData"></param>
        /// <returns>是否需要预先执行章节结束动作</returns>
        private static bool EnterWriteHomework(VeryFacade facade, UnitItemMoton unitCfg, MortonUnitChapter chapterData)
        {
            // Homework needs an arrangement id. When the chapter has none, one is borrowed from
            // the learning chapter of the same unit.
            var cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
            int mortonId = chapterData.arrangementId;
            // Zero or negative means no arrangement. The first LEARNING_LINK chapter in parts[0]
            // then supplies one, which requires the detail to have at least one part.
            if (mortonId <= 0)
            {
                HotLog.Info("Homework chapter dont have course, find takephoto homewrok in learning chapter");
                // The loop stops at the first LEARNING_LINK match. Later learning chapters are
                // ignored.
                if (unitCfg.detailInfo.parts[0] != null)
                {
                    foreach (var chapter in unitCfg.detailInfo.parts[0].chapters)
                    {
                        if (chapter.itemType == ChapterLearningType.LEARNING_LINK)
                        {
                            mortonId = chapter.arrangementId;
                            break;
                        }
                    }
                }
            } 
            // If no positive id is found, nothing is entered and the method just returns false.
            // EnterHomeworkAsync is started without being awaited.
            if (mortonId > 0)
            {
                // 进入作业时，通过平ushu数据获取对应的编排数据
                cProxy.EnterHomeworkAsync(mortonId, chapterData.id);
            }
            // 课程章节结束事件将在提交作业后上报
            return false;
        }
        
        /// <summary>
        /// 进入课堂回顾
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="unitCfg"></param>
        /// <param name="chapterData"></param>
        /// <returns>是否需要预先执行章节结束动作</returns>
        private static bool EnterLearningReport(VeryFacade facade, UnitItemMoton unitCfg, MortonUnitChapter chapterData)
        {
            // The report opens only after the unit is finished. Otherwise a tip is shown without
            // waiting for it and nothing opens.
            if (unitCfg.detailInfo.finishFlag == false) {
                UIModule.MsgBox(I18NEx.Str("Tips"), "请先完成上课过程哦！", MsgBoxType.OneBtn);
                return false;
            }
            
            // The proxy may be absent, so the call below uses ?. and then simply skips the
            // action-object change.
            var cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // 将页面停留时长归属到课堂回顾章节，避免从切换之前的章节产生错误数据
            cProxy?.LearningProxy.ChangeActionObject(new LearningActionObject(
                chapterData.id,
                EventBuilder.MortonObjectType.Chapter,
                unitCfg.detailInfo.id,
                EventBuilder.MortonObjectType.Unit), false);
            
            // The report is created with a null first argument and the chapter data, then opened
            // at once.
            var report = LearningReport.CreateInstance(null, chapterData);
            report.Open();
            
            return false;
        }

        /// <summary>
        /// 进入习题章节
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="unitCfg"></param>
        /// <param name="chapterData"></param>
        /// <returns>是否需要预先执行章节结束动作</returns>
        private static bool EnterPracticeChapter(VeryFacade facade, UnitItemMoton unitCfg, MortonUnitChapter chapterData)
        {
            // Same start request as EnterLearningChapter. The practice chapter's own arrangement
            // and id become the Morton content and parent.
            facade.SendNotification("CMD_START_MORTON", new StartMortonCommand.CommandParam
            {
                unitCfg = unitCfg,
                mortonId = chapterData.arrangementId,
                parentId = chapterData.id,
                unlocked = chapterData.finished,
                unitFinished = unitCfg.finishFlag,
                isDebug = false,
                parentType = chapterData.itemType.ToString()
            });
            // 课堂习题章节结束事件将在少说多做完整的体验后上报
            return false;
        }
        
        /// <summary>
        /// The chapter fields on LearningProxy are updated before the begin event is built, so the
        /// event and later tracking see this chapter. The unit begin track and the first-attend
        /// time are handled even when the course proxy is absent.
        /// </summary>
        private static void ReportChapterBeginEvent(VeryFacade facade, UnitItemMoton unitCfg, MortonUnitChapter chapterData, bool end)
        {
            // Both proxies are fetched from the facade that was passed in. Only the course proxy
            // is null-checked.
            var cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var appProxy = facade.RetrieveProxy("AppProxy") as AppProxy;
            // Device model and OS name go in the event payload, so the begin event records the
            // hardware it ran on.
            if (cProxy != null) {
                JsonData data = new JsonData();
                data["deviceName"] = SystemInfo.deviceModel;
                data["osName"] = SystemInfo.operatingSystem;
                // 上报「节」的进入事件
                cProxy.LearningProxy.ChapterId = chapterData.id;
                // ChapterId, ChapterData and ChapterType are all set before the report, so
                // TrackMortonChapterEnterEvent reads the same chapter.
                cProxy.LearningProxy.ChapterData = chapterData;
                cProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                // chapter类型为系统默认上报事件，无需填写DOF需求文档里丰富上报字段
                cProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Begin,
                    EventBuilder.MortonObjectType.Chapter, chapterData.id,
                    EventBuilder.MortonObjectType.Unit, unitCfg.detailInfo.id,
                    data));
                // chapter类型的事件不包含在DOF需求定义事件列表中，额外追加
                cProxy.LearningProxy.TrackMortonChapterEnterEvent();
            }
            
            // 需要上报u3d_unit_begin事件
            appProxy.HasCheckBluetoothKeyboard = false;
            // The Bluetooth keyboard check flag is cleared, then u3d_unit_begin is sent for the
            // unit detail id with 0 as its last argument.
            WebAPI.Instance.TrackU3D(appProxy.BuildTrackU3DData("u3d_unit_begin", unitCfg.detailInfo.id, 0)); 
            
            // 记录单元首次上课时间
            var unit = unitCfg;
            // Only an unset value (zero or negative) is replaced, so the first attendance time, in
            // seconds, is kept on later entries.
            if (unit != null && unit.firstAttendTime <= 0)
            {
                unit.firstAttendTime = TimeUtil.GetTimestampSecond();
            }
            
            // 满足预执行章节结束动作的条件，直接调用强制结束章节
            if (end)
            {
                // A forced end with 0 seconds. It runs only when the entry routine asked for it.
                cProxy.ChapterEnd(chapterData.id, 0f);
            }
        }

        /// <summary>
        /// Collects device and client details into one DeviceInfo learning event. The event is tied
        /// to the unit, and its chapter-list object id is -1.
        /// </summary>
        private static void UploadDeviceInfo(VeryFacade facade, int unitId)
        {
            var appProxy = facade.RetrieveProxy("AppProxy") as AppProxy;
            JsonData data = new JsonData();
            data["deviceId"] = appProxy.deviceId;
            data["product"] = TrackSettings.ProductName;
            data["platform"] = appProxy.platform;
            data["os"] = appProxy.os;
            data["os_version"] = appProxy.osVersion;
            data["client_version"] = AppDefines.AppVersion.ToString();
            data["cpu"] = SystemInfo.processorType;
            // Packs the GPU fields into one string, for example "GPU: name - vendor - version -
            // 2048MB - 16384", where the last number is the maximum texture size.
            var sb = new System.Text.StringBuilder();
            sb.Append("GPU: ").Append(SystemInfo.graphicsDeviceName)
                .Append(" - ").Append(SystemInfo.graphicsDeviceVendor)
                .Append(" - ").Append(SystemInfo.graphicsDeviceVersion)
                .Append(" - ").Append(SystemInfo.graphicsMemorySize).Append("MB")
                .Append(" - ").Append(SystemInfo.maxTextureSize);
            
            data["graphic"] = sb.ToString();
            data["device_mem"] = SystemInfo.systemMemorySize;
            data["busiBody"] = TrackSettings.ProductName;
            var cProxy = facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Sent through LearningProxy, like the chapter events. The object type is ChapterList
            // with id -1, and the parent is the unit.
            cProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.DeviceInfo, EventBuilder.MortonObjectType.ChapterList, -1, EventBuilder.MortonObjectType.Unit, unitId, data));
        }
        
        /// <summary>
        /// Fetches a unit's configuration and converts it into parts, chapters and quests. Every
        /// failure shows an error, quits the app and returns null.
        /// </summary>
        public static async FSTask<UnitItemDetailInfo> GetUnitChaptersZipInfo(int unitId)
        {
            try
            {
                // RequestUnitConfig reports through errorCode and requestedData on the WebAPI
                // singleton, not through a return value.
                var api = WebAPI.Instance;
                await api.RequestUnitConfig(unitId);
                
                // This request treats only 200 as success. Any other code is thrown with its
                // message.
                if (api.errorCode == 200)
                {
                    var data = api.requestedData["data"];

                    // Without data or normalDetailInfo there is nothing to build, so the code
                    // throws.
                    if (data != null && data["normalDetailInfo"] != null) {
                        UnitItemDetailInfo detail = new UnitItemDetailInfo();
                        var node = data["normalDetailInfo"];
                        // The unit id is read from the response. The chapters below are stamped
                        // with the unitId argument instead.
                        detail.id = (int) node["id"];
                        var parts = node["parts"];
                        // Parts are read only when they form an array, so any other shape gives a
                        // detail with no parts.
                        if (parts != null && parts.IsArray)
                        {
                            foreach (JsonData part in parts)
                            {
                                JsonData chapters = part["chapters"];
                                // A part without a chapters array is skipped entirely, so
                                // detail.parts can hold fewer entries than the server sent.
                                if (chapters != null && chapters.IsArray)
                                {
                                    Part pr = new Part();
                                    detail.parts.Add(pr);
                                    foreach (JsonData chapter in chapters)
                                    {
                                        MortonUnitChapter mortonUnitChapter = new MortonUnitChapter();
                                        // Each chapter parses itself from its JSON. unitId is set
                                        // afterwards, so the requested id always wins.
                                        mortonUnitChapter.TryParse(chapter);
                                        // The chapter is stamped with the requested unit id and
                                        // appended to the current Part.
                                        mortonUnitChapter.unitId = unitId;
                                        pr.chapters.Add(mortonUnitChapter);
                                    }
                                    // An empty chapters array still adds an empty Part. The modal
                                    // wait closes before the error box so the box stays usable,
                                    // and parsing goes on after Quit is requested.
                                    if (chapters.Count == 0)
                                    {
                                        UIModule.CloseModalWait();
                                        var s = await UIModule.MsgBox("Error", "没有chapter数据", MsgBoxType.OneBtn);
                                        UnityEngine.Application.Quit();
                                    }
                                }
                            }
                        }
                        
                        // Tasks are optional. When the key is present, each entry is assumed to be
                        // JSON that Quest.FromJson can read.
                        if (node.ContainsKey("tasks")) {
                            var tasks = node["tasks"];
                            for (int i = 0; i < tasks.Count; i++)
                            {
                                var v2task = tasks[i];
                                JsonData item = new JsonData();
                                item["taskConfig"] = v2task;
                                // Each task is wrapped with its full config plus id and taskType.
                                // These default to 0 and an empty string when absent.
                                item["id"] = v2task.ReadInt("id", 0);
                                item["taskType"] = v2task.ReadString("taskType", "");
                                Quest quest = new Quest();
                                quest.FromJson(item);
                                detail.quests.Add(quest);
                            }
                        }
                        return detail;
                    }
                    else
                    {
                        throw new Exception("chapter数据为空");
                    }
                }
                else
                {
                    throw new Exception($"errorCode = {api.errorCode}, errorMsg = {api.errorMsg}");
                }
            }
            catch (Exception e)
            {
                // The whole exception is logged, only its message is shown, and the app quits. The
                // null return is what callers receive after Quit.
                Debug.LogError("FillUnitChaptersZipInfo Failed=" + e);
                await UIModule.MsgBox(I18NEx.Str("Error"), "获取unit课包数据异常："+e.Message,
                    MsgBoxType.OneBtn);
                UnityEngine.Application.Quit();
                return null;
            }
        }
        
        /// <summary>
        /// Preview quest V2 only: it downloads the resource zips for the first examination's
        /// questions. Progress appears on the loading UI, and a failure gets a message without
        /// quitting.
        /// </summary>
        public static async FSTask DownQuestionRes()
        {
            try {
                PrepareCourseArgument argument = AppModule.LaunchArgument as PrepareCourseArgument;
                // Any other launch type, or a missing argument, returns without doing anything.
                if (argument != null && argument.IsPreviewQuestV2) {
                    if (string.IsNullOrWhiteSpace(argument.mortonCfg)) {
                        return;
                    }
                    CourseProxy mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    // Takes the questions of the first examination returned by the player.
                    var questions =
                        mCourseProxy.Player.GetExaminations().FirstOrDefault().Value.questions.ToList();
                    // timer1 and lastDownloadTotalSize are captured by the progress lambda and
                    // hold state between its calls.
                    var timer1 = Time.realtimeSinceStartup;
                    long lastDownloadTotalSize = 0;
                    bool downloadSuccess = false;
                    // The progress callback is throttled to at most one UI update per second. The
                    // finish callback records the result, and the last argument is passed to
                    // DownloadQuestion as its timeOut value.
                    await DownloadQuestion(questions, (downloadTotalSize, totalSize) =>
                    {
                        if (Time.realtimeSinceStartup - timer1 > 1)
                        {
                            // Speed is the bytes since the last update. Example: 1,000,000 then
                            // 3,000,000 gives 2,000,000 bytes, shown as a per-second rate.
                            long deltaBytes = downloadTotalSize - lastDownloadTotalSize;
                            timer1 = Time.realtimeSinceStartup;
                            lastDownloadTotalSize = downloadTotalSize;
                            string subtitle =
                                "下载题目资源 " + Utils.HumanReadableSize(deltaBytes) + "/s";
                            // Long integer percent. Example: 3,000,000 of 10,000,000 gives
                            // 100*3000000/10000000 = 30.
                            LoadingData data = new LoadingData(100 * downloadTotalSize / totalSize, subtitle);
                            VeryFacade.Instance.SendNotification("EVT_UPDATE_UI_LOADING_DATA", data);
                        }
                    }, (result) =>
                    {
                        // On success the player pre-reads the examination. The result is also kept
                        // for the check below.
                        downloadSuccess = result;
                        if (result)
                        {
                            // 如果下载成功，执行题目预读操作（目前只有CandyFloss着陆游戏）
                            Debug.Log("PrewEnterExamination");
                            mCourseProxy.Player.PrewEnterExamination();
                        }
                    }, 10);

                    // A failed download only shows a message; preparation is not stopped.
                    if (!downloadSuccess)
                    {
                        await UIModule.MsgBox("错误", $"下载题目资源失败", MsgBoxType.OneBtn);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions thrown outside DownloadQuestion's own handling are logged in full and
                // shown as a message, and the app does not quit.
                UnityEngine.Debug.LogError($"下载异常: {e}");
                await UIModule.MsgBox("错误", $"下载题目资源发生异常: {e.Message}", MsgBoxType.OneBtn);
            }
        }

        /// <summary>
        /// Preview quest V2 only: it downloads the arrangement's question JSON into
        /// pcArgument.mortonCfg, which DownQuestionRes checks first. Failures are rethrown, so the
        /// caller has to handle them.
        /// </summary>
        public static async FSTask GetMorotnCfg() {
            LaunchArgument lArgument = AppModule.LaunchArgument;
            // The pattern match also checks the launch type, so other arguments leave the method
            // without any effect.
            if (lArgument is PrepareCourseArgument pcArgument && pcArgument.IsPreviewQuestV2) {
                // The arrangement id, as a string, is used both as the preview id given to
                // OnlineRes and as the last URL segment.
                string unitId = pcArgument.data.unitInfo.arrangementId.ToString();
                Dravilix.Morton3D.Player.Config.OnlineRes.previewQtId = unitId;

                // 生产测试环境使用不同的URL
                string baseUrl = WebAPI.IsTesting ? "https://morton.testing.course-platform.example" : "https://morton.course-platform.example";
                // The host depends on WebAPI.IsTesting, which ExecuteAsync copied from the launch
                // argument.
                string url = $"{baseUrl}/merton-backend/arrangement/question/detail/{unitId}";
                UnityEngine.Debug.Log($"[CourseProxy] Download morton json from: {url}");
                
                // using var disposes the request when the method exits.
                using var request = UnityWebRequest.Get(url);
                // UnityWebRequest.timeout is in seconds, so the request is dropped after two
                // minutes.
                request.timeout = 120;
                // A custom certificate handler is attached, so certificate checks follow
                // AppWebRequestCert.
                request.certificateHandler = new AppWebRequestCert();
                try
                {
                    // The operation is polled every 100 ms instead of awaited directly, until it
                    // reports done.
                    var asyncOperation = request.SendWebRequest();
                        
                    // Each iteration yields for 100 ms, so the main thread keeps running while the
                    // request is in flight.
                    while (!asyncOperation.isDone)
                    {
                        await FSTask.Delay(100);
                    }
                    
                    // Only a Success result is used. Network, protocol and data errors are thrown
                    // with their code.
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        // Text over 10*1024*1024 = 10,485,760 characters is rejected before being
                        // stored.
                        string jsonStr = request.downloadHandler.text;
                        // 防止收到过大的数据
                        if (jsonStr.Length > 10 * 1024 * 1024) {
                            throw new Exception($"Downloaded data too large: {jsonStr.Length}");
                        }

                        var textResp = new TextAsset(jsonStr);
                        UnityEngine.Debug.Log($"[CourseProxy] Successfully downloaded morton json, length: {jsonStr.Length}");
                        // Storing the text here is what lets DownQuestionRes go on past its
                        // blank-config check.
                        pcArgument.mortonCfg = jsonStr;
                    }
                    else
                    {
                        // The error text and HTTP response code go in the message, so a failed
                        // download can be told apart from a rejected one.
                        throw new Exception(
                            $"Failed to download morton json: {request.error}, response code: {request.responseCode}");
                    }
                }
                catch (Exception e)
                {
                    // Logged here, then rethrown with the original message wrapped.
                    UnityEngine.Debug.LogError($"[CourseProxy] Download morton json exception: {e.Message}");
                    request.Dispose();
                    throw new Exception($"morton.json配置失败: {e.Message}");
                }
            }
        }
        
        /// <summary>
        /// Two passes over the questions. The first adds up the sizes still to download, and the
        /// second downloads and extracts each one. A marker file named after the zip's md5 in each
        /// question folder records a finished extraction.
        /// </summary>
        private static async FSTask DownloadQuestion(List<Question> questions, Action<long, long> downloadCallback = null,
            Action<bool> finishCallback = null, int timeOut = 0)
        {
            try {
                // Every question folder lives under persistentDataPath/questions.
                string questionDirRoot = Path.Combine(UnityEngine.Application.persistentDataPath, "questions");
                // A trailing separator is added so the prefix check below cannot match a sibling
                // folder. Example: a file in …/questions2/x does not start with …/questions/.
                string questionDirRootFull = Path.GetFullPath(questionDirRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                long downloadTotalSize = 0;
                long lastDownloadSize = 0;
                long totalSize = 0;
                
                // The sizes of packs whose marker is missing are summed, so progress is measured
                // against what will really be downloaded.
                foreach (var question in questions) {
                    var respack = question.resourceZip;
                    if (respack != null && !string.IsNullOrEmpty(respack.zipUrl)) {
                        // The marker path is questions/{id}/{zipMd5}. A changed md5 means the
                        // marker is missing and the pack downloads again.
                        string localPath = Path.Combine(questionDirRoot, $"{question.id}", respack.zipMd5);
                        if (!File.Exists(localPath))
                        {
                            totalSize += respack.zipSize;
                        }
                    }
                }
                
                // Same rules as the first pass, so the same packs are downloaded that were
                // counted.
                foreach (var question in questions) {
                    var respack = question.resourceZip;
                    if (respack != null && !string.IsNullOrEmpty(respack.zipUrl)) {
                        string localPath = Path.Combine(questionDirRoot, $"{question.id}", respack.zipMd5);
                        // Packs that already have their marker are skipped completely.
                        if (!File.Exists(localPath)) {
                            string questionDir = Path.Combine(questionDirRoot, $"{question.id}");
                            // An old or partly extracted folder is deleted before downloading, so
                            // no stale files mix with the new pack.
                            if (Directory.Exists(questionDir)) {
                                Directory.Delete(questionDir, true);
                            }
                            Directory.CreateDirectory(questionDir);

                            // The per-file counter restarts, because the download callback reports
                            // bytes for the current file only.
                            lastDownloadSize = 0;
                            // The whole file arrives as a byte array. Progress is reported through
                            // the callback while it downloads.
                            var data = await WebRequestUtil.DownLoadFileWithTimeout(respack.zipUrl, (downloadedBytes, tmpTotalSize) =>
                            {
                                // Only the growth since the last callback is added to the running
                                // total. Example: calls at 400 and 1000 bytes add 400 and then
                                // 600.
                                downloadTotalSize += downloadedBytes - lastDownloadSize;
                                lastDownloadSize = downloadedBytes;
                                
                                downloadCallback?.Invoke(downloadTotalSize, totalSize);
                            }, "", timeOut);
                            var respBytes = data;
                            // The archive is read from memory, so the whole zip is held in RAM
                            // during extraction.
                            using (var memoryStream = new MemoryStream(respBytes))
                            {
                                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Read))
                                {
                                    foreach (var entry in archive.Entries) {
                                        var fullName = entry.FullName;
                                        // Entries whose top folder is not the question id have
                                        // that first segment replaced by the id, e.g. "pack/a.png"
                                        // for question 42 becomes "42/a.png". An entry with no '/'
                                        // is put under the id, e.g. "a.png" becomes "42/a.png".
                                        if (!fullName.StartsWith($"{question.id}")) {
                                            int idx = fullName.IndexOf('/');
                                            fullName = $"{question.id}" + (idx >= 0 ? fullName.Substring(idx) : "/" + fullName);
                                        }
                                        // The combined path is resolved, so any .. segments are
                                        // collapsed before the root prefix check.
                                        var filePath = Path.GetFullPath(Path.Combine(questionDirRoot, fullName));
                                        // Entries that would land outside the questions root are
                                        // logged and skipped.
                                        if (!filePath.StartsWith(questionDirRootFull, StringComparison.Ordinal)) {
                                            UnityEngine.Debug.LogError($"DownloadQuestion skip entry outside questions dir: {entry.FullName}");
                                            continue;
                                        }
                                        var fi = new FileInfo(filePath);
                                        // Parent folders are created as needed, including for
                                        // directory-only entries.
                                        if (!fi.Directory.Exists) {
                                            fi.Directory.Create();
                                        }
                                        // Directory entries end in a separator and so have an
                                        // empty file name. They get their folder created but no
                                        // file written.
                                        var entryName = Path.GetFileName(fullName);
                                        // Only entries with a file name are written to disk.
                                        if (!string.IsNullOrEmpty(entryName))
                                        {
                                            using (var entryStream = entry.Open())
                                            {
                                                using (var ms = new MemoryStream())
                                                {
                                                    // The entry is buffered in memory and written in one
                                                    // call, which overwrites any existing file.
                                                    entryStream.CopyTo(ms);
                                                    var buffer = ms.ToArray();
                                                    File.WriteAllBytes(filePath, buffer);
                                                }
                                            }
                                        }
                                    }

                                    // The marker is created only after every entry is extracted.
                                    // An interrupted extraction leaves no marker and is redone
                                    // next time.
                                    File.Create(Path.Combine(questionDir, respack.zipMd5)).Dispose();
                                }
                            }
                        }
                    }
                }
                
                // Reports success even when every pack was already present and nothing was
                // downloaded.
                finishCallback?.Invoke(true);
            }
            catch (Exception e) {
                // Any exception ends the whole batch and reports failure. Questions finished
                // earlier keep their markers.
                UnityEngine.Debug.LogError($"DownloadQuestion exception:{e}");
                finishCallback?.Invoke(false);
            }
            
            return;
        }

        /// <summary>
        /// Handler that ExecuteAsync assigns to IDEProxy.OnBtnMoreModuleClick. It asks the facade
        /// to show the window named PopupExtend.Morton.
        /// </summary>
        private void OnBtnMoreClick()
        {
            Facade.ShowWindowAsync("PopupExtend.Morton", null, true);
        }
    }
}
