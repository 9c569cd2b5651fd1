/*
 * Collects the extra files that a unit's programming questions need and downloads the ones not yet
 * cached into the persistent data folder. StartDownload reads each chapter's morton.json through
 * AssetLoader and turns each question into file entries by template type. It queues those entries
 * in a static list through AddFilesUrl. It then chooses CDN hosts when every url shares one host,
 * hands uncached files to a BatchDownloader, reports the file count through onPrepared, clears the
 * list and awaits the download while reporting bytes. GetLocalUrl and GetFileShortPath map a url
 * to its cache path, both for the cache check and as the download target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Player.CPP;
using Dravilix.Morton3D.Player.CppNew;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using LitJson;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class MortonUnitIDEFileDownloader
    {
        private const string TAG = "MortonUnitIDEFileDownloader";
        private const string _TAG = "[MortonUnitIDEFileDownloader]";
        /// <summary>
        /// FileCount and CurFileIndex are only written by StartDownload. FileCount is the number of
        /// queued downloads, and CurFileIndex is the downloader's completed count, refreshed on
        /// each progress callback.
        /// </summary>
        public int FileCount = 0;
        public int CurFileIndex = 0;
        public ulong Size { get; private set; }

        /// <summary>
        /// When the flag is off the url comes back untouched, with no timestamp. Otherwise a ".txt"
        /// or ".js" ending becomes "-v0.json". For example, "a/b.js" becomes
        /// "a/b-v0.json?t=&lt;ticks&gt;". Replace acts on every occurrence of the extension in the
        /// url, not only the ending. A ".txt" url ends in ".json" after the first step, so the
        /// ".js" step does not fire on it.
        /// </summary>
        public string GetJSFileNewUrl(string jsUrl)     //主要用于处理js格式的转换，由原来.js格式改为现在的.json格式
        {
            if (!GlobalDefine.isUseNewJsLogic)
            {
                return jsUrl;
            }
            string fileUrl = jsUrl;
            if (string.IsNullOrEmpty(fileUrl))
            {
                return string.Empty;
            }
            if(fileUrl.EndsWith(".txt"))        // .txt文件，之前没用，但现在有，所以也要检测是否是txt格式
            {
                fileUrl = fileUrl.Replace(".txt", "-v0.json");
            }
            if (fileUrl.EndsWith(".js"))
            {
                fileUrl = fileUrl.Replace(".js", "-v0.json");
            }

            // The ticks value differs on each call. GetLocalUrl cuts the url at the '?' whenever
            // it contains "?t=", so the local cache path stays the same across calls.
            fileUrl = string.Format("{0}?t={1}", fileUrl, DateTime.Now.Ticks);
            return fileUrl;
        }

        /// <summary>
        /// Throws if a chapter's morton.json cannot be loaded or parsed. Nothing is downloaded in
        /// that case, because queuing finishes before any download starts.
        /// </summary>
        public async FSTask StartDownload(UnitUrlData urlData, Action onPrepared, Action<ulong> onProgress)
        {
            Size = 0;
            ClearFilesUrls();   //这两个ClearFilesUrls，前面那个是清理以前的静态列表，后面那个是防止代码异常时没有清理，所以提前清理下以前残留的数据。上次用过的列表有时会因为发布的环境或其他原因没能及时清理掉。
            for (var chapterIndex = 0; chapterIndex < urlData.chapterUrlList.Count; chapterIndex++)
            {
                var chapterUrlData = urlData.chapterUrlList[chapterIndex];
                // Chapters that are null or have an arrangementID of zero or less add no files.
                if (chapterUrlData == null || chapterUrlData.arrangementID <= 0)
                    continue;

                #region 试验章节下载
                var jsonConfigLoader = AssetLoader.StartLoad($"course/{chapterUrlData.arrangementID}/morton.json");
                var textAsset = await jsonConfigLoader.WaitForCompletion() as TextAsset;
                if (textAsset == null)
                    throw new Exception($"{TAG} error read {chapterUrlData.arrangementID}.json");
                var json = JsonMapper.ToObject(textAsset.text);
                if (json == null)
                    throw new Exception($"{TAG} error parse {chapterUrlData.arrangementID}.json");
                var jsonConfig = new JsonConfig(json["data"]);
                // Each entry of data.questions becomes a Question. Only its template type decides
                // which files are queued.
                var questions = jsonConfig.ReadArray("questions").Select(i => new Question(i)).ToList();

                for (var i = 0; i < questions.Count; i++)
                {
                    // The template checks run in this order: Python goes to PythonCache, CPP to
                    // CppCache, CPPNew to CppNewCache, and program reading to ReadCode. Only the
                    // grammar judgement url passes through GetJSFileNewUrl, so project urls keep
                    // their original name and get no timestamp.
                    var pythonTemplate = questions[i].template as PythonQuestionTemplate;
                    if (pythonTemplate != null)
                    {
                        var grammarJudgementFile = new FileAttr();
                        grammarJudgementFile.fileCachePath = "PythonCache";
                        grammarJudgementFile.fileUrl = GetJSFileNewUrl(pythonTemplate.CodeCommonInfo.grammarJudgementUrl);
                        AddFilesUrl(grammarJudgementFile);

                        var projectFile = new FileAttr();
                        projectFile.fileCachePath = "PythonCache";
                        projectFile.fileUrl = pythonTemplate.CodeCommonInfo.projectUrl;
                        AddFilesUrl(projectFile);

                        grammarJudgementFile = null;
                        projectFile = null;
                    }
                    else
                    {
                        var cppTemplate = questions[i].template as CPPQuestionTemplate;
                        if (cppTemplate != null)
                        {
                            var grammarEnglishFile = new FileAttr();    //设定文件存储路径
                            grammarEnglishFile.fileCachePath = "CppCache";
                            grammarEnglishFile.fileUrl = GetJSFileNewUrl(cppTemplate.CodeCommonInfo.grammarJudgementUrl);
                            AddFilesUrl(grammarEnglishFile);

                            var projectFile = new FileAttr();    //设定文件存储路径
                            projectFile.fileCachePath = "CppCache";
                            projectFile.fileUrl = cppTemplate.CodeCommonInfo.projectUrl;
                            AddFilesUrl(projectFile);

                            grammarEnglishFile = null;
                            projectFile = null;
                        }
                        else
                        {
                            var CppNewTemplate = questions[i].template as CPPNewQuestionTemplate;
                            if (CppNewTemplate != null)
                            {
                                var grammarEnglishFile = new FileAttr();
                                grammarEnglishFile.fileCachePath = "CppNewCache";
                                grammarEnglishFile.fileUrl = GetJSFileNewUrl(CppNewTemplate.CodeCommonInfo.grammarJudgementUrl);
                                AddFilesUrl(grammarEnglishFile);

                                var projectFile = new FileAttr();
                                projectFile.fileCachePath = "CppNewCache";
                                projectFile.fileUrl = CppNewTemplate.CodeCommonInfo.projectUrl;
                                AddFilesUrl(projectFile);

                                // CPPNew questions may also carry an imitation file and an answer
                                // file. Each is queued only when its url is non-empty.
                                var cppCommonInfo = CppNewTemplate.CodeCommonInfo as CPPNewCommonInfo;
                                if (cppCommonInfo != null)
                                {
                                    var file1 = new FileAttr();
                                    file1.fileCachePath = "CppNewCache";
                                    if (!string.IsNullOrEmpty(cppCommonInfo.codeImitationFileUrl))
                                    {
                                        file1.fileUrl = cppCommonInfo.codeImitationFileUrl;
                                        AddFilesUrl(file1);
                                    }                                    

                                    var file2 = new FileAttr();
                                    file2.fileCachePath = "CppNewCache";
                                    if (!string.IsNullOrEmpty(cppCommonInfo.answerUrl))
                                    {
                                        file2.fileUrl = cppCommonInfo.answerUrl;
                                        AddFilesUrl(file2);
                                    }
                                    file1 = null;
                                    file2 = null;
                                }

                                grammarEnglishFile = null;
                                projectFile = null;
                                cppCommonInfo = null;
                            }
                            else
                            {
                                var programTemplate = questions[i].template as ProgramReadingTemplate;
                                if (programTemplate != null)
                                {
                                    if (!string.IsNullOrEmpty(programTemplate.projectUrl))
                                    {
                                        var projectFile = new FileAttr();    //设定文件存储路径
                                        projectFile.fileCachePath = "ReadCode";
                                        projectFile.fileUrl = programTemplate.projectUrl;
                                        // matchDownload keeps the url's last folder in the local
                                        // path, so files with the same name from different
                                        // projects land in separate folders.
                                        projectFile.matchDownload = true;
                                        AddFilesUrl(projectFile);
                                        projectFile = null;
                                    }

                                }

                                programTemplate = null;
                            }
                            CppNewTemplate = null;
                        }
                        cppTemplate = null;
                    }
                }

                jsonConfigLoader = null;
                textAsset = null;
                json = null;
                jsonConfig = null;
                questions = null;
                #endregion
            }

            var hosts = new AssetHosts();
            bool hasAddInternalization = false;
            // Multiple CDN hosts are used only when the manager is enabled and at least one file
            // is queued.
            if (MultiCdnMgr.Instance.Enable && NeedDownloadFilesUrls.Count > 0)
            {
                FileAttr item = NeedDownloadFilesUrls[0];
                //url, cdn多域名 cdn单域名，只处理这两种情况
                bool sameHost = true;
                if (NeedDownloadFilesUrls.Count > 0)
                {
                    // new Uri throws UriFormatException for relative or malformed urls, so every
                    // queued url must be absolute here.
                    Uri uri = new Uri(NeedDownloadFilesUrls[0].fileUrl);
                    foreach (var file in NeedDownloadFilesUrls)
                    {
                        Uri fileUri = new Uri(file.fileUrl);
                        if (uri.Host != fileUri.Host)
                        {
                            //处理url直链资源情况 非cdn资源，多域名下载时需要跳过
                            sameHost = false;
                            break;
                        }
                    }
                }

                if (sameHost)
                {
                    // Hosts are looked up from the first url alone, which is valid because the
                    // loop above confirmed that all urls share its host. hasAddInternalization is
                    // true only if at least one host came back.
                    var cdns = MultiCdnMgr.Instance.TryGetMultiDomains(item.fileUrl, false);
                    hasAddInternalization = cdns.Count > 0;

                    foreach (var host in cdns)
                    {
                        hosts.AddHostDirectly(host);
                    }
                }
            }
            // With no hosts added, the downloader receives an empty AssetHosts and each task keeps
            // its full url.
            var batchDownloader = new BatchDownloader(hosts, ResourceModule.PersistentDataPath, false);

            for (var fileUrl1 = 0; fileUrl1 < NeedDownloadFilesUrls.Count; fileUrl1++)
            {
                var item = NeedDownloadFilesUrls[fileUrl1];
                var fileUrl = item.fileUrl;
                // The same path is used as the cache check and, relative to the persistent folder,
                // as the download target. A file already on disk is therefore never queued again,
                // even if its server copy changed.
                var localUrl = GetLocalUrl(item);
                if (File.Exists(localUrl))
                {
                    Debug.Log("[MortonUnitIDEFileDownloader]当前文件已经缓存过" + localUrl);
                }
                else
                {
                    //处理url直链资源情况 非cdn资源，多域名下载时需要跳过

                    string taskUrl = fileUrl;
                    if (hasAddInternalization)
                    {
                        Uri uri = new Uri(fileUrl);
                        taskUrl =uri.AbsolutePath + uri.Query;
                    }
                    bool isNeedSkipInternalization = hasAddInternalization;
                    // The target is passed relative to PersistentDataPath by removing that prefix
                    // from the absolute local path.
                    batchDownloader.AddDownloadItem(taskUrl, string.Empty, 0,
                        localUrl.Replace(ResourceModule.PersistentDataPath, string.Empty), isNeedSkipInternalization);
                }
            }

            // Size is set to the number of pending files here, not to a byte total.
            FileCount = batchDownloader.pendingCount;
            Size = (ulong)batchDownloader.pendingCount;
            onPrepared?.Invoke();
            // The static list is cleared once the count is taken, before the awaited download.
            // Another call can then start with an empty list while this download is still running.
            ClearFilesUrls();   // 下载文件数量统计完再清列表
            if (batchDownloader.pendingCount > 0)
            {
                // CurFileIndex is updated before onProgress runs, so the callback can read the
                // current completed count. onProgress is called without a null check, so it must
                // be supplied whenever files are pending.
                await batchDownloader.Download(180f, d =>
                                                     {
                                                         CurFileIndex = batchDownloader.completedCount;
                                                         onProgress(d.downloadedBytes);
                                                     });
                await new WaitForSeconds(0.1f).AsTask();
            }
        }

        public static string GetLocalUrl(FileAttr fileAttr)
        {
            if (fileAttr.fileUrl.Contains("?t="))
            {
                return ResourceModule.PersistentDataPath + fileAttr.fileCachePath + "/" + GetFileShortPath(fileAttr.fileUrl.Split('?')[0], fileAttr.matchDownload);
            }

            return ResourceModule.PersistentDataPath + fileAttr.fileCachePath + "/" + GetFileShortPath(fileAttr.fileUrl, fileAttr.matchDownload);
        }

        /// <summary>
        /// Describes one queued file: the cache folder under the persistent data path, the remote
        /// url, and whether the local path keeps the url's parent folder.
        /// </summary>
        public class FileAttr
        {
            public string fileCachePath;
            public string fileUrl;
            public bool matchDownload;   //为True的文件匹配名字相同的文件夹
        }

        /// <summary>
        /// Static, so every instance shares one queue. StartDownload therefore clears it at the
        /// start and again after counting.
        /// </summary>
        static List<FileAttr> NeedDownloadFilesUrls = new List<FileAttr>();
        public static void ClearFilesUrls()
        {
            NeedDownloadFilesUrls.Clear();
        }
        public static void AddFilesUrl(FileAttr file)
        {
            // Entries with an empty url are dropped before being rewritten by
            // PythonSoftUtil.GetRightDownloadUrl.
            if (string.IsNullOrEmpty(file.fileUrl)) return;
            file.fileUrl = PythonSoftUtil.GetRightDownloadUrl(file.fileUrl);
            // FileAttr does not override Equals, so Contains compares references. Two separate
            // entries with the same url are both added, and the second yields the same local path.
            if (!NeedDownloadFilesUrls.Contains(file))
            {
                NeedDownloadFilesUrls.Add(file);
            }
        }
        // 返回新文件名：原目录最后一层 + / + 原文件名
        static string GetFileShortPath(string url, bool matchDownload)
        {
            if (matchDownload)
            {
                var dir = Path.GetDirectoryName(url)!;    //除了最后的/，获得目录
                // On Windows, Path.GetDirectoryName returns backslash separators. They are turned
                // into '/' so the last-folder search below works on every platform.
                dir = dir.Replace("\\", "/");
                // If no '/' is found, LastIndexOf returns -1 and the whole directory string is
                // used as the folder name.
                var folder = dir.Substring(dir.LastIndexOf('/') + 1);
                return folder + "/" + Path.GetFileName(url);    //只要文件名和文件夹名
            }

            // Path.GetFileName returns null only for a null input. In that case the empty string
            // is used as the name.
            var file = Path.GetFileName(url) ?? "";
            return file;
        }
    }   
}
