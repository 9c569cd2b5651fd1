/*
 * Runs one course session. The constructor parses course, question and checkpoint data from JSON.
 * PrecacheScene can download and load a 3D creation scene before play. Startup builds the stage
 * elements, unlock flags and variables, enters the start scene, and hooks Update and LateUpdate
 * into the app loop. Once started, Update advances the stage runners and elements, tracks idle
 * time for rest reporting, and runs any shutdown that ShutdownAsync has queued. A scene transition
 * takes two calls: PrepareEndScene fetches server values and picks nextNode, then EndScene reads
 * that nextNode to report, save progress and move the course on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using Hetu.Block;
using Hetu.IDE;
using LitJson;
using Scripts.Application;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using DG.Tweening;
using FairyGUI;
using Hetu;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// The course, its scenes and its examinations are built against this instance through
    /// Course.Build, BuildVar and the Examination constructor. Startup also sets it as the behavior
    /// tree listener on the stage runner.
    /// </summary>
    public class MortonPlayer : IPlayer, IBTListener
    {
        /// <summary>
        /// True only when the course holds a 3D creation template and the device is not a
        /// low-memory iPhone. ShutdownAsync uses it to switch back to the "course" scene.
        /// </summary>
        public bool precacheScene;
        public bool existCreation3D;

        /// <summary>
        /// Static, so all instances share it. Startup combines it with live-course state into
        /// EnableVideoStreaming, and Shutdown clears only EnableVideoStreaming.
        /// </summary>
        public static bool UseVideoStreaming = false; //是否启用视频流
        public static bool EnableVideoStreaming = false;

        private GComponent _view;
        private Course _course;

        private VideoPlayerStreaming _videoPlayerStreaming;
        private ILearningProxy _learningProxyProxy;
        private Scripts.Hotfix.LessonProxy _lessonProxy;
        private Scripts.Hotfix.GoldProxy _goldProxy;
        /// <summary>
        /// Set once in the constructor. When true, Update ticks the gold model every frame.
        /// </summary>
        private bool _isGoldUnit = false;//是否是金币单元

        public async FSTask PrecacheScene(ILearningProxy proxy)
        {
            // The low-memory flag counts only on iPhone builds. On other platforms any course with
            // a creation template is precached.
            bool lowMemoryDevice = DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;
            // The search looks up examinations, so it depends on _examinations having been filled
            // by the constructor first.
            existCreation3D = FindFirstCreationTemplate(Course.startNode) != null;
            precacheScene = existCreation3D && !lowMemoryDevice;
            
            // Without precaching, the plain "course" scene is loaded and nothing is downloaded.
            if (precacheScene == false)
            {
                await AppModule.ChangeSceneAsync("course");
                return;
            }
            
            //加载3D场景资源预缓存
            try
            {
                // If the proxy's start scene id does not resolve, the scene of the start node's
                // first child is used instead. An empty children list throws here, and the catch
                // below rethrows that as ApplicationException.
                var startScene = Course.GetScene(Course.GetStartScene(proxy));
                if (startScene == null)
                {
                    startScene = Course.startNode.children[0].scene;
                }
        
                // This second search starts from the start scene's node. It can find a different
                // template than the check above, or none, in which case the plain course scene
                // loads.
                var tpl = FindFirstCreationTemplate(Course.GetNodeBySceneId(startScene.id));
        
                if (tpl != null)
                {
                    var downloader = new Scripts.Hotfix.CreationMortonSolutionDownloader(tpl.solutionUrl);
                    var projectContext = new CreativeProjectRunContext(new CreativeProjectFile())
                    {
                        mode = "1",
                    };
                    // PrepareDownload fills projectContext. Its solution is read further down to
                    // pick the initial project.
                    var prepared = await downloader.PrepareDownload(projectContext);
                    if (!prepared)
                    {
                        throw new Exception("下载3D资源前准备失败");
                    }
        
                    // The loading UI is driven only when something needs downloading. A Size of
                    // zero goes straight to preloading the UI packages.
                    if (downloader.Size > 0uL)
                    {
                        var facade = VeryFacade.Instance;
                        facade.SendNotificationImmediately("UI_LOADING_TEXT", "下载资源...");
                        var downloaded = await downloader.StartDownload((p, txt) =>
                        {
                            // Progress p is scaled to a percentage, e.g. p = 0.35 shows 35.
                            facade.SendNotificationImmediately("UI_LOADING_PROGRESS", p * 100);
                            facade.SendNotificationImmediately("UI_LOADING_TEXT", txt);
                        });
                        
                        if (!downloaded)
                        {
                            throw new Exception("下载3D资源失败");
                        }
                    }
        
                    // Both UI packages are loaded before the scene switch starts.
                    await VeryFS.Framework.Runtime.UIModule.PreloadPackageAsync("LogicStage");
                    await VeryFS.Framework.Runtime.UIModule.PreloadPackageAsync("Creation3D");
                    // Picks the project whose uuid equals solution.init. If none matches, project
                    // 0 is used.
                    var index = projectContext.solution.projects.FindIndex(x => x.uuid == projectContext.solution.init);
                    if (-1 == index)
                    {
                        index = 0;
                    }
                    var project = projectContext[index];
                    // A startProgress of 0 makes scene loading fill the whole 0 to 100 progress
                    // range.
                    await ChangeSceneAsync(project.scene.AssetId, 0);
                }
                else
                {
                    await AppModule.ChangeSceneAsync("course");    
                }
        
            }
            catch (Exception e)
            {
                // ChangeSceneAsync wraps every scene load failure in ObjectLoadException, so a
                // failed scene load falls back to the plain course scene. Preparation and download
                // failures propagate as ApplicationException, carrying only the original message.
                if (e is ObjectLoadException)
                {
                    await AppModule.ChangeSceneAsync("course");
                }
                else
                {
                    Debug.Log($"[CreationPlayer]Download error={e}");
                    throw new ApplicationException($"{e.Message}");
                }
            }

        }

        /// <summary>
        /// Resolves the asset id to a scene, loads its dependencies one after another, then loads
        /// the scene itself. Load progress is mapped into the range from startProgress to 100. Any
        /// exception is rethrown as ObjectLoadException so PrecacheScene can fall back.
        /// </summary>
        private static async FSTask ChangeSceneAsync(int assetId, int startProgress)
        {
            try
            {

                var sceneName = AssetID.GetUrl(assetId);
                var scene = AssetLibrary.GetSceneName(sceneName);
                // If the active scene already has this name, nothing is loaded.
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != scene)
                {
                    var facade = VeryFacade.Instance;
                    facade.SendNotificationImmediately("UI_LOADING_TEXT", "加载场景...");
                    var dependencies = AssetID.GetDependencies(assetId);
                    // Each dependency is awaited before the next one starts, and all of them
                    // finish before the scene load begins.
                    foreach (var dependency in dependencies)
                    {
                        var loader = AssetLoader.StartLoad(":" + dependency);
                        await loader.WaitForCompletion();
                    }

                    var scenePaater = SceneLoader.StartLoad(":" + sceneName, succ =>
                    {
                        if (succ)
                        {
                            facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                        }
                        else
                        {
                            Scripts.Hotfix.HotLog.Error("load scene failed:" + sceneName);
                        }
                    }, progress =>
                    {
                        // Maps progress 0..1 onto startProgress..100. With startProgress 20 and
                        // progress 0.5 this gives 0.5 * 80 + 20 = 60.
                        int percent = (int)(progress * (100 - startProgress) + startProgress);
                        facade.SendNotificationImmediately("UI_LOADING_PROGRESS", percent);
                    });
                    await scenePaater.WaitForCompletion();
                    // Waits for the end of one frame after loading before touching Camera.main.
                    // Then the UI layer is removed from the camera's culling mask and the loaded
                    // scene's root objects are hidden.
                    await new WaitForEndOfFrame().AsTask();
                    UnityEngine.Camera.main.cullingMask &= ~LayerMask.GetMask("UI");
                    SceneComponent.ShowRootObjects(sceneName, false);
                }
            }
            catch (Exception e)
            {
                throw new ObjectLoadException(e.Message);
            }
        }

        /// <summary>
        /// Keyed by question id. Filled once in the constructor and read by GetQuestion.
        /// </summary>
        private readonly Dictionary<int, Question> _questions = new Dictionary<int, Question>();
        /// <summary>
        /// Keyed by checkpoint key. PrewEnterExamination enumerates it and
        /// FindFirstCreationTemplate looks entries up in it.
        /// </summary>
        private readonly Dictionary<string, Examination> _examinations = new Dictionary<string, Examination>();

        public MortonPlayer(JsonData jsonData)
        {
            // Everything below reads from the "data" member of the JSON.
            var config = new JsonConfig(jsonData["data"]);

            try
            {
                _course = new Course(config); // 初始化
            }
            catch (Exception e)
            {
                // If Course fails to build, its message is copied to the system clipboard and
                // logged, then rethrown. Construction fails rather than leaving a null course.
                UnityEngine.GUIUtility.systemCopyBuffer = e.Message;
                UnityEngine.Debug.LogError($"fail = {e.Message}");

                throw;
            }

            // Select is lazy, so each Question is created while the foreach below enumerates.
            var questions = config.ReadArray("questions").Select(i =>
            {
                var s = new Question(i);
                return s;
            } );
            foreach (var i in questions)
            {
                // Dictionary.Add throws on a repeated key, so a duplicate question id in the data
                // aborts construction.
                _questions.Add(i.id, i);
            }

            var examinations = config.ReadArray("checkpoints").Select(i =>
            {
                // Each examination receives this player while construction is still running,
                // before the proxy fields further down are set.
                var s = new Examination(this, i);
                return s;
            });

            foreach (var i in examinations)
            {
                // As with questions, a repeated checkpoint key throws from Add.
                _examinations.Add(i.key, i);
            }

            _lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as Scripts.Hotfix.LessonProxy;
            // Gold-unit status is decided only when a LessonProxy is registered; otherwise
            // _isGoldUnit stays false. AppProxy is dereferenced without a null check.
            if (_lessonProxy != null)
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as Scripts.Hotfix.AppProxy;
                var unit = appProxy.GetLearningUnit();//当前课程
                var lu = unit?.lessonLevelUnitData;//当前单元
                _isGoldUnit = _lessonProxy.IsGoldRewardUnit(lu);//是否是金币单元
            }

            _goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as Scripts.Hotfix.GoldProxy;
        }
        
        public Course Course => _course;
        public bool Started => _started;

        public VideoPlayerStreaming VideoPlayerStreaming => _videoPlayerStreaming;
        /// <summary>
        /// Set only at the end of a successful Startup and cleared in Shutdown. Update, Shutdown
        /// and ShutdownAsync all branch on it.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// Id of the node whose PrepareEndScene unlocked the next scene, or -1 if none has.
        /// </summary>
        public int LastUnlockTriggerNodeId { get; set; } = -1;
        
        /// <summary>
        /// The whole body runs inside a try that only logs. An exception therefore leaves _started
        /// false, and if it happens before the last lines, Update and LateUpdate are never
        /// registered.
        /// </summary>
        public void Startup(GComponent view, ILearningProxy learningProxyProxy)
        {
            try
            {
                _view = view;
                AVGStage.Instance.Intialize(view);
                
                // 需要全频流播放视频
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as Scripts.Hotfix.AppProxy;
                // Streaming is enabled only when the static switch is on, an AppProxy exists, and
                // the app is not in a live course.
                EnableVideoStreaming = appProxy != null && !appProxy.isInLiveCourse && UseVideoStreaming;
                if (EnableVideoStreaming)
                {
                    _videoPlayerStreaming = new VideoPlayerStreaming(this);
                }
    
                QuestionElement[] elements = new QuestionElement[]
                {
                    new ChoiceQuestionElement(),
                    new CompletionQuestionElement(),
                    new DragQuestionElement(),
                    new WireQuestionElement(),
                    new SurveyQuestionElement(),
                };
    
                // Question elements are added windowed via MakeFullScreen(false), unlike the
                // full-screen video element added after the scenes.
                foreach (var i in elements)
                {
                    i.MakeFullScreen(false);
                    AVGStage.Instance.AddElement(i);
                }
                
                _learningProxyProxy = learningProxyProxy;
                // Each scene's unlock flag comes from the chapter's unlock list. With no learning
                // process, or no list, every scene counts as unlocked. Variables are built for the
                // scene first, then for each of its objects.
                foreach (var scene in _course.scenes)
                {
                    var learningProcess = _learningProxyProxy.ChapterLearningProcess;
                    if (learningProcess != null && learningProcess.unLockScenes != null)
                    {
                        //这里第一次会有一个测试地方要必须保持这样的结构不然 第一个场景会当不足已解锁了
                        scene.isUnlocked = _learningProxyProxy.ChapterLearningProcess.unLockScenes.Contains(scene.id);    
                    }
                    else
                    {
                        scene.isUnlocked = true;    
                    }
                    
                    scene.BuildVar(this);

                    for (int i = 0; i < scene.objects.Length; i++)
                    {
                        scene.objects[i].BuildVar(this, scene);
                    }
                }
            
                var playerElement = new NewVideoPlayerElement("VideoPlayer", "Morton");
                playerElement.MakeFullScreen(); //全屏添加场景
                AVGStage.Instance.AddElement(playerElement);
            
                if (AVGStage.Instance.SupportTransition)
                {
                    AVGStage.Instance.AddElement(new TransitionElement());
                }
    
                // Course.Build runs only after all elements are on the stage and every scene's
                // variables exist.
                _course.Build(this);
    
                // The Begin event for the arrangement is reported before the start scene is
                // entered.
                _learningProxyProxy?.ReportLearningEvent(
                    EventBuilder.BuildEventJson(EventBuilder.EventType.Begin, EventBuilder.MortonObjectType.Arrangement,
                        _course.id, EventBuilder.MortonObjectType.Chapter, _learningProxyProxy.ChapterId, null));
                
                _learningProxyProxy?.TrackEvent(-1, "Arrangement", true);
    
                // Cached for IsVideoPlaying, the pause handlers and LateUpdate. The assert checks
                // that the element added above under "VideoPlayer" is found.
                _videoPlayerElement = AVGStage.Instance.GetElement("VideoPlayer") as NewVideoPlayerElement;
                UnityEngine.Debug.Assert(_videoPlayerElement != null);
                AVGStage.Instance.Runner.SetListener(this);
    
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                int startSceneId = _course.GetStartScene();
                // CourseProxy is used without a null check. Its IsAutoEnter flag chooses the Auto
                // enter type over Start.
                _course.EnterStartScene(startSceneId, courseProxy.IsAutoEnter ? Dravilix.Morton3D.Player.Config.Scene.EnterType.Auto : Dravilix.Morton3D.Player.Config.Scene.EnterType.Start);
    
                _started = true;
                
                // The frame hooks are attached last, so Update runs only after everything above
                // has succeeded.
                AppModule.onUpdate += Update;
                AppModule.onLateUpdate += LateUpdate;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("morton start up has e {0}", e);
            }
        }


        /// <summary>
        /// The finish flag says whether the course was completed. The rule proxy is notified and
        /// streaming is disabled even if Startup never finished; everything after the _started
        /// check runs only for a started session.
        /// </summary>
        public void Shutdown(bool finish)
        {
            EnableVideoStreaming = false;
            var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as Scripts.Hotfix.RuleProxy;
            ruleProxy?.OnLessonExit();
            if (!_started)
                return;

            //中间退出
            if (!finish)
            {
                // A node leave event is tracked only when the session ends early.
                var courseProxy =
                    VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                courseProxy.LearningProxy?.TrackMortonNodeLeaveEvent(finish);
            }
            _learningProxyProxy?.TrackEvent(-1, "Arrangement", false);

            // Listeners are cleared, the runner stack is cleaned and all stage elements are
            // disposed before the frame hooks are removed.
            EventDispatcher.ClearEventListeners();

            AVGStage.Instance.CleanupRunnersStack();
            AVGStage.Instance.DisposeAll();

            AppModule.onUpdate -= Update;
            AppModule.onLateUpdate -= LateUpdate;
            _started = false;


            _videoPlayerStreaming?.Dispose();
            _videoPlayerStreaming = null;
        }

        private NewVideoPlayerElement _videoPlayerElement;

        /// <summary>
        /// Counts as playing only after 0.1 s of video time, so a video that has just started is
        /// treated as not playing.
        /// </summary>
        public bool IsVideoPlaying()
        {
            return _videoPlayerElement != null && _videoPlayerElement.VideoTime > 0.1f &&
                   _videoPlayerElement.Playing;
        }
        
        /// <summary>
        /// Only pausing does anything here: passing false resumes neither the element nor the HTML
        /// videos.
        /// </summary>
        public void SetVideoPaused(bool paused)
        {
            if (_videoPlayerElement != null && _videoPlayerElement.IsPlaying && paused)
            {
                _videoPlayerElement.Paused = paused;
            }

            if (paused)
            {
                Scripts.Hotfix.HtmlVideo.PauseVideos();
            }
        }

        /// <summary>
        /// On top of pausing video, a pause enters a background rest and a resume leaves it. The
        /// gold model receives the pause state only in a gold unit.
        /// </summary>
        public void OnApplicationPaused(bool paused)
        {
            if (_videoPlayerElement != null && _videoPlayerElement.IsPlaying && paused)
            {
                _videoPlayerElement.Paused = paused;
            }
            
            if(paused)
            {
                Scripts.Hotfix.HtmlVideo.PauseVideos();
            }
            
            if (paused)
            {
                EnterRest(false);
            }
            else
            {
                LeaveRest();
            }

            AVGStage.Instance.OnApplicationPaused(paused);
            // Gold-unit status is looked up again from the current proxies instead of being read
            // from _isGoldUnit.
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as Scripts.Hotfix.LessonProxy;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as Scripts.Hotfix.AppProxy;
            var unit = appProxy.GetLearningUnit();//当前课程
            var lu = unit?.lessonLevelUnitData;//当前单元
            var bGoldUnit = lessonProxy.IsGoldRewardUnit(lu);//是否是金币单元
            if (bGoldUnit)
            {
                _goldProxy?.model.OnApplicationPaused(paused);
            }
        }
        
        /// <summary>
        /// These listener callbacks only trace node pushes and tree entry and exit, together with
        /// the runner stack depth.
        /// </summary>
        public void OnPushNode(BTNode node) { MortonLog.Trace($"=> {node.name}"); }
        public void OnPopNode(BTNode node) { }
        public void OnNodeExecuted(BTNode node) { }
        public void OnEnterTree(VeryFS.BehaviorTree.Runtime.BehaviorTree tree) { MortonLog.Trace($"EnterTree => {tree.name}, {AVGStage.Instance.Runner.StackCount}"); }
        public void OnLeaveTree(VeryFS.BehaviorTree.Runtime.BehaviorTree tree) { MortonLog.Trace($"LeaveTree=> {tree.name}, {AVGStage.Instance.Runner.StackCount}"); }

        /// <summary>
        /// Chosen by PrepareEndScene and read by EndScene. Null means no next node was found.
        /// </summary>
        public CourseNode nextNode { get; private set; } = null;
        public void AddElementToStage(StageElement element)
        {
            AVGStage.Instance.AddElement(element);
        }

        public PrepareEndSceneStatus PrepareEndSceneStatus { get; set; } = PrepareEndSceneStatus.None;

        /// <summary>
        /// First half of a scene transition: requests server values the current node's listeners
        /// need, saves progress, picks nextNode and unlocks its scene. It is async void, so callers
        /// cannot await it and must watch PrepareEndSceneStatus, which moves from None to Running
        /// to Finished. While the status is anything but None, a new call returns at once.
        /// </summary>
        public async void PrepareEndScene(Dravilix.Morton3D.Player.Config.Scene scene)
        {
            if (PrepareEndSceneStatus != PrepareEndSceneStatus.None)
            {
                // 这里还在请求()
                return;
            }
            PrepareEndSceneStatus = PrepareEndSceneStatus.Running;
            // Server requests are made only while the current node has not been passed.
            bool currentNodePassed = _course.IsCourseNodePassed(_course.CurrentNode);
            if (!currentNodePassed)
            {
                Scripts.Hotfix.HotLog.Debug("[MortonBranch]current node is not passed, request server data");
                if (GetLearningProxy() is Scripts.Hotfix.Proxies.MortonLearningProxy learningProxy
                    && learningProxy.ActionObject != null)
                {
                    var serverVarNames = new List<string>();
                    // Collects into serverVarNames the names of variables whose current listeners
                    // are of kind "ServerCalCul".
                    _course.VisitListenerCurrent("ServerCalCul", 1, serverVarNames);
                    Scripts.Hotfix.HotLog.Debug($"[MortonBranch]action object is not null, server variable count={serverVarNames.Count}, request server data");
                    var existPercentCalculBoard = _course.ExistListenerCurrent("effectiveLearningDurationPercentCalculBoard");
                    var existPercentUnit = _course.ExistListenerCurrent("effectiveLearningDurationPercentUnit");
                    // A screenshot is captured before the requests and disposed after them, and
                    // only when there is at least one thing to request.
                    if (existPercentCalculBoard || existPercentUnit || serverVarNames.Count > 0)
                    {
                        await AVGStage.Instance.CaptureScreenShot();
                        if (existPercentCalculBoard || existPercentUnit) await learningProxy.RequestEffectiveLearningDurationPercentData(_course, scene);
                        if (serverVarNames.Count > 0) await learningProxy.RequestServerCalcul(_course, serverVarNames);
                        AVGStage.Instance.DisposeScreenShot();
                    }
                }
                else
                {
                    Scripts.Hotfix.HotLog.Debug("[MortonBranch]no action object, can not request servercalc");
                }
            }
            else
            {
                Scripts.Hotfix.HotLog.Debug("[MortonBranch]current node is passed, do not request server data");
            }

            // 节点关闭体验任务更新var
            _course.UpdateCourseVarsFromSceneVars(_course.CurrentNode, _course.CurrentNode.scene?.VarMap);

            bool isShareNode = _course.CurrentNode.isShareNode;
            // Saves progress with the value 1 here. EndScene saves with 2, and JumpScene with -1.
            GetLearningProxy().SaveUnitLearningInfo(1, isShareNode);
            CourseNode next = null;
            // The next node is chosen in this order: a node pair from a PrepareCourseArgument
            // launch, then the course's GetNextNode, then UnlockNode on the current node.
            if (AppModule.LaunchArgument is PrepareCourseArgument)
            {
                PrepareCourseArgument arg = AppModule.LaunchArgument as PrepareCourseArgument;
                string curNodeStr = _course.currentNodeId.ToString();
                foreach (var nodePair in arg.data.nodePairs)
                {
                    // Each pair is text of the form "current_next", matched by a prefix test, e.g.
                    // current id 12 with pair "12_40" gives node 40. A matching pair that does not
                    // split into exactly two parts ends the search with no pick. A non-numeric
                    // second part makes Int32.Parse throw.
                    if (nodePair.StartsWith(curNodeStr))
                    {
                        string[] nodeArray = nodePair.Split('_');
                        if (nodeArray.Length != 2) 
                            break;
                        int nextNodeId = Int32.Parse(nodeArray[1]);
                        next = _course.GetNodeById(nextNodeId);
                        break;
                    }
                }
            }
            if (next == null)
            {
                next = _course.GetNextNode(_course.CurrentNode);
            }

            if (next == null)
            {
                next = _course.UnlockNode(_course.CurrentNode, false);
            }

            nextNode = next;

            // Only an existing, non-End next node with a scene is unlocked. The server is told,
            // and LastUnlockTriggerNodeId records the current node, only when UnlockScene returns
            // true.
            if (nextNode != null && nextNode.nodeType != CourseNode.Type.End && nextNode.scene != null)
            {
                if (nextNode.scene.UnlockScene())
                {
                    GetLearningProxy().SetSceneUnlock(nextNode.scene.id.ToString());
                    LastUnlockTriggerNodeId = _course?.CurrentNode?.id ?? -1;
                }
            }

            // The status becomes Finished only after Course.PrepareEndScene returns. If anything
            // above throws, it stays Running and later calls return at the guard.
            _course.PrepareEndScene(scene, true);
            PrepareEndSceneStatus = PrepareEndSceneStatus.Finished;
        }

        /// <summary>
        /// Second half of a scene transition. It relies on the nextNode that PrepareEndScene
        /// stored.
        /// </summary>
        public void EndScene(int sceneId)
        {
            var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as Scripts.Hotfix.RuleProxy;
            ruleProxy?.OnSceneExit();
            
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            courseProxy.EndScene(sceneId);

            //这里的参数_course.CurrentNode被切换了，所以先把nextNode记录下来

            //直播课处理 (未登录账号的直播课不用统计log)
            if (AppModule.IsInLiveCourse && GetLearningProxy()
                    is Scripts.Hotfix.Proxies.MortonLearningProxy learningProxy)
            {
                // In a live course, the exit is reported with next scene id -1 when there is no
                // next node or the next node is the End node.
                var currentScene = _course.GetScene(sceneId);
                bool isEnd = nextNode == null || nextNode.nodeType == Dravilix.Morton3D.Player.Config.CourseNode.Type.End;
                int nextSceneId = isEnd ? -1 : nextNode.sceneId;
                learningProxy.AppProxyHandle.ExitLiveCourseScene(sceneId, nextSceneId);
                UnityEngine.Debug.Log($"[Live Course Learning Rep] isEnd:{isEnd} curNodeId:{currentScene?.SourceId ?? -1}, curSceneId:{sceneId},  nextSceneId:{nextSceneId}");
            }

            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as Scripts.Hotfix.AppProxy;

            //设置起始进入时间
            if (GetLearningProxy() is Scripts.Hotfix.Proxies.MortonLearningProxy learningProxy2)
            {
                learningProxy2?.AppProxyHandle.SetStartEnterNodeTime();
            }
            
            // A scene with a finishClass marks the unit finished and sends the chapter end. If
            // UnitFinish is already 1, nothing is resent.
            var scene = _course.GetScene(sceneId);
            if (scene != null && scene.finishClass != null)
            {
                if (GetLearningProxy().UnitFinish != 1)
                {
                    GetLearningProxy().UnitFinish = 1;
                    GetLearningProxy().SendChapterEnd(true);
                }
            }

            CourseNode next = nextNode;
            // isShareNode is read before _course.EndScene because that call moves CurrentNode on.
            bool isShareNode = _course.CurrentNode.isShareNode;
            // A true result from Course.EndScene means the course is complete. OnCompleteCourse
            // then runs in every case, and with the finish-class flag set, completion is also
            // reported to the quest manager.
            if (_course.EndScene(next))
            {
                if (_course.hasFinishClassFlag)
                {
                    GetLearningProxy().UnitFinish = 1;
                    appProxy?.QuestManager.ReportCourseCompleted(0);
                }

                GetLearningProxy().OnCompleteCourse();
            }
            GetLearningProxy().SaveUnitLearningInfo(2, isShareNode);
        }

        /// <summary>
        /// An unknown id is logged and returns null; callers get no exception.
        /// </summary>
        public Question GetQuestion(int id)
        {
            if (_questions.TryGetValue(id, out var question))
            {
                return question;
            }
            else
            {
                MortonLog.Info("MortonPlayer.GetQuestion() {0} is not exists", id);
                return null;
            }
        }

        public Examination GetExamination(string key)
        {
            if (_examinations.TryGetValue(key, out var examination))
            {
                return examination;
            }
            else
            {
                MortonLog.Info("MortonPlayer.GetExamination() {0} is not exists", key);
                return null;
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so changes by callers affect this player.
        /// </summary>
        public Dictionary<string, Examination> GetExaminations()
        {
            return _examinations;
        }

        public ILearningProxy GetLearningProxy()
        {
            return _learningProxyProxy;
        }
        public bool IsInShareNode()
        {
            return Course != null && Course.IsInShareNode();
        }
        
        public StageElement GetElementFromStage(string name, bool showError=true)
        {
            return AVGStage.Instance.GetElement(name, showError);
        }
        
        /// <summary>
        /// The stage instance serves as the event dispatcher, the same one whose listeners Shutdown
        /// clears.
        /// </summary>
        public Dravilix.Morton3D.Runtime.EventDispatcher EventDispatcher => AVGStage.Instance;

        /// <summary>
        /// Saves progress for the current node, if there is one, before jumping, and returns
        /// Course.JumpScene's result.
        /// </summary>
        public int JumpScene(int sceneId)
        {
            if (_course.CurrentNode != null)
            {
                bool isShareNode = _course.CurrentNode.isShareNode;
                GetLearningProxy().SaveUnitLearningInfo(-1, isShareNode);
            }
            return _course.JumpScene(sceneId);
        }

        public int CurrentSceneId => _course.currentSceneId;
        public int CurrentNodeId => _course.currentNodeId;
        /// <summary>
        /// Realtime of the last detected input. It is reset whenever checking is toggled or input
        /// is seen, and compared against noActiveThreshold.
        /// </summary>
        private float _lastActiveTime = 0;
        
        
        private bool _needCheckActive = false;
        /// <summary>
        /// Switching checking off ends any rest in progress. A change in either direction restarts
        /// the idle clock, so idle time from before the switch does not count.
        /// </summary>
        public bool NeedCheckActive
        {
            get => _needCheckActive;
            set
            {
                if (_needCheckActive != value)
                {
                    MortonLog.Info("NeedCheckNoInput " + value);
                    if (value == false)
                    {
                        if (_isResting)
                        {
                            LeaveRest();
                        }
                    }
                    _needCheckActive = value;
                    _lastActiveTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Set from outside and cleared on every idle check, so it marks input for a single check.
        /// </summary>
        public bool IdeHasInput { get; set; }

        bool _isResting = false;
        bool _isForegroundNoInput = false;
        float _restStartTime;
        long _restStartTimestamp;
        /// <summary>
        /// Seconds without input before a foreground rest starts.
        /// </summary>
        const float noActiveThreshold = 60.0f; // 60s待机
        /// <summary>
        /// Starts a rest and reports it as foreground (no input) or background (app paused). A
        /// second call with the same reason does nothing. With the other reason, the current rest
        /// is reported as ended first; e.g. an idle foreground rest followed by an app pause
        /// becomes a foreground leave, then a background begin.
        /// </summary>
        void EnterRest(bool isForegroundNoInput)
        {
            if (_isResting)
            {
                if (_isForegroundNoInput != isForegroundNoInput)
                {
                    LeaveRest();
                }
                else
                {
                    return;
                }
            }

            _isResting = true;
            _isForegroundNoInput = isForegroundNoInput;
            _restStartTime = Time.realtimeSinceStartup;
            _restStartTimestamp = Scripts.Hotfix.TimeUtil.GetTimestampMillisecond();
            string strReason = isForegroundNoInput ? "foreground" : "background";
            _learningProxyProxy?.SendBeginLeaveLearning(strReason);
            MortonLog.Info("Enter rest by " + strReason);
            if (isForegroundNoInput)
            {
                Scripts.Hotfix.TimeUtil.NoInputStart();//刷新时间服务器时间
            }
        }

        /// <summary>
        /// Reports the rest's length in ms. A foreground rest begins only after 60 s without input,
        /// so those 60000 ms are added to the duration and taken off the start timestamp. Resting
        /// from realtime 100.0 to 112.5 therefore reports 12500 + 60000 = 72500 ms, starting 60 s
        /// before the recorded start.
        /// </summary>
        void LeaveRest()
        {
            if (_isResting)
            {
                _isResting = false;
                _lastActiveTime = Time.realtimeSinceStartup;
                MortonLog.Info("Leave reset " + (_isForegroundNoInput ? "foreground" : "background"));
                int duration = Mathf.RoundToInt((Time.realtimeSinceStartup - _restStartTime) * 1000.0f);
                long timestamp = _restStartTimestamp;
                if (_isForegroundNoInput)
                {
                    duration += 60000;
                    timestamp -= 60000L;
                }
                _learningProxyProxy?.SendLeaveLearning(_isForegroundNoInput ? "foreground" : "background", duration, timestamp);

                if (_isForegroundNoInput)
                {
                    Scripts.Hotfix.TimeUtil.NoInputEnd();//刷新没有操作的一分钟时间
                }
                else
                {
                    //刷新时间服务器时间
                    Scripts.Hotfix.TimeUtil.OnApplicationPaused(false);//这里设置刷新规则开始
                }
            }
        }

        void UpdateBackgroundCheck()
        {
            if(NeedCheckActive)
            {
                // Touches on the stage, any held key, or IdeHasInput count as activity. On Android
                // devices, a visible software keyboard counts too.
                bool isActive = FairyGUI.Stage.inst.touchCount > 0 || Input.anyKey || IdeHasInput;
                if (UnityEngine.Application.platform == RuntimePlatform.Android && !UnityEngine.Application.isEditor)
                {
                    // 软键盘弹出算active
                    if (UnityEngine.TouchScreenKeyboard.visible)
                    {
                        isActive = true;
                    }
                }
                IdeHasInput = false;
                // While resting, input here ends only a foreground rest. A background rest ends in
                // OnApplicationPaused(false).
                if (_isResting)
                {
                    if (_isForegroundNoInput && isActive)
                    {
                        _lastActiveTime = Time.realtimeSinceStartup;
                        LeaveRest();
                    }
                }
                else
                {
                    if (isActive)
                    {
                        _lastActiveTime = Time.realtimeSinceStartup;
                    }
                    // E.g. last input at 40.0 s realtime and now at 100.0 s gives 60.0, which
                    // reaches the threshold and starts a foreground rest.
                    float noActiveDuration = Time.realtimeSinceStartup - _lastActiveTime;
                    if (noActiveDuration >= noActiveThreshold)
                    {
                        EnterRest(true);
                    }
                }
            }
        }
        
        

        /// <summary>
        /// Order each frame: streaming, idle check, stage runners, then elements, any queued
        /// shutdown, gold model, H5 timer. In the frame that runs a queued shutdown, the gold model
        /// and rule timers still tick once afterwards.
        /// </summary>
        public void Update()
        {
            if (!_started)
                return;
            _videoPlayerStreaming?.Update();
            
            UpdateBackgroundCheck();
            
            AVGStage.Instance.UpdateRunners();
            AVGStage.Instance.UpdateElements();
            // A shutdown queued by ShutdownAsync runs here, inside the frame loop. Setting
            // _isShutdown releases ShutdownAsync from its polling.
            if (_needShutdown)
            {
                Shutdown(_shutdownIsFinish);
                _needShutdown = false;
                _isShutdown = true;
            }
            if (_isGoldUnit)
            {
                _goldProxy?.model.Update();
            }
            UpdateRuleTimers();
        }

        private float _subjectTimer = 0;
        private int _subjectSeconds = 0;
        private EventBuilder.MortonObjectType _timedSubjectType = EventBuilder.MortonObjectType.Unknown;
        /// <summary>
        /// Counts whole seconds while the current action object is an H5 item and fires
        /// "h5.duration" with the running count. A change of source type resets the count.
        /// Fractions carry over: a timer at 0.7 plus a 2.6 s frame reaches 3.3, fires twice and
        /// keeps 0.3.
        /// </summary>
        private void UpdateRuleTimers()
        {
            float dt = Time.deltaTime;

            // Detect subject type change and reset timer
            var subject = GetLearningProxy()?.ActionObject;
            var curType = subject?.SourceType ?? EventBuilder.MortonObjectType.Unknown;
            if (curType != _timedSubjectType)
            {
                _subjectTimer = 0;
                _subjectSeconds = 0;
                _timedSubjectType = curType;
            }

            if (curType == EventBuilder.MortonObjectType.H5)
            {
                _subjectTimer += dt;
                while (_subjectTimer >= 1f)
                {
                    _subjectTimer -= 1f;
                    _subjectSeconds++;
                    Scripts.Hotfix.EventManager.FireEvent("h5.duration", _subjectSeconds.ToString());
                }
            }
        }

        /// <summary>
        /// Updates the video player in the late-update pass, after the frame's Update work.
        /// </summary>
        private void LateUpdate()
        {
            if (_videoPlayerElement != null) _videoPlayerElement.UpdateVideoPlayer();
        }

        private bool _needShutdown = false;
        private bool _shutdownIsFinish = false;
        private bool _isShutdown = false;
        /// <summary>
        /// Queues a shutdown for Update to run and waits until it has run. A player that never
        /// started is shut down right away. Afterwards, a precached 3D scene is replaced by the
        /// plain "course" scene.
        /// </summary>
        public async FSTask ShutdownAsync(bool finish)
        {
            _isShutdown = false;
            _shutdownIsFinish = finish;
            _needShutdown = true;
            // When Update does not run the shutdown (_started is false), it is run here directly.
            if (!_started)
            {
                Shutdown(finish);
                _needShutdown = false;
                _isShutdown = true;
            }
            // Otherwise polls every 100 ms until Update has run the shutdown.
            while (_isShutdown == false)
            {
                await FSTask.Delay(100);
            }

            if (precacheScene)
            {
                await AppModule.ChangeSceneAsync("course");
            }
        }

        /// <summary>
        /// Pushes the examination's tree onto the stage runner. For an unknown key GetExamination
        /// returns null, and the tree access then throws.
        /// </summary>
        public void EnterExamination(string key)
        {
            AVGStage.Instance.Runner.PushTree(GetExamination(key).tree);
        }

        /// <summary>
        /// Pushes the tree of whichever examination the dictionary enumerates first. With no
        /// examinations nothing happens.
        /// </summary>
        public void PrewEnterExamination()
        {
            if (_examinations.Count <= 0)
                return;

            Examination first = _examinations.FirstOrDefault().Value;
            AVGStage.Instance.Runner.PushTree(first.tree);
        }

        /// <summary>
        /// The stage handles the lock first. The video is paused only when the lock data says the
        /// screen is locked and IsVideoPlaying is true.
        /// </summary>
        public void HandleLockScreen()
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
            AVGStage.Instance.HandleLockScreen();
            if (courseProxy.lockScreenData.LockScreen)
            {
                if (IsVideoPlaying()) 
                    SetVideoPaused(true);
            }
        }

        /// <summary>
        /// Invoked by OnSceneInit with the scene id. When it is null, no subscriber is called.
        /// </summary>
        public Action<int> OnSceneInitDelegate;
        
        public void OnSceneInit(int sceneId)
        {
            OnSceneInitDelegate?.Invoke(sceneId);
        }
        
        /// <summary>
        /// Sends an End event right away, built from the object's own type, id, parent and event
        /// data. A null object is ignored.
        /// </summary>
        public void ForceReportEndEvent(IActionObject obj)
        {
            if (obj == null)
                return;
            GetLearningProxy()?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End,
                obj.SourceType,
                obj.SourceId,
                obj.ParentType,
                obj.ParentId,
                obj.GetEventData()));
        }

        /// <summary>
        /// Preorder depth-first search. At each node it checks the template of the first "3D"
        /// object if that object is So3D, then the creation question templates in its calculus
        /// boards' examinations, then the children in order. Returns the first hit, or null.
        /// </summary>
        private Scripts.Hotfix.CreationMortonQuestionTemplate FindFirstCreationTemplate(CourseNode courseNode)
        {
            if (courseNode != null)
            {
                if (courseNode.scene != null)
                {
                    var firstObject = courseNode.scene.objects.FirstOrDefault(x => x.type == "3D");
                    if (firstObject is So3D obj3D)
                    {
                        return obj3D.template;
                    }

                    var boards = courseNode.scene.Find<SoCalculusBoard>();
                    foreach (var so in boards)
                    {
                        var examination = GetExamination(so.calculusKey);
                        if (examination != null)
                        {
                            for(var i = 0; i < examination.questions.Length; i++)
                            {
                                var q = examination.questions[i];
                                if (q.template is Scripts.Hotfix.CreationMortonQuestionTemplate)
                                {
                                    return q.template as Scripts.Hotfix.CreationMortonQuestionTemplate;
                                }
                            }
                        }
                    }
                }

                if (courseNode.children.Count > 0)
                {
                    for (int i = 0; i < courseNode.children.Count; i++)
                    {
                        var template = FindFirstCreationTemplate(courseNode.children[i]);
                        if (template != null)
                        {
                            return template;
                        }
                    }
                }
            }

            return null;
        }

        public string selfIntroductionVideo = string.Empty;
        public OnlineRes selfIntroductionVideoRes = null;

        /// <summary>
        /// Fetches the video address for the class, unit and level from AppProxy. An empty result
        /// leaves selfIntroductionVideoRes as it was.
        /// </summary>
        public async FSTask GetSceneVideoResAsync(int classId,int unitSequence,int courseLevel)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as Scripts.Hotfix.AppProxy;
            
            // 获取场景的视频资源
            selfIntroductionVideo =
                await appProxy.GetSceneVideoResAsync(classId,unitSequence,courseLevel);
            
            if (!string.IsNullOrEmpty(selfIntroductionVideo))
            {
                selfIntroductionVideoRes = new OnlineRes(selfIntroductionVideo);
            }
        }

        /// <summary>
        /// 获取场景的视频资源
        /// </summary>
        /// <returns></returns>
        public OnlineRes GetSceneVideoRes()
        {
            return selfIntroductionVideoRes;
        }
    }

}
