/*
 * Opens a creative 3D project in test mode when a notification arrives. Execute resets the runner
 * flags right away, then ExecuteAsync stops any running project and, on first use of a context or
 * on a map change, loads UI packages and downloads resource nodes, offering a retry prompt. It
 * then switches to the project's Unity scene, starts the project and shows the creation popups.
 * The static resourceNameDict keeps the previous hash-to-URL map so the next open can detect
 * changed bundles. Failures feed the question template's resourceErrors counter and its OnError
 * callback.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Hetu.Block;
using Hetu.Block.UI;
using Hetu.IDE;
using Hetu.IDE.UI;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public class OpenCreativeStudentCommand : VeryCommand
    {
        /// <summary>
        /// Prefix for the log lines this command writes about changed bundle files.
        /// </summary>
        private const string TAG = "[Creation3D]";
        /// <summary>
        /// Static, so it outlives each command instance. SetResourceDict overwrites it after every
        /// resource preparation, and the next open compares the new map against it.
        /// </summary>
        public static Dictionary<string, string> resourceNameDict = new Dictionary<string, string>();

        /// <summary>
        /// Returns as soon as ExecuteAsync reaches its first await. The flags are reset first, so
        /// PrepareSnapshotResourceNodes sees IsTeachingStuido as false.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ProjectRunner.IsTeachingStuido = false;
            ProjectRunner.IsStage = false;
            UnityNativeObject.avatarCapsulePrefab = string.Empty;
            ExecuteAsync(notification);
        }

        /// <summary>
        /// Retrieves the proxy under the name "ProjectProxy", registering a new one on the first
        /// call so later calls share it.
        /// </summary>
        private ProjectProxy GetProxy()
        {
            ProjectProxy proxy;
            if (!Facade.HasProxy("ProjectProxy"))
            {
                proxy = new ProjectProxy();
                Facade.RegisterProxy(proxy);
            }
            else
            {
                proxy = Facade.RetrieveProxy("ProjectProxy") as ProjectProxy;
            }

            return proxy;
        }

        private async void ExecuteAsync(INotification notification)
        {
            // The black overlay goes in before any teardown; the TransitionCount parity check and
            // the closing Next call advance it later.
            TransitionEffect.Instance.InsertBlack();

            CloudStorage.Instance.Release();

            // The body must be a RunCreativeProjectParameter. This cast and the null-context check
            // run before the try block, so their exceptions skip the error handling below.
            var param = (RunCreativeProjectParameter)notification.Body;
            var projectContext = param.context;
            if (projectContext == null)
            {
                throw new ArgumentException("Parameter is not project bundle!");
            }
            AvatarMgr.Instance.Destroy();

            int startProgress = param.startProgress;
            ProjectProxy proxy = GetProxy();
            CreativeProject creativeProject = null;

            CourseProxy courseProxy;
            // The template comes from the current question when that is a
            // CreationMortonQuestionTemplate, otherwise from a So3D learning action. It carries
            // retryCount and resourceErrors and receives OnError.
            CreationMortonQuestionTemplate template = null;
            courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var d = courseProxy.CurQuestion?.template;
            var q = d as CreationMortonQuestionTemplate;
            if (q != null)
            {
                template = q;
            }
            else
            {
                var action = courseProxy.LearningProxy.ActionObject;
                var s03d = action as So3D;
                if (s03d != null)
                {
                    template = s03d.template;
                }
            }

            try
            {
                // Next is awaited here only when TransitionCount is even.
                if (TransitionEffect.Instance.TransitionCount % 2 == 0)
                {
                    await TransitionEffect.GetInstance().Next();
                }

                var projectRunner = ProjectRunner.Instance;
                // A context whose bundle is not ready still needs its UI packages and project-type
                // initialization; it is flagged ready further down.
                var loadBundle = !projectContext.bundleReady;
                var changeScene = false;

                creativeProject = projectContext[param.projectIndex];
                if (creativeProject == null)
                {
                    throw new ArgumentException($"Project with index {param.projectIndex} is not exist!");
                }
                if (projectRunner.Project == creativeProject)
                {
                    throw new ArgumentException("Open project error. same project.");
                }
                // The mode is forced to Test before changeScene is computed and before the Test
                // branch that starts the project and shows only the main popup.
                creativeProject.projectMode = ProjectMode.Test;
                changeScene = ((projectRunner.Project == null || projectRunner.Project.scene.AssetId != creativeProject.scene.AssetId)) && creativeProject.projectMode != ProjectMode.Test;

                // Before the running project stops, its slot in projectDatas is replaced with the
                // result of Clone(), so the context no longer points at the instance being
                // stopped.
                if (projectRunner.Project is CreativeProject creative)
                {
                    int index = projectContext.projectDatas.IndexOf(creative);
                    if (-1 != index)
                    {
                        projectContext.projectDatas[index] = creative.Clone() as CreativeProject;
                    }

                    projectRunner.StopProject();
                }

                creative = null;

                if (changeScene)
                {
                    if (!PopupLoadingMediator.IsVisible)
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                    }
                }

                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                await appProxy.RequestAdCampaignConfig();

                // Low-memory iPhones ask ChangeSceneAsync to release resources first. A bundle
                // load or map change turns this off, because that path can already pass through
                // the course scene.
                var lowMemoryScreenshot = UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && DeviceInfo.LowMemoryDevice;

                if (loadBundle || param.isChangingMap)
                {
                    lowMemoryScreenshot = false;

                    int downloadCount = 0;
                    if (loadBundle)
                    {
                        await VeryFS.Framework.Runtime.UIModule.PreloadPackageAsync("LogicStage");
                        await VeryFS.Framework.Runtime.UIModule.PreloadPackageAsync("Creation3D");

                        RegisterFairyObjectExtensions();
                        Project.InitAs(ProjectType.Creation3D);
                        // The project is read from the context again after Project.InitAs, so the
                        // later steps use the entry present after initialization.
                        creativeProject = projectContext[param.projectIndex];

                        projectContext.bundleReady = true;
                    }

                    var useLatestResources = false;
                    ResourceNode[] nodes = null;
                    if (useLatestResources)
                        nodes = await PrepareLatestResourceNodes(projectContext);
                    else
                        nodes = await PrepareSnapshotResourceNodes(projectContext);

                    // The map is read only after the nodes are prepared, so it reflects what the
                    // preparation registered.
                    var dict = VeryFS.Framework.Runtime.ResourceModule.HashName2UrlDict;

                    bool fileChanged = false;
                    // Only keys seen on a previous open count, and only when the old value ends in
                    // ".ab" and differs. Example: old "k"→"a.ab", new "k"→"b.ab" sets fileChanged;
                    // keys that are new are ignored.
                    foreach (var item in dict)
                    {
                        if (resourceNameDict.TryGetValue(item.Key, out var oldvalue))
                        {
                            if ((oldvalue != item.Value) && oldvalue.EndsWith(".ab"))
                            {
                                UnityEngine.Debug.Log($"{TAG}exist ab with diff file, key ={ item.Key}, value={item.Value}, oldvalue={oldvalue}");
                                fileChanged = true;
                            }
                        }

                    }
                    // Copies the current map so the next open compares against this one.
                    SetResourceDict(dict);

                    // A nonzero retryCount also forces this path. Switching to the "course" scene
                    // and calling ReleaseNow happens before the download.
                    if (fileChanged || template.retryCount>0)
                    {
                        await AppModule.ChangeSceneAsync("course", 0, true);
                        AbstractResourceLoader.ReleaseNow();
                    }

                    // Repeats until a download reports success or the user chooses the option that
                    // returns 0.
                    while (true)
                    {
                        downloadCount = 0;
                        try
                        {
                            var startInfo = ProjectProxy.StartDownloadResourcesAsync(nodes, (progress, message) =>
                            {
                                // The download fills 60 points of progress. Example: startProgress
                                // 20 and progress 0.5 send 50. Scene loading continues from
                                // startProgress + 60.
                                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", startProgress + (int)(progress * 60));
                                Facade.SendNotificationImmediately("UI_LOADING_TEXT", message);
                            });
                            var batchDownloader = await startInfo;
                            var downloadSuccess = batchDownloader;
                            if (downloadSuccess)
                                break;
                        }
                        catch (Exception err)
                        {
                            Debug.LogError("StartDownloadResourcesAsync error, e=" + err);
                        }

                        // A result of 0 shuts the course down and leaves without opening the
                        // project; any other result restarts the download with the same nodes.
                        var res = await HetuUtils.MsgBox(I18NEx.Str("Desc_Connection_Error"), I18NEx.Str("ConnectionErrorContent"), I18NEx.Str("Reconnect"), I18NEx.Str("BackLogin"), MsgBoxType.RetryCancel);
                        if (res == 0)
                        {
                            courseProxy.Shutdown(false);
                            return;
                        }
                    }

                    nodes = null;
                    dict = null;

                }

                IDELog.Info("[{2}] Open project: '{0}', {1}", creativeProject.name, creativeProject.fileName, notification.Type);

                // Used later for ShowRootObjects; ChangeSceneAsync derives its own names from the
                // same asset id.
                string sceneName = AssetID.GetUrl(creativeProject.scene.AssetId);



                // Passing startProgress + 60 lets scene loading fill the rest of the bar up to
                // 100.
                await ChangeSceneAsync(creativeProject.scene.AssetId, lowMemoryScreenshot, startProgress + 60);

                AudioModule.StopSoundChannel(AudioChannel.Backgroud);
                AudioModule.ChangeVolume(BlockConfig.MusicVolume, AudioChannel.Backgroud);
                AudioModule.PauseSoundChannel(AudioChannel.Backgroud, false);
                //然后显示主界面
                bool isCorrecting = VeryFS.Framework.App.AppModule.LaunchArgument is Scripts.Application.Scratch3DHomeworkCorrectionArgument;
                var popName = isCorrecting ? "PopupCreationCorrection.Creation3D" : "PopupCreationMain.Creation3D";
                SceneComponent.ShowRootObjects(sceneName, true);

                // Both windows are closed before the project starts, so they are shown again only
                // after StartProjectAsync completes.
                await HetuUtils.CloseWindow("PopupMainFramework.Hetu");
                await HetuUtils.CloseWindow(popName);

                // The non-correcting Test path shows only the main popup, without awaiting it. The
                // other path first awaits both views, then shows the framework and the chosen
                // popup.
                if (creativeProject.projectMode == ProjectMode.Test && !isCorrecting)
                {
                    await ProjectRunner.Instance.StartProjectAsync(creativeProject);
                    Facade.ShowWindowAsync("PopupCreationMain.Creation3D");
                }
                else
                {
                    await ProjectRunner.Instance.StartProjectAsync(creativeProject);
                    await Facade.RetrieveViewAsync("PopupMainFramework.Hetu");
                    await Facade.RetrieveViewAsync(popName);

                    Facade.ShowWindowAsync("PopupMainFramework.Hetu");
                    Facade.ShowWindowAsync(popName);
                    
                }
                // After a successful open, the per-file error counts and retryCount start over, so
                // the three-failure threshold restarts on the next error.
                template.resourceErrors.Clear();
                template.retryCount = 0;

                // This second Next completes the transition begun by the black overlay.
                await TransitionEffect.GetInstance().Next();

                projectRunner = null;
                appProxy = null;
                sceneName = null;
                popName = null;
            }
            catch (Exception e)
            {
                var error = e;
                UnityEngine.Debug.LogErrorFormat("[CreationMorton]LoadProject from byte[] has exception {0}\n with stack: \n {1}", error.Message,error.StackTrace);
                var retry = true;
                // An IOException whose HResult has 39 or 112 in its low 16 bits leads to the
                // disk-space prompt. Retry is true only when the dialog returns 1.
                if (error is System.IO.IOException ex && ((ex.HResult & 0xFFFF) == 39 || (ex.HResult & 0xFFFF) == 112))
                {
                    retry = await UIModule.MsgBox("提示", "磁盘空间已满\n请清理磁盘后重试", VeryFS.Framework.Runtime.MsgBoxType.RetryCancel) == 1;
                }
                else if (error is ObjectLoadException)
                {
                    UnityEngine.Debug.Log("[Creation3D]ObjectLoadError=" + error.Message);
                    // Only messages ending in ".ab" and containing "creative/" get per-file
                    // handling. Example: ".../creative/x.ab" yields the key "creative/x.ab".
                    if (error.Message.EndsWith(".ab") && error.Message.Contains("creative/"))
                    {
                        var index = error.Message.IndexOf("creative/");
                        var file = error.Message.Substring(index);
                        if (!template.resourceErrors.ContainsKey(file))
                        {
                            template.resourceErrors.Add(file,1);
                        }
                        else
                        {
                            template.resourceErrors[file]++;
                        }
                        

                        // The first two failures of the same file retry silently; from the third
                        // on, the user chooses between retry and leaving the course.
                        if (template.resourceErrors[file]>=3)
                        {
                            retry = await HetuUtils.MsgBox("提示", $"资源文件{file}损坏，是否重新下载？", "重试", "退出课程", VeryFS.Framework.Runtime.MsgBoxType.RetryCancel) == 1;
                        }
                        else
                        {
                            retry = true;
                        }

                        // Only a copy under PersistentDataPath is deleted, so that file is
                        // downloaded again; files resolved to other locations stay.
                        if (retry)
                        {
                            var ffff = ResourceModule.BundlesPathRelative + file;
                            var res = ResourceModule.GetResourceFullPath(ffff, false, out var filePath);
                            if (res == ResourceModule.ResourceLocation.PersistentDataPath)
                            {
                                if (File.Exists(filePath))
                                {
                                    File.Delete(filePath);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other object-load errors fall back to clearing the whole creative cache.
                        retry = await TryClearCache();
                    }
                }
                else
                {
                    retry = await TryClearCache();
                }

                // OnError gets the decision made above; whatever happens next depends on the
                // template.
                template?.OnError(retry);
            }
        }

        /// <summary>
        /// Sizes target to parent, reparents it, and replaces all its relations with a single size
        /// relation so it follows later parent resizes.
        /// </summary>
        private void RebindMisc(GComponent target, GComponent parent)
        {
            target.size = parent.size;
            parent.AddChild(target);
            target.relations.ClearAll();
            target.AddRelation(parent, RelationType.Size);
        }

        /// <summary>
        /// Prompts the user; on retry, it targets the creative folder under the persistent bundle
        /// path. Directory.Delete runs only when UtilityHelper.DeleteDirectory returns true, and as
        /// a non-recursive call it needs the folder empty.
        /// </summary>
        private async FSTask<bool> TryClearCache(){
            var res = await UIModule.MsgBox("提示", "进入工程失败，是否重试？", MsgBoxType.RetryCancel);
            var retry = res == 1;
            if (retry)
            {
                //强制重置缓存
                UnityEngine.Debug.Log("[Creation3D]进入其他异常，尝试清空缓存目录再次下载");
                var path = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative + "creative";
                if (UtilityHelper.DeleteDirectory(path))
                {
                    System.IO.Directory.Delete(path);
                }
            }

            return retry;
        }

        private async FSTask<ResourceNode[]> PrepareLatestResourceNodes(CreativeProjectRunContext projectContext)
        {
            return null;
        }
        /// <summary>
        /// 准备快照版的资源节点数据。
        /// 快照版即使用下载过的资源目录来直接打开项目。
        /// </summary>
        private async FSTask<ResourceNode[]> PrepareSnapshotResourceNodes(CreativeProjectRunContext projectContext)
        {
            // The library is loaded from a CloneJson copy when the solution has one, otherwise an
            // empty library is used; this happens before the nodes are initialized.
            var proxy = GetProxy();
            if (projectContext.solution.library != null)
            {
                proxy.LoadLibrary(projectContext.solution.CloneJson(projectContext.solution.library));
            }
            else
            {
                proxy.UseEmptyCreativeAssetLibrary();
            }

            var decoder = projectContext.solution;
            var resourceNodes = decoder.ResourceMapToResourceNodes();
            //加载配置文件中定义资源节点信息。
            var latestNodes = new List<ResourceNode>();
            // Every node goes through AssetLibrary.InitResource, but SceneLibrary nodes, or all
            // nodes while IsTeachingStuido is set, are left out of the returned download list.
            foreach (var resourceNode in resourceNodes)
            {
                AssetLibrary.InitResource(resourceNode);

                if (ProjectRunner.IsTeachingStuido ||
                    resourceNode.Type == MaterialType.SceneLibrary)
                {
                    continue;
                }
                latestNodes.Add(resourceNode);
            }
            return latestNodes.ToArray();
        }

        private static void RegisterFairyObjectExtensions()
        {
        }

        /// <summary>
        /// Clears and refills the same static dictionary rather than replacing it. Keys in the
        /// source are unique, so Add cannot hit a duplicate.
        /// </summary>
        public static void SetResourceDict(Dictionary<string, string> dict)
        {
            resourceNameDict.Clear();
            foreach (var data in dict)
            {
                resourceNameDict.Add(data.Key, data.Value);
            }
        }

        private static async FSTask ChangeSceneAsync(int assetId, bool tryRelease, int startProgress)
        {
            try
            {
                var facade = VeryFacade.Instance;
                string sceneName = AssetID.GetUrl(assetId);
                string sceneRootName = AssetLibrary.GetSceneName(sceneName);

                // SceneName is set before the early return, so the runner gets the scene root name
                // even when no load happens.
                ProjectRunner.Instance.SceneName = sceneRootName;
                // When the target scene is already active, progress jumps to 100 and nothing is
                // loaded.
                if (SceneManager.GetActiveScene().name == sceneRootName)
                {
                    facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                    facade.SendNotificationImmediately("UI_LOADING_TEXT", "组建运行环境...");
                    return;
                }

                // Passing through the "course" scene, then releasing loaders, unloading unused
                // assets and collecting garbage, frees memory before the new scene loads.
                if (tryRelease)
                {
                    await AppModule.ChangeSceneAsync("course", 0, true);

                    AbstractResourceLoader.ReleaseNow();
                    UnityEngine.Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                }

                facade.SendNotificationImmediately("UI_LOADING_TEXT", "加载场景...");
                //场景依赖的资源全部预加载（包含了Assets/HotfixAssets）
                var deps = AssetID.GetDependencies(assetId);
                // Dependencies load one at a time, each awaited, and all finish before the scene
                // itself starts loading.
                for (int i = 0; i < deps.Length; i++)
                {
                    var subLoader = AssetLoader.StartLoad(":" + deps[i], null, true, false);
                    await subLoader.WaitForCompletion();
                    subLoader = null;
                }

                //开始异步加载目标场景
                string loadSceneError = string.Empty;
                await SceneLoader.StartLoad(":" + sceneName, succ =>
                {
                    if (succ)
                    {
                        facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                    }
                    else
                    {
                        HotLog.Error("load scene failed:" + sceneName);
                        loadSceneError = sceneName;
                    }

                }, (progress) =>
                {
                    // Maps scene progress onto the rest of the bar. Example: startProgress 80 and
                    // progress 0.5 give 90.
                    var p = (int)(progress * (100 - startProgress)) + startProgress;
                    facade.SendNotificationImmediately("UI_LOADING_PROGRESS", p);
                }, LoadSceneMode.Single, true).WaitForCompletion();

                if (!string.IsNullOrEmpty(loadSceneError))
                    throw new ObjectLoadException(loadSceneError);

                // The UI layer is removed from the main camera's culling mask one frame after the
                // scene load completes.
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());

                UnityEngine.Camera.main.cullingMask &= ~UnityEngine.LayerMask.GetMask("UI");
            }
            catch (Exception e)
            {
                // Every failure becomes an ObjectLoadException carrying only the message, so
                // ExecuteAsync applies its per-file ".ab" handling or cache clearing to it.
                throw new ObjectLoadException(e.Message);
            }
        }
    }
}
