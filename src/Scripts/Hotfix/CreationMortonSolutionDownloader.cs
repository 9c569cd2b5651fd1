/*
 * Loads a solution file from a cloud URL, then derives the list of resource nodes that a later
 * download works through. LoadSolution fetches the bytes, trying each CDN domain in turn when
 * multi-CDN is enabled, and passes them to CreativeSolutionLoader, which fills the shared run
 * context. PrepareDownload builds the _resourceNodes array from that context and totals Size, so
 * it must finish before VisitDownloads or StartDownload are called. StartDownload hands the nodes
 * to ProjectProxy and stores the batch downloader it reports, which is what Cancel acts on.
 */
using Hetu.IDE;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CreationMortonSolutionDownloader
    {
        private const string TAG = "CreationMortonSolutionDownloader";
        /// <summary>
        /// Reset to 0 on every PrepareDownload, then the sum of node sizes whose path resolves to
        /// LocalPersistance; stays 0 when the solution fails to load.
        /// </summary>
        public UInt64 Size { get; private set; }

        // 解决方案URL
        private string _solutionUrl;

        // Set while a delete-and-refetch reload is in progress, so it happens at most once per load.
        private bool _refetchingSolution;

        public CreationMortonSolutionDownloader(string solutionUrl)
        {
            _solutionUrl = solutionUrl;
        }

        public void Cancel()
        {
            // Before StartDownload has reported a downloader this is null, so Cancel does nothing.
            _downloader?.Cancel();
        }

        public async FSTask<bool> PrepareDownload(CreativeProjectRunContext projectContext)
        {
            // Passing retry false means no retry dialog is shown, but a failed parse can still
            // trigger the one-time delete-and-refetch in LoadSolution.
            bool result = await LoadSolution(projectContext,false);
            Size = 0;

            if (result)
            {
                // With this flag false, nodes always come from the loaded solution snapshot.
                bool bUseLocalSoluton = false;
                if (bUseLocalSoluton) {
                    _resourceNodes = await PrepareLatestResourceNodes(projectContext);
                }
                else
                {
                    _resourceNodes = await PrepareSnapshotResourceNodes(projectContext);
                }

                foreach (var node in _resourceNodes)
                {
                    // Nodes without a file path add nothing to Size.
                    if (string.IsNullOrEmpty(node.FilePath))
                    {
                        continue;
                    }
                    string realPath = null;
                    // Only the returned location matters here; realPath is discarded.
                    ResourceModule.ResourceLocation eRetType = ResourceModule.GetResourceFullPath(node.FilePath, false, out realPath);
                    if (eRetType == ResourceModule.ResourceLocation.LocalPersistance)
                    {
                        Size += (ulong)node.Size;
                    }
                }
                return true;
            }

            return false;
        }

        // 加载解决方案
        public async FSTask<bool> PrepareDownload()
        {
            CreativeProjectFile projectFile = new CreativeProjectFile();
            // 和web工作环境一致的配置
            CreativeProjectRunContext projectContext = new CreativeProjectRunContext(projectFile){
                mode = "1",
                solutionOnly = true
            };
            return await PrepareDownload(projectContext);
        }

        // 资源列表
        private ResourceNode[] _resourceNodes;

        // 下载器，取消用
        private Hetu.IDE.ProjectProxy.BatchDownloader _downloader;

        // 获取下载单元集合
        public void VisitDownloads(List<DownloadUnit> downloads)
        {
            // Reads the array set by PrepareDownload; calling this first throws
            // NullReferenceException on the null field.
            foreach (var item in _resourceNodes)
            {
                item.VisitDownloadUnits(downloads);
            }
        }

        // return = true：下载成功，false：下载取消or错误
        public async FSTask<bool> StartDownload(Action<float, string> onProgress)
        {
            // The last callback captures the batch downloader as soon as it exists, so Cancel can
            // stop a download still in progress; a null onProgress is tolerated.
            bool result = await Hetu.IDE.ProjectProxy.StartDownloadResourcesAsync(
            _resourceNodes,
            (progress, message) => onProgress?.Invoke(progress, message),
            downloader => _downloader = downloader);

            return result;
        }

        // 加载解决方案
        public async FSTask<bool> LoadSolution(CreativeProjectRunContext context, bool retry = true)
        {
            HotLog.Debug($"CreationMortonSolutionDownloader" + "Load solution from url=" + _solutionUrl);
            CloudFile cloud = null;
            IStorage storage;
            string requestURL;
            List<string> multiUrlList = new List<string>();
            // multi cdn 
            if (MultiCdnMgr.Instance.Enable)
            {
                // An empty domain list falls back to the original URL, so the loop below runs at
                // least once.
                multiUrlList = MultiCdnMgr.Instance.TryGetMultiDomains(_solutionUrl, true);
                if(multiUrlList.Count == 0)
                {
                    multiUrlList.Add(_solutionUrl);
                }
                for (int i = 0; i < multiUrlList.Count; ++i)
                {
                    // Each domain gets a fresh storage via Create, unlike the GetOrCreate used for
                    // a single CDN.
                    storage = await CloudStorage.Instance.Create<CloudFile>(multiUrlList[i])
                    .SetType(CloudFile.Type.Data)
                    .SetCheckVersion(false)
                    .LoadFromCloud();
                    cloud = storage as CloudFile;

                    requestURL = "";
                    // requestURL is the domain tried before this one, for example multiUrlList[1]
                    // when i is 2, and empty on the first attempt.
                    int last_index = i - 1;
                    if (last_index >= 0 && last_index < multiUrlList.Count)
                    {
                        requestURL = multiUrlList[last_index];
                    }
                    bool requestSuccess = cloud.state == StorageState.Completed;
                    MultiCdnMgr.Instance.TrackMultiCdn(requestSuccess, cloud.Error, requestURL, multiUrlList[i]);
                    if (requestSuccess)
                    {
                        // Stop at the first success; if every domain fails, cloud holds the last
                        // attempt's result.
                        break;
                    }
                }
            }
            else // single cdn
            {
                storage = await CloudStorage.Instance.GetOrCreate<CloudFile>(_solutionUrl)
                .SetType(CloudFile.Type.Data)
                .SetCheckVersion(false)
                .LoadFromCloud();
                cloud = storage as CloudFile;
            }

            if (cloud.state != StorageState.Completed)
            {
                UnityEngine.Debug.Log("CreationMortonSolutionDownloader RunCreativeProject failed, solution is not valid");
                if (retry)
                {
                    //加载解决方案失败，重试
                    var errIndex = await VeryFS.Framework.Runtime.UIModule.MsgBox("加载失败", "拉取解决方案失败，是否重试？", MsgBoxType.YesNo);
                    // Answer index 1 reloads with the same retry flag, so the user can retry as
                    // many times as they choose.
                    if (errIndex == 1)
                        return await LoadSolution(context, retry);
                }

                return false;
            }
            HotLog.Debug($"CreationMortonSolutionDownloader" + "Load solution from url=" + _solutionUrl + " success!");

            var data = cloud.file.GetBytes();

            HotLog.Debug($"CreationMortonSolutionDownloader" + "Load solution get bytes");
            // On success the loader fills context.solution, which PrepareSnapshotResourceNodes
            // reads next.
            var result = await CreativeSolutionLoader.Load(data, context);
            HotLog.Debug($"CreationMortonSolutionDownloader" + "CreativeSolutionLoader load result="+ result);
            if (result)
            {
                // The project type is set only when the solution parsed.
                context.SetProjectType(ProjectType.Morton);
            }
            else
            {
                // 老的解决方案无法加载，则进行错误提示（弹出dialog让用户刷新）
                if (retry)
                {
                    //加载解决方案失败，重试
                    var errIndex = await VeryFS.Framework.Runtime.UIModule.MsgBox("加载失败", CreativeSolutionLoader.LastError, MsgBoxType.YesNo);
                    if (errIndex == 1)
                        return await LoadSolution(context, retry);
                    // With retry on, a declined dialog returns false without attempting the cache
                    // refetch below.
                    return result;
                }

                // 如果目前加载的解决方案无法加载，则进行刷新解决方案
                if (!_refetchingSolution && File.Exists(cloud.localUrl))
                {
                    File.Delete(cloud.localUrl);
                    CloudStorage.Instance.Release();

                    // The solution is refetched only once; a second failure returns the result.
                    _refetchingSolution = true;
                    try
                    {
                        return await LoadSolution(context, retry);
                    }
                    finally
                    {
                        // Cleared even when the reload throws, so a later load can refetch again.
                        _refetchingSolution = false;
                    }
                }
                return result;
            }
            return result;
        }

        public async FSTask<ResourceNode[]> PrepareLatestResourceNodes(CreativeProjectRunContext projectContext)
        {
            return null;
        }

        private ProjectProxy GetProxy()
        {
            // Registers one ProjectProxy with the facade on first use and retrieves the registered
            // one afterwards, so library state loaded below is shared.
            if (!VeryFacade.Instance.HasProxy("ProjectProxy"))
            {
                var proxy = new Hetu.IDE.ProjectProxy();
                VeryFacade.Instance.RegisterProxy(proxy);
                return proxy;
            }
            else
            {
                return VeryFacade.Instance.RetrieveProxy("ProjectProxy") as Hetu.IDE.ProjectProxy;
            }
        }

        // 从解决方案中预加载出资源列表
        public async FSTask<ResourceNode[]> PrepareSnapshotResourceNodes(CreativeProjectRunContext projectContext)
        {
            var proxy = GetProxy();

            if (projectContext.solution.library != null)
            {
                // The library is cloned through JSON before loading; a solution without one gets
                // an empty asset library instead.
                proxy.LoadLibrary(projectContext.solution.CloneJson(projectContext.solution.library));
            }
            else
            {
                proxy.UseEmptyCreativeAssetLibrary();
            }

            ResourceNode[] nodes = projectContext.solution.ResourceMapToResourceNodes();
            List<ResourceNode> arr = new List<ResourceNode>();
            foreach (var node in nodes)
            {
                // Every node is initialised, including those filtered out below.
                AssetLibrary.InitResource(node);
                // In teaching studio every node is skipped, giving an empty list; otherwise only
                // RemoteText nodes are left out.
                if (ProjectRunner.IsTeachingStuido || node.Type == MaterialType.RemoteText)
                {
                    continue;
                }
                arr.Add(node);
            }
            return arr.ToArray();
        }
    }
}
