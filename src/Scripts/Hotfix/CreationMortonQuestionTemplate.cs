/*
 * Loads a creative 3D solution from the configured URL, can lay a student's saved draft over it,
 * and starts it through the ProjectRunner singleton; in fullscreen mode it hosts the solution in a
 * StageViewCreative instead. Several run contexts are kept side by side: context is the live one
 * (from the draft when one loaded), originContext is the solution as first loaded, and
 * snapshotContext is a copy taken before play that GetDraft prefers. Change tracking compares the
 * MD5 of the running project's JSON with lastMD5 and adds the sticky uploadDirty flag. The
 * constructor reads the config, ShowQuestionUI loads, Redo and Reload reset, and QuitProject
 * disposes everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Aliyun.OSS;
using BestHTTP;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Hetu.IDE;
using JetBrains.Annotations;
using LitJson;
using Newtonsoft.Json;
using Scripts.Hotfix.Proxies;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = System.Object;

namespace Scripts.Hotfix
{
    public class CreationMortonQuestionTemplate : CustomQuestionTemplate
    {
        
        /// <summary>
        /// Prefix added to most log messages from this class.
        /// </summary>
        private const string TAG = "[CreationMorton]";
        /// <summary>
        /// Sent to the IDE popup parameter when the fullscreen path starts.
        /// </summary>
        public const string TemplateName = "scratch3D";
        public const bool STORAGE_LOCAL_TEST = false;

        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // Answers for this template cannot be rebuilt from JSON, so any call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CreationMortonQuestionTemplate(IConfig config) : base(config)
        {
            // Proxies are looked up by registered name; the "as" casts give null if a proxy of
            // another type is registered, and later code uses courseProxy without a null check.
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // Starts true so the first ShowQuestionUI fetches the server draft; OnError and the
            // resource-reload branch of Redo set it false so reloads use the authored solution
            // only.
            pullDraft = true;
            // Fills solutionUrl, title and noStart from the config.
            InitCustomConfig(config);
        }

        /// <summary>
        /// In the shown code, only ExecuteFullscreenMode and Reload set both flags to true; the
        /// non-fullscreen path of ShowQuestionUI resets them and does not set them again.
        /// </summary>
        public bool LoadFinish => isCompleted && isSuccess;

        /// <summary>
        /// Built in InitCustomConfig by plain concatenation of httpPre, relativePath and suffix; it
        /// is empty when the config has no subjectUrl.
        /// </summary>
        public string solutionUrl { get; private set; }
        public string title { get; private set; }
        /// <summary>
        /// Redo and RequestDraft assign the draft through this property, while other methods write
        /// the field directly.
        /// </summary>
        public string DraftUrl
        {
            get => draftUrl;
            set => draftUrl = value;
        }
        /// <summary>
        /// Clones of the projects as loaded from solutionUrl, taken before any draft replaces
        /// context; Redo copies from these to reset a single project.
        /// </summary>
        private List<CreativeProject> originProjects = new List<CreativeProject>();

        private AppProxy appProxy;
        private CourseProxy courseProxy;
        /// <summary>
        /// The live context that is run, saved and reset; after a draft loads successfully it is
        /// the draft's context.
        /// </summary>
        private Hetu.IDE.CreativeProjectRunContext context;
        /// <summary>
        /// Captured before any draft replaces context, so it keeps the authored solution; Redo
        /// checks resources against it.
        /// </summary>
        private CreativeProjectRunContext originContext;
        /// <summary>
        /// Exists only between OnProjectBeforePlay and OnProjectBeforeStop, and only outside story
        /// mode.
        /// </summary>
        private CreativeProjectRunContext snapshotContext;
        public Dictionary<string, int> resourceErrors = new Dictionary<string, int>();
        private bool pullDraft;
        private bool isRedo;
        private string draftUrl;
        /// <summary>
        /// MD5 of the running project's JSON as recorded by SaveMD5; it stays null until the first
        /// save, so any comparison before that counts as changed.
        /// </summary>
        public string lastMD5;
        /// <summary>
        /// Once set it stays true until an upload returns a non-empty URL.
        /// </summary>
        public bool uploadDirty;
        
        // 标记是否是3D对象，目前用于处理编程题外显的devlet开启Fullscreen模式时 block点击区域错误的问题
        public bool is3DObject;
        /// <summary>
        /// Reset at the start of a load and set in the finally blocks of the fullscreen paths,
        /// whatever the outcome.
        /// </summary>
        public bool isCompleted;
        public bool isSuccess;
        /// <summary>
        /// Incremented on each retry through OnError; it is not read anywhere in this class.
        /// </summary>
        public int retryCount;
        /// <summary>
        /// Set from the config; when true, the fullscreen path calls Run on the stage view after it
        /// initializes.
        /// </summary>
        public bool noStart;

        /// <summary>
        /// 获取题目草稿
        /// </summary>
        public override async FSTask<byte[]> GetDraft()
        {
            // While a snapshot exists it is serialized instead of the live context, so a draft
            // saved during a run holds the projects as they were when play started.
            var target = snapshotContext != null ? snapshotContext : context;
            var zip = await CreativeSolutionSaver.ToBytes(target);
            return zip;
        }

        public override string GetDraftExtension()
        {
            // Matches the zip bytes from CreativeSolutionSaver and the extension
            // UploadSolutionToServer sends.
            return ".zip";
        }

        /// <summary>
        /// 显示题目UI
        /// </summary>
        public override async void ShowQuestionUI()
        {
            // This is async void, so callers cannot await it; every exception is caught here and
            // ends in a course shutdown.
            try
            {
                isCompleted = false;
                isSuccess = false;
                // project init
                Hetu.IDE.Project.InitAs(ProjectType.Creative);
                
                // Notification sent before any loading starts, including on the fullscreen path.
                VeryFacade.Instance.SendNotificationImmediately("EVENT_MORTON_STAGE_INVISIABLE");
                // Without a solution URL there is nothing to load, so the course is shut down at
                // once.
                if (string.IsNullOrEmpty(solutionUrl))
                {
                    HotLog.Debug(TAG + "Question with url not configured!");
                    await courseProxy.Shutdown();
                    return;
                }
                
                // fullScreen 模式
                if (!is3DObject && courseProxy.CurQuestion != null && courseProxy.CurQuestion.fullScreen)
                {
                    // Fullscreen loading goes through a stage view rather than ProjectRunner;
                    // is3DObject forces the normal path even when the question asks for
                    // fullscreen.
                    await ExecuteFullscreenMode();
                    return;
                }

                context = new Hetu.IDE.CreativeProjectRunContext(new CreativeProjectFile())
                {
                    mode = "1",
                };
                // Set before any draft can replace context, so it keeps pointing at the authored
                // solution.
                originContext = context;

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载工程数据...");
                if (!await LoadSolution(context, solutionUrl))
                {
                    HotLog.Debug($"{TAG}Load solution url={solutionUrl} failed!");
                    await courseProxy.Shutdown();
                    return;
                }

                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 10);

                // Story mode holds unless any project is in Coding mode; for example, with a Story
                // project and a Coding project StoryMode ends false.
                StoryMode = true;
                originProjects = new List<CreativeProject>();
                for(var i = 0; i < context.projectDatas.Count; i++)
                {
                    // Two sets of clones are made: originProjects for Redo, and initProjectDats on
                    // the context itself.
                    originProjects.Add(context.projectDatas[i].Clone() as CreativeProject);
                    context.initProjectDats.Add(context.projectDatas[i].Clone() as CreativeProject);
                    if (context.projectDatas[i].projectMode == ProjectMode.Coding)
                    {
                        StoryMode = false;
                    }
                }
                
                // 发布故事工程时关闭作业模式
                IsHomework = IsHomework && !StoryMode;

                // Drafts are fetched only for coding solutions, and only while pullDraft is set;
                // RequestDraft leaves draftUrl empty when the server has no matching draft.
                if (!StoryMode && pullDraft)
                {
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "拉取草稿数据...");
                    await RequestDraft();
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 20);
                }
                
                // A non-empty draftUrl here can also come from an earlier DraftUrl or CommitAnswer
                // assignment, not only from RequestDraft.
                if (!string.IsNullOrEmpty(draftUrl))
                {
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载草稿数据...");
                    var draftContext = new Hetu.IDE.CreativeProjectRunContext(new CreativeProjectFile())
                    {
                        mode = "1",
                    };
                    // LoadSolution has already offered retries; false here means the user gave up,
                    // and context stays the authored solution.
                    if (!await LoadSolution(draftContext, draftUrl))
                    {
                        HotLog.Debug($"{TAG}Load draft solution url={draftUrl} failed! use origin!");
                        // 加载草稿失败，回退到原始数据
                        draftUrl = string.Empty;
                    }
                    else
                    {
                        // The draft context replaces context, but originContext and originProjects
                        // still hold the authored solution.
                        context = draftContext;
                       
                        // The draft context's own initProjectDats is filled from the draft's
                        // projects, so the initial state here is the draft.
                        for (var i = 0; i < context.projectDatas.Count; i++)
                        {
                            context.initProjectDats.Add(context.projectDatas[i].Clone() as CreativeProject);
                        }
                        
                    }
                    
                    VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 30);
                }
                
                // The start project is the one whose uuid matches solution.init; if none matches,
                // the first project (index 0) is used.
                var defaultIndex = context.solution.projects.FindIndex(x => x.uuid == context.solution.init);
                if (-1 == defaultIndex) defaultIndex = 0;
                var facade = VeryFacade.Instance;
                // These callbacks are set on the runner singleton, so they replace whatever a
                // previous question registered; OnProjectEndRun is cleared.
                ProjectRunner.Instance.OnProjectResult = OnProjectResult;
                ProjectRunner.Instance.OnPrepareGoto = OnPrepareGotoProject;
                ProjectRunner.Instance.OnProjectEndRun = null;
                // The start progress is 30 because the loading steps above have already reported
                // progress up to 30.
                ProjectRunner.Instance.StartSolution("Hetu.IDE.CMD_OPEN_CREATIVEPRODUCT", RunCreativeProjectParameter.FromContext(context, defaultIndex).SetStartProgress(30));
            }
            catch (Exception e)
            {
                // Any failure above, including one rethrown from ExecuteFullscreenMode, is logged
                // here and the course is shut down.
                UnityEngine.Debug.LogError($"{TAG}Load creation solution failed!error={e}");
                await courseProxy.Shutdown();
            }
        }
        
        // 执行全屏模式的操作
        private async FSTask ExecuteFullscreenMode()
        {
            try
            {
                // Switches to the "course" scene before the IDE is told to initialize in game
                // mode.
                await AppModule.ChangeSceneAsync("course", 0, false);
                VeryFacade.Instance.SendNotification("CMD_IDE_INITIALIZED", new PopupScratch2DMorton.PopupScratch2DMortonParam(false, title, Scripts.Application.ScratchIDEProxy.IDEMode.Game, TemplateName));
                // Try fix story mode question ide slow load after OnCommitQuestion
                await new UnityEngine.WaitForEndOfFrame().AsTask();
                // The previous stage view is disposed first, so only one is bound to the IDE
                // player at a time.
                _stageView?.Dispose();
                _stageView = new StageViewCreative();
                _stageView.Init(new StageViewCreativeInitContext { url = solutionUrl });
                VeryFacade.Instance.SendNotification("EVT_SCRATCH_BIND_IDEPLAYER", _stageView);
                // Waits until the stage view is initialized before the result callback is set and
                // the view may run.
                await _stageView.WaitForInitialized();
               
                ProjectRunner.Instance.OnProjectResult = OnProjectResult;
                // When noStart is set, the project is started right away.
                if (noStart)
                {
                    _stageView.Run();
                }
                VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
                // isSuccess is set only when every step above succeeded; the finally block marks
                // completion either way, and errors are rethrown to ShowQuestionUI.
                isSuccess = true;
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ExecuteFullscreenMode failed, error={e}");
                throw;
            }
            finally
            {
                isCompleted = true;
            }
        }

        /// <summary>
        /// 跳过题目
        /// </summary>
        public override bool SkipQuestion()
        {
            return base.SkipQuestion();
        }

        public void Init()
        {
            // Destroys the object found by the audio listener name, if there is one; it does
            // nothing otherwise.
            var listener = UnityEngine.GameObject.Find(GameObjectNameDefine.AudioListener);
            if (null != listener)
            {
                UnityEngine.GameObject.Destroy(listener);
            }
        }

        public void OnProjectBeforePlay()
        {
            // Before each run outside story mode, the previous snapshot is disposed and a new one
            // is made, so at most one exists.
            if (!StoryMode)
            {
                snapshotContext?.Dispose();
                snapshotContext = new CreativeProjectRunContext(context);
                // Clones are added to the snapshot, so changes made to the live projects during
                // the run do not reach it.
                for (var i = 0; i < context.projectDatas.Count; i++)
                {
                    snapshotContext.projectDatas.Add(context.projectDatas[i].Clone() as CreativeProject);
                }
            }
        }

        public void OnProjectBeforeStop()
        {
            // With the snapshot gone, GetDraft serializes the live context again.
            snapshotContext?.Dispose();
            snapshotContext = null;
        }

        private void OnProjectResult(bool result)
        {
            // Learning records are written only when CurrentCalculusId is positive; the IDE_RESULT
            // notification is sent either way.
            var learning = courseProxy.LearningProxy;
            if (learning.CurrentCalculusId > 0)
            {
                if (result)
                {
                    // A correct result sets both isRight and calcRightCount to 1, not a running
                    // count.
                    learning.UnitLearningInfo.GetOrCreateSoValue(learning.ChapterId, learning.CurrentCalculusId, "isRight", true).value = 1;
                    learning.UnitLearningInfo.GetOrCreateSoValue(learning.ChapterId, learning.CurrentCalculusId, "calcRightCount", true).value = 1;
                }
                else
                {
                    // A wrong result increments wrongCount and copies the new total into
                    // calcWrongCount; for example, 2 becomes 3 and calcWrongCount is set to 3.
                    var value = learning.UnitLearningInfo.GetOrCreateSoValue(learning.ChapterId, learning.CurrentCalculusId, "wrongCount", true);
                    value.value = value.value + 1;
                    learning.UnitLearningInfo.GetOrCreateSoValue(learning.ChapterId, learning.CurrentCalculusId, "calcWrongCount", true).value = value.value;
                }
            }
            VeryFacade.Instance.SendNotification("IDE_RESULT", result);
        }

        private void OnPrepareGotoProject(Hetu.IDE.Project from, Hetu.IDE.Project to)
        {
            if (from is CreativeProject creativeProject && creativeProject.projectMode == ProjectMode.Coding)
            {
                // Leaving a coding project marks the upload dirty if its JSON MD5 differs from
                // lastMD5; once true, the flag is not cleared here.
                uploadDirty = uploadDirty || creativeProject.ToJsonFile().md5 != lastMD5;
            }
        }

        /// <summary>
        /// 注销问题
        /// </summary>
        public void QuitProject()
        {
            OnlineClass.InitAudioLisener(false);
            
            // Runtime execution and the runner are stopped before the contexts they use are
            // disposed.
            StopRunning();
            var project = ProjectRunner.Instance.Project;
            if (null != project)
            {
                ProjectRunner.Instance.StopProject();
            }
            
            if (context != null)
            {
                context.Dispose();
                context = null;
            }

            if (originContext != null)
            {
                originContext.Dispose();
                originContext = null;
            }

            if (originProjects != null)
            {
                foreach (var origin in originProjects)
                {
                    // Each original clone's scene is destroyed before the list is dropped; after
                    // this, originProjects is null until ShowQuestionUI runs again.
                    origin.DestroyScene();
                }
                originProjects.Clear();
                originProjects = null;
            }

            if (snapshotContext != null)
            {
                snapshotContext.Dispose();
                snapshotContext = null;
            }
        }

        public void StopRunning()
        {
            HotLog.Debug($"{TAG}QuitCreativeProject");

            var project = ProjectRunner.Instance.Project;
            // Only non-story creative projects have their creation runtime stopped.
            if (null != project && project is Hetu.IDE.CreativeProject creativeProject && creativeProject.projectMode != ProjectMode.Story)
            {
                CreationContext creationContext = VeryFS.Creation.Runtime.Object.context;
                if (creationContext.IsRunning)
                {
                    // Errors from stopping are logged and swallowed, so QuitProject goes on to
                    // dispose the contexts.
                    try
                    {
                        creationContext.Stop();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("[CloseProject]error=>" + e);
                    }
                }
            }
        }

        public void OnError(bool retry)
        {
            if (retry)
            {
                // A retry clears the draft and turns off draft pulling, so the reload uses only
                // the authored solution.
                retryCount++;
                draftUrl = string.Empty;
                pullDraft = false;
                ShowQuestionUI();
            }
            else
            {
                // Shutdown is started here without being awaited.
                courseProxy.Shutdown();
            }
        }
        
        /// <summary>
        /// 检查是否需要上传解决方案
        /// </summary>
        public bool NeedUpload()
        {
            // Checks run in order: a dirty flag returns true; story mode, no creative project, or
            // a playable project returns false; otherwise the current MD5 is compared with
            // lastMD5.
            if (uploadDirty) return true;
            if (StoryMode) return false;
            if (ProjectRunner.Instance.Project is not CreativeProject c || c.playable) return false;
           
            return c.ToJsonFile().md5 != lastMD5;
        }

        public async void Redo()
        {
            // Shares the isRedo guard with Reload, so a reset that is still running blocks another
            // Redo or Reload.
            if (isRedo) return;
            isRedo = true;
            int index = 0;
            try
            {
                // The draft is cleared so that later reloads do not apply it again.
                DraftUrl = string.Empty;

                var runner = ProjectRunner.Instance;
                var proj = runner.Project as CreativeProject;
                if (null != proj)
                {
                    // index stays 0 when no creative project is running; otherwise it is the
                    // running project's position in context.
                    index = context.projectDatas.IndexOf(proj);
                    if (-1 != index)
                    {
                        // 先检测资源是否完整，如果不完整，则重新加载
                        if (context.IsResourceChanged(originContext))
                        {
                            // When resources changed, the whole question is reloaded in the "main"
                            // scene without the draft; the return still runs the finally block
                            // while the async ShowQuestionUI continues on its own.
                            StopRunning();
                            runner.StopProject();
                            await AppModule.ChangeSceneAsync("main", 0, true);
                            originContext.bundleReady = false;
                            draftUrl = string.Empty;
                            pullDraft = false;
                            ShowQuestionUI();
                            return;
                        }

                        // The original is found by manifest uuid first, then by the same index,
                        // and finally the running project itself is used.
                        var origin = originProjects.Find(x => x.manifest.uuid == proj.manifest.uuid);
                        if (origin == null)
                        {
                            HotLog.Debug($"[CreationMorton]Find origin with uuid={proj.manifest.uuid} failed, try use index!");
                            if (index < originProjects.Count)
                            {
                                origin = originProjects[index];
                            }
                            else
                            {
                                HotLog.Debug($"[CreationMorton]Use origin from index failed, try use self!");
                                origin = proj;
                            }
                        }
                        // The clone takes the running project's context and manifest, so it
                        // replaces that project in place at the same index.
                        var clone = origin.Clone() as CreativeProject;
                        clone.ChangeContext(proj.context);
                        clone.ChangeManifest(proj.manifest);
                        context.projectDatas[index] = clone;
                    }
                }
                // Restarts the runner at the reset project's index.
                runner.FromTo(runner.Project, index, "", "");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}Redo failed, error={e}");
                // On failure the project is reopened through the IDE command, using the current
                // context and index.
                var param = RunCreativeProjectParameter.FromContext(context, index);
                VeryFacade.Instance.SendNotification("Hetu.IDE.CMD_OPEN_CREATIVEPRODUCT", param);
            }
            finally
            {
                // Every Redo marks the upload dirty and releases the guard, whether it succeeded
                // or not.
                uploadDirty = true;
                isRedo = false;
            }
        }

        public async FSTask<string> UploadSolutionToServer()
        {
            // If GetDraft returns null or the upload returns an empty string, the URL stays empty
            // and neither uploadDirty nor lastMD5 changes.
            string url = string.Empty;
            var data = await GetDraft();
            var arrayData = data;
            if (arrayData != null)
            {
                var answerStr = await courseProxy.LearningProxy
                    .UploadFile(".zip", arrayData, null, null, "");
                url = answerStr;
            }
            
            if (!string.IsNullOrEmpty(url))
            {
                uploadDirty = false;
                // Recording the MD5 after a successful upload makes NeedUpload false until the
                // project changes again.
                SaveMD5();
            }
            return url;
        }

        public void SaveMD5()
        {
            // Leaves lastMD5 unchanged when the running project is not a creative project.
            if (ProjectRunner.Instance.Project is not CreativeProject c) return;
            lastMD5 = c.ToJsonFile().md5;
        }

        /// <summary>
        /// 提交回答
        /// </summary>
        [UsedImplicitly]
        public async void CommitAnswer(IQuestionAnswer answer, EventBuilder.EventType type = EventBuilder.EventType.None)
        {
            // Story solutions do not commit answers; otherwise the answer's homework string
            // becomes draftUrl, so a later ShowQuestionUI loads it.
            if (!StoryMode)
            {
                courseProxy.CurQuestion?.CommitAnswer(answer, type);
                draftUrl = answer.ToHomework();
            }
        }


        [UsedImplicitly]
        public async void SubmitCustomHomework(string fileExt, byte[] homeworkData, Func<string, IQuestionAnswer> answerBuilder, bool force = false)
        {
            // Passed on to the course proxy without awaiting, so the caller does not see its
            // completion or errors.
            courseProxy.SubmitCustomHomework(fileExt, homeworkData, answerBuilder, force);
        }

        [UsedImplicitly]
        public async void UploadHomeworkDraft(string fileExt, byte[] homeworkData, Func<string, IQuestionAnswer> answerBuilder)
        {
            courseProxy.UploadHomeworkDraft(fileExt, homeworkData, answerBuilder);
        }

        protected void InitCustomConfig(IConfig config)
        {
            if (config != null)
            {
                // solutionUrl is reset only for a non-null config; with a null config it stays
                // null, which the IsNullOrEmpty check in ShowQuestionUI treats the same as empty.
                solutionUrl = "";
                if (config.Has("subjectUrl"))
                {
                    var subjectUrlConfig = config.Read("subjectUrl");
                    
                    if (subjectUrlConfig != null)
                    {
                        var httpPre = subjectUrlConfig.ReadString("httpPre");
                        var relativePath = subjectUrlConfig.ReadString("relativePath");
                        var suffix = subjectUrlConfig.ReadString("suffix");
                        
                        // Also sets the IDE's global OSS host as a side effect.
                        Hetu.IDE.UI.Configs.OssHost = httpPre;
                        // Plain concatenation with no separator added; for example, "A/" + "b/c" +
                        // ".zip" gives "A/b/c.zip".
                        solutionUrl = httpPre + relativePath + suffix;
                    }
                }
                
                // Uses the default title when the config has no title.
                title = config.ReadString("title", "3D编程课");
                try
                {
                    // noStart is true when the array has any elements; any exception while reading
                    // it leaves noStart false.
                    noStart = config.ReadArray("noStart").Length != 0;
                }
                catch (Exception)
                {
                    noStart = false;
                }
            }
        }
        
        private async FSTask<bool> LoadSolution(CreativeProjectRunContext context, string solutionUrl)
        {
            HotLog.Debug($"[CreationMorton]Load solution from url={solutionUrl}");
            // The file is loaded as a scene type with version checking off.
            var solutionFS = await CloudStorage.Instance.GetOrCreate<CloudFile>(solutionUrl).SetType(CloudFile.Type.Scene).SetCheckVersion(false).LoadFromCloud();
            CloudFile solutionFile = solutionFS as CloudFile;
            // On failure the user is asked to retry; choosing OK (result 1) calls this method
            // again with the same arguments, so retries continue as long as the user accepts.
            if (solutionFile.state == StorageState.Failed)
            {
                UnityEngine.Debug.Log("[CreationMorton] RunCreativeProject failed, solution is not valid");
                var r = await UIModule.MsgBox("加载失败", "拉取解决方案失败，是否重试？", MsgBoxType.OkCancel, "default");
                if (r == 1)
                {
                    return await LoadSolution(context, solutionUrl);
                }
                return false;
            }
            else
            {
                HotLog.Debug($"[CreationMorton]Load solution from url={solutionUrl} success!");
                var solutionBytes = solutionFile.file.GetBytes();
                HotLog.Debug($"[CreationMorton]Load solution get bytes");
                // Loads into the context passed in rather than the field, which is how the draft
                // gets its own separate context.
                var loadResult = await CreativeSolutionLoader.Load(solutionBytes, context);
                HotLog.Debug($"[CreationMorton]CreativeSolutionLoader load result={loadResult}");
                if (loadResult)
                {
                    // Only a successful load marks the context as a creative project.
                    context.SetProjectType(ProjectType.Creative);
                    return true;
                }
                else
                {
                    // Shows the loader's last error message and offers the same retry as a failed
                    // download.
                    var r = await UIModule.MsgBox("加载失败", CreativeSolutionLoader.LastError, MsgBoxType.OkCancel, "default");
                    if (r == 1)
                    {
                        return await LoadSolution(context, solutionUrl);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Created by ExecuteFullscreenMode and replaced by Reload.
        /// </summary>
        private StageViewCreative _stageView;

        /// <summary>
        /// The fullscreen counterpart of Redo; if no stage view exists, the call below throws, and
        /// the catch block handles it.
        /// </summary>
        public async void Reload()
        {
            if (isRedo) return;
            isCompleted = false;
            isSuccess = false;
            isRedo = true;
            try
            {
                HotLog.Debug($"{TAG}Redo");
                // The loading popup is opened only if it is not already visible, and it is hidden
                // on both success and failure.
                if (!PopupLoadingMediator.IsVisible) 
                    VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common");
                // The stage view's Redo returns the view to use from now on, which is then bound
                // to the IDE player again.
                _stageView = await _stageView.Redo() as StageViewCreative;
                VeryFacade.Instance.SendNotification("EVT_SCRATCH_BIND_IDEPLAYER", _stageView);
                await _stageView.WaitForInitialized();
                VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                // The result callback is set again because ProjectRunner is shared.
                ProjectRunner.Instance.OnProjectResult = OnProjectResult;
                isSuccess = true;
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}Reload error={e}");
                VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
            }
            finally
            {
                isRedo = false;
                isCompleted = true;
            }
        }

        public async FSTask RequestDraft()
        {
            JsonData answerJson = null;
            // Cleared first, so any early return or parse failure leaves no draft.
            draftUrl = string.Empty;
            answerJson = await courseProxy.LearningProxy.GetDraft(courseProxy.LearningProxy.CurrentCalculusId, false);
            // A canceled request shuts the course down instead of loading without a draft.
            if (WebAPI.Instance.IsRequestCanceled)
            {
                await courseProxy.Shutdown();
                return;
            }
            if (answerJson != null)
            {
                try
                {
                    var lastAnswerItem = answerJson;
                    // The server may return an array of records, in which case the last one is
                    // used; an empty array yields no draft.
                    if (answerJson != null && answerJson.IsArray)
                    {
                        if (answerJson.Count > 0)
                        {
                            lastAnswerItem = answerJson[answerJson.Count - 1];
                        }
                        else
                        {
                            lastAnswerItem = null;
                        }
                    }
                    if (lastAnswerItem != null && lastAnswerItem.ContainsKey("contentJson"))
                    {
                        // contentJson holds a JSON string, so it is parsed a second time.
                        var contentData = (JsonData)JsonMapper.ToObject((string)lastAnswerItem["contentJson"]);

                        if (contentData.ContainsKey("questionList") && contentData["questionList"].IsArray)
                        {
                            foreach (JsonData questionData in contentData["questionList"])
                            {
                                // Only the entry whose id matches the current question id is used.
                                if (questionData.ContainsKey("id") && CommonConfig.questionId == (int)questionData["id"])
                                {
                                    if (questionData.ContainsKey("answerList") && questionData["answerList"].IsArray && questionData["answerList"].Count > 0)
                                    {
                                        // Only the first answer of the first answerList entry is
                                        // checked, and it must be of type SCRATCH3D with non-empty
                                        // data.
                                        var answerData = questionData["answerList"][0]["answer"];
                                        if (answerData.IsArray && answerData.Count > 0)
                                        {
                                            var answerBasic = answerData[0];
                                            if (answerBasic["type"].ToString() == "SCRATCH3D" && answerBasic["data"].IsArray && answerBasic["data"].Count >0)
                                            {
                                                // The first data element is taken as the draft URL,
                                                // and the loop stops at the first match.
                                                DraftUrl = answerBasic["data"][0].ToString();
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
                    // Malformed draft data is logged and ignored, leaving draftUrl empty.
                    UnityEngine.Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                }
            }
        }
    }
}
