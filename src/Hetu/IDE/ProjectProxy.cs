// Stand-in for the block IDE's Hetu.IDE.ProjectProxy (the block IDE is not here). It lives in src/,
// not stubs/, because it is one of the app's VeryProxy objects and returns FSTask. It holds the
// asset library of the open project and fetches resource files into the local store
// (LocalResourceStore) from the disk or 127.0.0.1 only.
using System;
using System.Collections.Generic;
using Hetu.IDE;
using ScratchIDE;
using LitJson;
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Hetu.IDE
{
    /// <summary>The asset library of the open project, and the fetching of its resource files.</summary>
    public class ProjectProxy : VeryProxy
    {
        /// <summary>Fetches a batch of files; Cancel stops it between files.</summary>
        public class BatchDownloader
        {
            private readonly List<DownloadUnit> mUnits;
            private List<string> mHosts;

            public BatchDownloader(List<DownloadUnit> units)
            {
                mUnits = units;
            }

            /// <summary>Whether Cancel was called.</summary>
            public bool IsCancelled { get; private set; }

            /// <summary>
            /// Told of every try after the first of a file (a fallback host): whether it worked,
            /// why not, the address tried before and this one.
            /// </summary>
            public VeryFS.Framework.App.AssetDownloader.TrackMultiCdn TrackMultiCdnCallback { get; set; }

            /// <summary>Fetches from these hosts instead, trying them in order.</summary>
            public void RedirectHosts(List<string> hosts)
            {
                mHosts = hosts;
            }

            public void Cancel()
            {
                IsCancelled = true;
            }

            internal async FSTask<bool> Run(Action<float, string> onProgress)
            {
                for (int i = 0; i < mUnits.Count; i++)
                {
                    if (IsCancelled)
                    {
                        lastError = "Cancelled";
                        return false;
                    }
                    var unit = mUnits[i];
                    onProgress?.Invoke((float)i / Math.Max(1, mUnits.Count), unit.url);
                    if (LocalResourceStore.Has(unit.hash))
                    {
                        continue;
                    }
                    if (!await Fetch(unit))
                    {
                        return false;
                    }
                }
                onProgress?.Invoke(1f, string.Empty);
                return true;
            }

            private async FSTask<bool> Fetch(DownloadUnit unit)
            {
                var urls = new List<string>();
                if (mHosts != null && Uri.TryCreate(unit.url, UriKind.Absolute, out var uri))
                {
                    foreach (var host in mHosts)
                    {
                        urls.Add(new UriBuilder(uri) { Host = host }.Uri.ToString());
                    }
                }
                urls.Add(unit.url);
                string lastUrl = null;
                foreach (var url in urls)
                {
                    var file = CloudStorage.Instance.Create<CloudFile>(url);
                    await file.LoadFromCloud();
                    bool ok = file.state == StorageState.Completed;
                    if (lastUrl != null)
                    {
                        TrackMultiCdnCallback?.Invoke(ok, ok ? null : file.Error, lastUrl, url);
                    }
                    if (ok)
                    {
                        LocalResourceStore.Put(string.IsNullOrEmpty(unit.hash) ? Guid.NewGuid().ToString("N") : unit.hash, file.file.GetBytes());
                        return true;
                    }
                    lastError = file.Error;
                    lastUrl = url;
                }
                return false;
            }
        }

        /// <summary>Why the last fetch failed (empty after a success).</summary>
        public static string lastError = string.Empty;

        public ProjectProxy()
            : base("ProjectProxy")
        {
            AssetLibrary = new AssetLibrary();
        }

        public override string ProxyName => "ProjectProxy";

        /// <summary>The asset library of the open project.</summary>
        public AssetLibrary AssetLibrary { get; private set; }

        /// <summary>Makes the asset library from resource nodes, through the project helpers of the loaded extensions.</summary>
        public void LoadLibrary(List<ResourceNode> nodes)
        {
            AssetLibrary = new AssetLibrary();
            var configs = new List<BaseConfig>();
            foreach (var node in nodes ?? new List<ResourceNode>())
            {
                AssetLibrary.InitResource(node);
                var json = new JsonData();
                json["name"] = node.Name ?? string.Empty;
                json["iD"] = node.Id;
                json["classID"] = (int)node.Type;
                json["resource"] = node.ToJson();
                configs.Add(new AssetConfig(new JsonConfig(json)));
            }
            var assets = new List<MaterialAsset>();
            foreach (var helper in ExtensionManager.GetProjectHelpers())
            {
                helper.CreateAssets(configs, assets);
            }
            foreach (var asset in assets)
            {
                AssetLibrary.AddAsset(asset);
            }
        }

        /// <summary>Starts with an empty asset library.</summary>
        public void UseEmptyCreativeAssetLibrary()
        {
            AssetLibrary = new AssetLibrary();
        }

        /// <summary>
        /// Fetches the files of <paramref name="nodes"/> not kept yet. True when all are kept
        /// afterwards; false (see <see cref="lastError"/>) when one has no URL or cannot be had.
        /// </summary>
        public static FSTask<bool> StartDownloadResourcesAsync(ResourceNode[] nodes, Action<float, string> onProgress, Action<BatchDownloader> onStart = null)
        {
            var units = new List<DownloadUnit>();
            foreach (var node in nodes ?? Array.Empty<ResourceNode>())
            {
                if (LocalResourceStore.Has(node.Hash))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(node.Url))
                {
                    lastError = "Missing resource " + node;
                    return FSTask.FromResult(false);
                }
                units.Add(new DownloadUnit { url = node.Url, size = node.Size, hash = node.Hash });
            }
            return StartDownloadResourcesAsync(units, onProgress, onStart);
        }

        /// <summary>Fetches <paramref name="downloads"/> into the local store. True when all were fetched.</summary>
        public static FSTask<bool> StartDownloadResourcesAsync(List<DownloadUnit> downloads, Action<float, string> onProgress, Action<BatchDownloader> onStart = null)
        {
            lastError = string.Empty;
            var downloader = new BatchDownloader(downloads ?? new List<DownloadUnit>());
            onStart?.Invoke(downloader);
            return downloader.Run(onProgress);
        }
    }
}
