/*
 * Reads the morton.json of each chapter in a UnitUrlData and collects the unique SB3 file URLs
 * from its code questions. It then downloads the files that are not yet in the local sb3Cache
 * folder under the persistent data path. The URLs collect in a static list shared by all
 * instances; StartDownload clears that list when it starts and again once the files are queued.
 * Alternative CDN hosts are used only when every URL has the same host. onPrepared runs after the
 * queue is built, with FileCount set. onProgress then receives the downloaded bytes, and
 * CurFileIndex tracks the number of completed files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using File = System.IO.File;

namespace Scripts.Hotfix
{
    public class MortonUnitSB3Downloader
    {
        private const string TAG = "MortonUnitSB3Downloader";
        private const string _TAG = "[MortonUnitSB3Downloader]";
        public ulong Size { get; private set; }

        /// <summary>
        /// Static, so it is shared across instances. AddSB3Url keeps it free of duplicates.
        /// </summary>
        private static List<string> NeedDownloadSB3Urls = new List<string>();

        /// <summary>
        /// Throws if the JSON of any chapter cannot be loaded or parsed, and this happens before
        /// any download starts.
        /// </summary>
        public async FSTask StartDownload(UnitUrlData urlData, Action onPrepared, Action<ulong> onProgress)
        {
            // 不去缓存 开始从现有数据里挑选SB3路径  一定需要联网
            this.Size = 0UL;
            ClearSB3Urls();

            #region 小单元侧面使用同时下载SB3缓存;
            foreach (var urlItem in urlData.chapterUrlList)
            {
                // Skips null items and items whose arrangementID is zero or negative.
                if (null != urlItem && urlItem.arrangementID > 0)
                {
                    string path = $"course/{urlItem.arrangementID}/morton.json";
                    var loader = AssetLoader.StartLoad(path);
                    // The cast gives null when the load fails or the asset is not a TextAsset, and
                    // the check below then throws.
                    var textAsset = await loader.WaitForCompletion() as TextAsset;

                    if (null == textAsset)
                    {
                        throw new Exception($"{TAG} error read {urlItem.arrangementID}.json");
                    }
                    var unitJsonData = LitJson.JsonMapper.ToObject(textAsset.text);
                    if (unitJsonData == null)
                    {
                        throw new Exception($"{TAG} error parse {urlItem.arrangementID}.json");
                    }
                    // Wraps each entry of the "questions" array under the "data" node as a
                    // Question.
                    var unitData = new Dravilix.Morton3D.Player.Config.JsonConfig(unitJsonData["data"]);
                    var questions = unitData.ReadArray("questions")
                        .Select(i => new Dravilix.Morton3D.Player.Question(i))
                        .ToList();
                    for (int idx = 0; idx < questions.Count; idx++)
                    {
                        // 数据异常 会为null 容错
                        string fileUrl = string.Empty;
                        // Only the three code template types carry an sb3Url. A null template or
                        // any other type leaves fileUrl empty, so that question is skipped.
                        if (null != questions[idx].template && questions[idx].template is Dravilix.Morton3D.Player.PythonQuestionTemplate pythonQuestionTemplate)
                        {
                            fileUrl = pythonQuestionTemplate.CodeCommonInfo.sb3Url;
                        }
                        else if (null != questions[idx].template && questions[idx].template is Dravilix.Morton3D.Player.CPP.CPPQuestionTemplate cppQuestionTemplate)
                        {
                            fileUrl = cppQuestionTemplate.CodeCommonInfo.sb3Url;
                        }
                        else if (null != questions[idx].template && questions[idx].template is CodeQuestionTemplate wpyQuestionTemplate)
                        {
                            fileUrl = wpyQuestionTemplate.CodeCommonInfo.sb3Url;
                        }

                        if (!string.IsNullOrEmpty(fileUrl))
                        {
                            AddSB3Url(fileUrl);
                        }
                    }
                    loader = null;
                    textAsset = null;
                    unitJsonData = null;
                    unitData = null;
                    questions = null;
                }
            }
            #endregion
            #region 下载SB3
            var hosts = new AssetHosts();
            bool useMultiCdn = false;

            // Multi-CDN is considered only when it is enabled and at least one URL was collected.
            if (MultiCdnMgr.Instance.Enable && NeedDownloadSB3Urls.Count > 0)
            {
                string url = NeedDownloadSB3Urls[0];
                // The first URL, after GetRightDownloadUrl, is the one used to look up alternative
                // domains.
                url = PythonSoftUtil.GetRightDownloadUrl(url);
              
                bool isSameDomin = true;

                if (NeedDownloadSB3Urls.Count > 0)
                {
                    // Compares the host of each raw URL with the host of the first one. Any
                    // mismatch leaves hosts empty and useMultiCdn false.
                    var uri1 = new Uri(NeedDownloadSB3Urls[0]);
                    foreach (var it in NeedDownloadSB3Urls)
                    {
                        var uri2 = new Uri(it);
                        if (uri1.Host != uri2.Host)
                        {
                            isSameDomin = false;
                            break;
                        }
                    }
                }

                if (isSameDomin)
                {
                    var domains = MultiCdnMgr.Instance.TryGetMultiDomains(url);
                    // Turns on only if the lookup returned at least one domain.
                    useMultiCdn = domains.Count > 0;
                    foreach (var domine in domains)
                    {
                        hosts.AddHostDirectly(domine);
                    }
                }
            }

            var batchDownloader = new BatchDownloader(hosts, ResourceModule.PersistentDataPath, notPackage: false);
            for (int idx = 0; idx < NeedDownloadSB3Urls.Count; idx++)
            {
                // 保证url与storeUrl是对应的
                string url = NeedDownloadSB3Urls[idx];
                // Builds the same local path that GetLocalUrl gives for this URL, so a file cached
                // by an earlier run is found here.
                string storeUrl = GetLocalUrl(url); // 小单元本地的sb3路径
                // Files already on disk are not queued, so FileCount counts only the missing
                // files.
                if (File.Exists(storeUrl))
                {
                    Debug.Log($"{_TAG}当前SB3文件已经缓存过{storeUrl}");
                    continue;
                }
                else
                {
                    string url1 = url;
                    if (useMultiCdn)
                    {
                        url = PythonSoftUtil.GetRightDownloadUrl(url);
                        var uri = new Uri(url);
                        // With multi-CDN the item is queued as path plus query only, relative to
                        // the hosts added above. Otherwise the full URL is queued.
                        url1 = uri.AbsolutePath + uri.Query;
                    }
                    // The store path is passed relative to PersistentDataPath by stripping that
                    // prefix, matching the base directory given to BatchDownloader.
                    batchDownloader.AddDownloadItem(url1, string.Empty, 0, storeUrl.Replace(ResourceModule.PersistentDataPath, string.Empty), convertToStream: true);
                }
            }

            if (useMultiCdn)
            {
                batchDownloader.TrackMultiCdnCallback = new AssetDownloader.TrackMultiCdn(MultiCdnMgr.Instance.TrackMultiCdn);
            }

            // Set before onPrepared is invoked, so the callback can read the file count.
            this.FileCount = batchDownloader.pendingCount;
            this.Size = (ulong)batchDownloader.pendingCount;
            onPrepared?.Invoke();
            // The downloader already holds the queued items, so the shared list can be emptied
            // here.
            ClearSB3Urls();

            if (batchDownloader.pendingCount > 0)
            {
                // Each progress update stores the completed-file count in CurFileIndex and passes
                // the downloaded bytes to onProgress.
                await batchDownloader.Download(180, d => {
                    this.CurFileIndex = batchDownloader.completedCount;
                    onProgress(d.downloadedBytes);
                });
                // Waits a short 0.1 s after the batch finishes before the task completes.
                await new UnityEngine.WaitForSeconds(0.1f).AsTask();
            }
            #endregion
        }

        public static void ClearSB3Urls()
        {
            NeedDownloadSB3Urls.Clear();
        }
        public static void AddSB3Url(string url)
        {
            if (!NeedDownloadSB3Urls.Contains(url))
            {
                NeedDownloadSB3Urls.Add(url);
            }
        }
        public int FileCount = 0;
        public int CurFileIndex = 0;
        /// <summary>
        /// Keeps only the last folder name and the file name. For example, "x/abc/file.sb3" gives
        /// directory "x/abc", last segment "abc", and the result "abc/file.sb3". A directory with
        /// no slash is kept whole, because LastIndexOf returns -1 and the substring starts at 0.
        /// </summary>
        private static string GetFileShortPath(string url)
        {
            string base_ = Path.GetDirectoryName(url);
            base_ = base_.Replace("\\", "/");
            string base1 = base_.Substring(base_.LastIndexOf('/') + 1);
            string fileName = base1 + "/" + Path.GetFileName(url);
            return fileName;
        }

        /// <summary>
        /// For example, "x/abc/file.sb3" maps to PersistentDataPath + "sb3Cache/abc/file.sb3".
        /// </summary>
        public static string GetLocalUrl(string url)
        {
            return ResourceModule.PersistentDataPath + "sb3Cache/" + GetFileShortPath(url);
        }
        /// <summary>
        /// Creates the parent directory if it is missing, then writes the bytes. Any exception is
        /// only logged.
        /// </summary>
        public static void SaveFile(string url, byte[] bytes)
        {
            try
            {
                string baseDir = Path.GetDirectoryName(url);
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }
                File.WriteAllBytes(url, bytes);
            }
            catch (Exception e)
            {
                Debug.Log($"[LocalDataStorage]SaveFile failed, error=>{e}");
            }
        }
    }
}
