/*
 * Loads and starts a creative project in stage mode when a notification carrying a
 * RunCreativeProjectParameter arrives. Execute sets the global runner flags and starts an
 * asynchronous pipeline without waiting for it. The pipeline checks the requested project,
 * prepares and downloads its resources when the bundle is opened for the first time or the map
 * changes, then loads the project's scene additively and starts the project. Loading progress and
 * text go to the UI through immediate notifications, and the outcome is recorded in the runner's
 * Status, ErrorCode and CustomMessage.
 */
#pragma warning disable IDE1006 // 命名样式

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Hetu.Block;
using Hetu.IDE;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Creation.Common;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    public partial class OpenCreativeStageCommand : VeryCommand
    {
        private const string TAG = "[OpenCreativeStageCommand]";

        /// <summary>
        /// Entry point for the notification; the flags are set here, before ExecuteAsync starts, so
        /// they hold for the whole load. ExecuteAsync is not awaited, so Execute returns while
        /// loading is still running.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ProjectRunner.IsTeachingStuido = false;
            ProjectRunner.IsStage = true;
            VeryFS.Creation.Runtime.UnityNativeObject.avatarCapsulePrefab = "unityavatarcapsulenoastar";
            ExecuteAsync(notification);
        }

        /// <summary>
        /// Returns the "ProjectProxy" registered on the facade, creating and registering one on
        /// first use so later calls get the same instance.
        /// </summary>
        private ProjectProxy GetProxy()
        {
            if (!Facade.HasProxy("ProjectProxy"))
            {
                ProjectProxy proxy = new ProjectProxy();
                Facade.RegisterProxy(proxy);
                return proxy;
            }
            else
            {
                return Facade.RetrieveProxy("ProjectProxy") as ProjectProxy;
            }
        }

        /// <summary>
        /// Every failure in the load sequence is caught below and turned into a Fault status, so
        /// callers learn the result only through the runner's state.
        /// </summary>
        private async void ExecuteAsync(INotification notification)
        {
            CreativeProject? proj = null;
            ProjectRunner projectRunner = ProjectRunner.Instance;
            try
            {
                CloudStorage.Instance.Release();
                Facade.SendNotificationImmediately("UI_LOADING_TEXT", "加载舞台区...");
                projectRunner.Status = RunnerStatus.Loading;
                // The error code is reset to 0 so the catch block can tell whether a step already
                // set a specific code before throwing.
                projectRunner.ErrorCode = 0;
                string lastError = string.Empty;
                RunCreativeProjectParameter parameter = (RunCreativeProjectParameter)notification.Body;
                CreativeProjectRunContext? projectContext = parameter.context;
                if (projectContext == null)
                {
                    throw new ArgumentException("Parameter is not project bundle!");
                }
                // load scene
                int startProgress = parameter.startProgress;
                int endProgress = parameter.endProgress;
                ProjectProxy proxy = GetProxy();

                CreativeProject project = null;
                // 关闭其他剩余特效
                await TransitionEffect.GetInstance().Next();
                ProjectRunner runner = ProjectRunner.Instance;
                // A context whose bundle is not ready is being opened for the first time; that
                // path always prepares resources and loads the scene.
                bool isOpenBundle = !projectContext.bundleReady;
                bool needLoading = isOpenBundle;

                if (isOpenBundle)
                    VeryFS.Framework.Runtime.AbstractResourceLoader.ReleaseNow();
                // 无论是重新打开内置项目还是新建项目都需要去请求广告功能配置
                AppProxy appProxyTmp =
                    VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                await appProxyTmp.RequestAdCampaignConfig();
                if (!isOpenBundle)
                {
                    // Switching within an open bundle: the target project must exist and differ
                    // from the one now running, otherwise a ProjectFileError with a message is
                    // recorded and the load aborts.
                    project = projectContext[parameter.projectIndex];
                    if (project == null)
                    {
                        projectRunner.ErrorCode = ErrorCodes.ProjectFileError;
                        projectRunner.CustomMessage = "参数异常";
                        throw new ArgumentException(string.Format("Project with index {0} is not exist!", parameter.projectIndex));
                    }

                    // 检查是否同一个项目
                    if (runner.Project == project)
                    {
                        projectRunner.ErrorCode = ErrorCodes.ProjectFileError;
                        projectRunner.CustomMessage = "不允许打开同一个项目";
                        throw new ArgumentException(string.Format("Open project error. same project."));
                    }

                    // The scene is reloaded only when nothing is running or the scene asset
                    // differs; a project that shares the current scene reuses the loaded scene.
                    needLoading = runner.Project == null || runner.Project.scene.AssetId != project.scene.AssetId;
                    if (runner.Project is CreativeProject)
                    {
                        // Before the running project is stopped, its entry in the context list is
                        // replaced by a clone, so the context keeps its own copy separate from the
                        // object the runner used.
                        int index = projectContext.projectDatas.IndexOf((CreativeProject)runner.Project);
                        if (index != -1)
                        {
                            // 反射Json时解析Rect是结构体，需要复制赋值
                            projectContext.projectDatas[index] = (CreativeProject)runner.Project.Clone();
                        }
                        runner.StopProject();
                    }
                }
                // Resource preparation runs on a first open or when the caller flags a map change;
                // a plain switch inside a ready bundle skips straight to scene handling.
                if (isOpenBundle || parameter.isChangingMap)
                {
                    if (isOpenBundle)
                    {
                        // 打开内置项目
                        // 多人模式下需要提前加载角色界面
                        await UIModule.PreloadPackageAsync("LogicStage");
                        Project.InitAs(ProjectType.Stage);
                        project = projectContext[parameter.projectIndex];
                        // Marks the bundle ready so later notifications for this context take the
                        // project-switch path.
                        projectContext.bundleReady = true;
                    }

                    // 解析资源
                    bool useLatestResources = false;
                    ResourceNode[] resourceNodes;
                    if (useLatestResources)
                    {
                        resourceNodes = await PrepareLatestResourceNodes(projectContext);
                    }
                    else
                    {
                        resourceNodes = await PrepareSnapshotResourceNodes(projectContext);
                    }

                    // 检查是否存在assetbundle里出现相同的key而文件级别不同的情况，有可能是学生提交作品后有新资源add进打包配置，但未清除这些资源的缓存，因为这些文件可能会被相同asset id的文件替换。比如：老师重新打包的成品中有两个资源A/B在一个ab中，但是学生端老师传过来的资源中有资源C在ab里
                    Dictionary<string, string> newDictUrl = ResourceModule.HashName2UrlDict;
                    bool releaseAbImmediately = false;
                    foreach (var kvp in newDictUrl)
                    {
                        string preUrl;
                        if (OpenCreativeStudentCommand.resourceNameDict.TryGetValue(kvp.Key, out preUrl))
                        {
                            if (preUrl != kvp.Value && preUrl.EndsWith(".ab"))
                            {
                                Debug.Log(TAG + "exist ab with diff file, key =" + kvp.Key + ", value=" + kvp.Value + ", oldvalue=" + preUrl);
                                releaseAbImmediately = true;
                            }
                        }
                    }
                    // The new map is stored only after the comparison, so the next load compares
                    // against this one.
                    OpenCreativeStudentCommand.SetResourceDict(newDictUrl);
                    if (releaseAbImmediately)
                        VeryFS.Framework.Runtime.AbstractResourceLoader.ReleaseNow();

                    // 加载作品资源
                    bool success = await ProjectProxy.StartDownloadResourcesAsync(resourceNodes, (progress, message) =>
                    {
                        // Downloading fills the first 80% of the caller's range. With
                        // startProgress 10 and endProgress 90, download progress 0.5 reports 10 +
                        // 80 * 0.8 * 0.5 = 42.
                        Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", (int)(startProgress + (int)((endProgress - startProgress) * 0.8 * progress)));
                        Facade.SendNotificationImmediately("UI_LOADING_TEXT", message);
                    });
                    if (!success)
                    {
                        projectRunner.ErrorCode = ErrorCodes.NetworkError;
                        throw new Exception("下载资源失败");
                    }
                }

                IDELog.Info("[{2}] Open project: '{0}', {1}", project.name, project.fileName, notification.Type);

                // The scene URL derived from the asset id is used both to load the scene and to
                // show its root objects.
                string relativeSceneName = AssetID.GetUrl(project.scene.AssetId);
                if (needLoading)
                {
                    //加载地图
                    await LoadSceneAdditiveAsync(relativeSceneName, startProgress + (int)((endProgress - startProgress) * 0.8), startProgress + (int)((endProgress - startProgress) * 0.9));
                    // 隐藏场景摄像机的UI图层
                    Camera.main.cullingMask &= ~LayerMask.GetMask("UI");
                }
                else
                {
                    // When the scene is kept, the bar jumps straight to endProgress and the method
                    // waits briefly before the project starts.
                    Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", endProgress);
                    // 组建
                    Facade.SendNotificationImmediately("UI_LOADING_TEXT", "组建运行环境...");
                    await FSTask.Delay(1);
                }

                // 加载配置的背景音效
                AudioModule.StopSoundChannel(AudioChannel.BGM);
                AudioModule.ChangeVolume(BlockConfig.MusicVolume, new AudioChannel[] { AudioChannel.BGM });
                AudioModule.PauseSoundChannel(AudioChannel.BGM, false);

                // 需要先设置项目模式，然后运行项目，不然内部实现无法正确区分运行模式
                project.projectMode = ProjectMode.Play;
                // 显示地图RootNode
                SceneComponent.ShowRootObjects(relativeSceneName, true);
                await ProjectRunner.Instance.StartProjectAsync(project); // 正式进入作品
                await TransitionEffect.GetInstance().Next(); // 开启新作品的场景特效
                projectRunner.Status = RunnerStatus.Running;
            }
            catch (Exception e)
            {
                // Status becomes Fault here; a specific code already set by an earlier step is
                // kept, and any other exception is reported as ProjectFileError with its message.
                Debug.LogErrorFormat("[CreationLoader]LoadProject from byte[] has exception {0}\n with stack: \n {1}", e.Message, e.StackTrace);
                projectRunner.Status = RunnerStatus.Fault;
                if (projectRunner.ErrorCode == ErrorCodes.None)
                {
                    projectRunner.ErrorCode = ErrorCodes.ProjectFileError;
                    projectRunner.CustomMessage = e.Message;
                }
                System.IO.IOException io = e as System.IO.IOException;
                // Only the low 16 bits of HResult are compared, so an IOException whose code
                // matches either value is reported as IOException, replacing any code set earlier.
                if (io != null && ((io.HResult & 0xffff) == 0x27 || (io.HResult & 0xffff) == 0x70))  // ERROR_HANDLE_DISK_FULL
                {
                    projectRunner.ErrorCode = ErrorCodes.IOException;
                }
            }
        }

        // 使用最新的素材库数据
        private async FSTask<ResourceNode[]> PrepareLatestResourceNodes(CreativeProjectRunContext projectContext)
        {
            // Builds the resource list from the solution's resource map after loading the library
            // into the proxy, or an empty library when the solution has none.
            var proxy = GetProxy();

            if (projectContext.solution.library != null)
            {
                proxy.LoadLibrary(projectContext.solution.CloneJson(projectContext.solution.library));
            }
            else
            {
                proxy.UseEmptyCreativeAssetLibrary();
            }

            ResourceNode[] resourceNodes = projectContext.solution.ResourceMapToResourceNodes();
            List<ResourceNode> validLocalResources = new List<ResourceNode>();
            foreach (ResourceNode item in resourceNodes)
            {
                AssetLibrary.InitResource(item);
                // 在播放模式下不加载Ethos引用的资源
                if (!ProjectRunner.IsTeachingStuido && item.Type == MaterialType.Ethos)
                    continue;
                validLocalResources.Add(item);
            }
            return validLocalResources.ToArray();
        }

        // 得到快照资源列表
        private async FSTask<ResourceNode[]> PrepareSnapshotResourceNodes(CreativeProjectRunContext projectContext)
        {
            var proxy = GetProxy();
            List<ResourceNode> items = new List<ResourceNode>();
            // 尝试加载快照
            if (projectContext.solution.library != null)
            {
                proxy.LoadLibrary(projectContext.solution.CloneJson(projectContext.solution.library));
            }
            else
            {
                proxy.UseEmptyCreativeAssetLibrary();
            }
            // 初始化素材库
            if (projectContext.solution.library != null)
            {
                foreach (var key in projectContext.solution.library)
                {
                    AssetLibrary.InitResource(key);
                    items.Add(key);
                }
            }
            // 加载存储文件
            List<ResourceNode> walk = new List<ResourceNode>();
            foreach (ResourceNode item in projectContext.solution.storage)
            {
                // Entries are matched by Id, so a storage node that duplicates a library entry is
                // skipped even if its hash differs.
                if (!items.Exists(x => x.Id == item.Id))
                {
                    if (VeryFS.Framework.Runtime.ResourceModule.IsResourceExist(item.Hash))
                    {
                        AssetLibrary.InitResource(item);
                        items.Add(item);
                    }
                    else
                    {
                        walk.Add(item);
                    }
                }
            }
            //校验File大小， 如果File曾经更新过，使用更新的资源
            if (walk.Count != 0)
            {
                // The callback receives a hash; it looks that hash up in storage and takes the
                // node only if the resource exists locally, its size is non-zero, and the size
                // equals the local resource size.
                FilterUpdated(walk,
                    (string hash) =>
                    {
                        HotLog.Debug(TAG,"[OpenProject] File diff " + hash);
                        ResourceNode? newNode = projectContext.solution.storage.Find((ResourceNode item) => { return item.Hash == hash; });
                        if (newNode != null && VeryFS.Framework.Runtime.ResourceModule.IsResourceExist(newNode.Hash) && 0 != newNode.Size && newNode.Size == VeryFS.Framework.Runtime.ResourceModule.GetResourceSize(newNode.Hash))
                        {
                            // 使用project中提供的hash值
                            var index = items.FindIndex((item) => { return item.Hash == hash; });
                            // A node with the same hash already in the list is replaced in place;
                            // otherwise the new node is initialised and added.
                            if (-1 == index)
                            {
                                AssetLibrary.InitResource(newNode);
                                items.Add(newNode);
                            }
                            else
                            {
                                items[index] = newNode;
                            }
                        }
                        // 缺少资源不做硬性处理--不潜在的导致Load掉后当前project的Load也挂
                    }
                );
            }
            // Missing resources are not treated as errors; they are just absent from the returned
            // array.
            return items.ToArray();
        }

        /// <summary>
        /// 异步加载场景
        /// </summary>
        private async FSTask LoadSceneAdditiveAsync(string sceneName, int startProgress, int endProgress)
        {
            // Any previously added scene is unloaded first, so only one additive project scene is
            // loaded at a time.
            MonoSingleton<ProjectRunner>.Instance.UnloadAddtiveScene();
            Facade.SendNotificationImmediately("UI_LOADING_TEXT", "加载场景...");
            // The scene name is given a ":" prefix before it goes to the loader. A failed load is
            // only logged, and the method still continues after completion.
            SceneLoader sceneLoader = SceneLoader.StartLoad(":" + sceneName, (bool succ) =>
            {
                if (succ)
                {
                    HotLog.Debug(TAG+"Load scene "+ sceneName+" success");
                    Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", endProgress);
                }
                else
                {
                    HotLog.Error("load scene failed:" + sceneName);
                }
            }, (float progress) =>
            {
                // Maps loader progress 0–1 into the given range; with 74 and 82, progress 0.5
                // reports 0.5 * 8 + 74 = 78.
                int progressNew = (int)(progress * (endProgress - startProgress) + startProgress);
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", progressNew);
            });
            await sceneLoader.WaitForCompletion();
            // 等待一帧
            await new WaitForEndOfFrame().AsTask();
            // 设置当前场景
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneLoader.sceneName);
            // The scene is made active only if it can be found by the loader's name, so a failed
            // load leaves the active scene unchanged.
            if (scene.IsValid())
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
            // The loader and scene name are kept on the runner so a later call can unload this
            // scene.
            MonoSingleton<ProjectRunner>.Instance.SceneLoader = sceneLoader;
            MonoSingleton<ProjectRunner>.Instance.SceneName = sceneLoader.sceneName;
        }
    }
}
