/*
 * Checks and downloads the resource packages of one course unit, one chapter per arrangement. The
 * constructor picks the package list for the current platform. Prepare compares each chapter's
 * local checklist and id marker with the server checklist to build a per-chapter diff and a byte
 * total. StartDownload runs Prepare and queues the task only when something is missing. OnStart,
 * which needs the DownloadData that Prepare filled, downloads each chapter's diff bundles and then
 * runs the stage, IDE-file and 3D downloaders in that order. All stages report through the same
 * _desc, _totalBytes, _downloadedBytes and _stats fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CourseRequestTask : RequestTask
    {
        /// <summary>
        /// Result of Prepare. StartDownload queues the task only on NeedDownload; NoDownload and
        /// Failed both make it return a fresh response at once.
        /// </summary>
        public enum PrepareResult
        {
            /// <summary>
            /// 需要下载
            /// </summary>
            NeedDownload = 0,
            /// <summary>
            /// 没有下载内容
            /// </summary>
            NoDownload,
            /// <summary>
            /// 失败
            /// </summary>
            Failed
        }
        private const string TAG = "CourseRequestTask";

        /// <summary>
        /// Used both as the bundle batch timeout in OnStart and as the checklist request timeout in
        /// Prepare.
        /// </summary>
        private const int DOWNLOAD_COURSE_TIMEOUT = 3 * 60;//大文件下载超时，单位秒s
        
        // Unit
        private UnitItemMoton _unitCfg;

        public override bool addToFailedQueue => true;

        // 总数据量(bytes)
        private ulong _totalBytes;
        public ulong totalBytes => _totalBytes;

        // 已下载量(bytes)
        private ulong _downloadedBytes;
        public ulong downloadedBytes => _downloadedBytes;

        // 下载速度
        public ulong speed => _stats.Speed;

        // 静默下载
        private bool _silent;
        public bool silent => _silent;

        /// <summary>
        /// Per-arrangementID state, keyed by arrangementID through GetDownloadData. Prepare fills
        /// in the manifests and diff, and OnStart reads them back.
        /// </summary>
        private Dictionary<int, DownloadData> _downloadMap = new Dictionary<int, DownloadData>();

        /// <summary>
        /// Built once in the constructor and never changed afterwards. Every download stage,
        /// GetHashCode and Equals work from this list.
        /// </summary>
        private List<ChapterUrlData> _chapters = new List<ChapterUrlData>();

        /// <summary>
        /// Shared by every stage; it is reset between stages so the speed shown belongs to the
        /// current downloader.
        /// </summary>
        private DownloadStats _stats;

        private string _desc;
        public string desc => _desc;

        private string _error;
        public string error => _error;
        private AppProxy _appProxy;

        /// <summary>
        /// Fills _chapters from the unit's package list. When running in the editor with
        /// IsEditorLoadAsset set, the list stays empty, so Prepare later returns NoDownload.
        /// </summary>
        public CourseRequestTask(UnitItemMoton unitCfg, bool silent = false) : base(null)
        {
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _silent = silent;
            _unitCfg = unitCfg;
            _stats = new DownloadStats();


            // 大屏登录 不需要下载课包
            if (!UnityEngine.Application.isEditor || !ResourceModule.IsEditorLoadAsset)
            {

                // For example "MacOS" becomes "Mac", and on a low-memory device it becomes
                // "Mac_Mini". Other platform names pass through unchanged.
                var platformName = ResourceModule.PlatformName == "MacOS" ? "Mac" : ResourceModule.PlatformName;

                // 判断是否包含低内存设备包
                if (DeviceInfo.LowMemoryDevice)
                {
                    platformName = platformName + "_Mini";
                }

                List<MortonPackageInfo> cpList = _unitCfg.detailInfo.GetMortonPackagePathes(platformName);
                // 低配设备没有 下载高配设备的内容
                if (cpList.Count == 0 && platformName.EndsWith("_Mini"))
                {
                    platformName = ResourceModule.PlatformName == "MacOS" ? "Mac" : ResourceModule.PlatformName;
                    cpList = _unitCfg.detailInfo.GetMortonPackagePathes(platformName);
                    HotLog.Debug($"platformName={platformName} levelId={_unitCfg.levelId} templateId={_unitCfg.templateId} 没有低配课包 使用高配课包代替");
                }
                HotLog.Debug($"{TAG}download Count={cpList.Count},platformName={platformName}");
                for (int i = 0; i < cpList.Count; i++)
                {
                    int id = cpList[i].arrangementId;
                    string url = cpList[i].url;
                    _chapters.Add(ChapterUrlData.Creat(id, url));
                }
            }
        }


        /// <summary>
        /// XORs the hash of every chapter's id and url, so the result does not depend on chapter
        /// order. Equals, by contrast, compares chapters position by position.
        /// </summary>
        public override int GetHashCode()
        {
            var h = 0;
            for (var i = 0; i < _chapters.Count; i++)
            {
                h ^= _chapters[i].arrangementID.GetHashCode();
                h ^= _chapters[i].chapterUrl.GetHashCode();
            }

            return h;
        }

        /// <summary>
        /// Two tasks are equal when their chapter lists have the same length and match pairwise by
        /// arrangementID and chapterUrl; the unit config and the silent flag are not compared.
        /// Objects of any other type fall back to base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CourseRequestTask another)
            {
                if (another._chapters.Count != _chapters.Count)
                {
                    return false;
                }

                for (var i = 0; i < _chapters.Count; i++)
                {
                    var s = _chapters[i];
                    var d = another._chapters[i];

                    if (s.arrangementID != d.arrangementID || s.chapterUrl != d.chapterUrl)
                    {
                        return false;
                    }
                }

                return true;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Sets the progress text and clears any earlier error each time the task is activated.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            _desc = "项目下载中";
            _error = string.Empty;
        }

        /// <summary>
        /// Runs the download stages in order: AssetBundle diffs per chapter, then stage.sb3, then
        /// the IDE files when the new loading flag is set, and last the 3D packages. Any exception
        /// stops the remaining stages and reports through Error instead of Finished.
        /// </summary>
        protected async override FSTask OnStart()
        {
            _error = string.Empty;

            response = new CourseRequestResponse();
            response.errorCode = 0;

            var facade = VeryFacade.Instance;
            var appProxy = facade.RetrieveProxy("AppProxy") as AppProxy;

            try
            {
                // Bundle bytes add up across chapters starting from zero; _totalBytes keeps the
                // value Prepare computed.
                _downloadedBytes = 0;

                // 处理AssetBundles下载
                foreach (var chapter in _chapters)
                {
                    var arrangementID = chapter.arrangementID;
                    var chapterUrl = chapter.chapterUrl;
                    var downloadData = GetDownloadData(arrangementID);

                    // 没有课包差异资源 表示没有最新的资源内容
                    if (downloadData.arrayDiff.Length == 0)
                    {
                        ABLoader.Manifest.Merge(downloadData.serveManifest);
                        continue;
                    }

                    string savePath = $"{ResourceModule.PersistentDataPath}{ResourceModule.BundlesPathRelative}";

                    var hosts = new AssetHosts();
                    bool bMultiCdnMode = false;
                    string multiCdnModeSaveFileUrl = "";

                    // With multi-CDN enabled and domains returned, each domain becomes a host and
                    // the chapter url is not added. Otherwise the chapter url is the only host.
                    if (MultiCdnMgr.Instance.Enable == true)
                    {
                        List<string> domains = MultiCdnMgr.Instance.TryGetMultiDomains(chapterUrl, false);
                        bMultiCdnMode = domains.Count > 0;
                        if (bMultiCdnMode == true)
                        {
                            foreach (string domain in domains)
                            {
                                hosts.AddHostDirectly(domain);
                            }
                        }
                        else
                        {
                            hosts.AddHostDirectly(chapterUrl);
                        }
                    }
                    else
                    {
                        hosts.AddHostDirectly(chapterUrl);
                    }

                    BatchDownloader downloader = new BatchDownloader(hosts, savePath);

                    // In multi-CDN mode the hosts are bare domains, so each item url needs the
                    // chapter url's path and query in front of it.
                    if (bMultiCdnMode == true)
                    {
                        Uri uri = new Uri(chapterUrl);
                        multiCdnModeSaveFileUrl = $"{uri.AbsolutePath}{uri.Query}";
                        downloader.TrackMultiCdnCallback = new AssetDownloader.TrackMultiCdn(MultiCdnMgr.Instance.TrackMultiCdn);
                    }

                    UInt64 totalSize = 0;
                    for (int i = 0; i < downloadData.arrayDiff.Length; i++)
                    {
                        ResourceManifestFile bd = downloadData.arrayDiff[i];
                        totalSize += bd.size;
                        // For a bundle named "course/12/a.bundle" this takes "a.bundle"; a name
                        // without "/" is used whole, because LastIndexOf returns -1. With an
                        // AbsolutePath of "/res/u/", the multi-CDN url becomes "/res/u/a.bundle";
                        // otherwise the prefix is empty.
                        string url = $"{multiCdnModeSaveFileUrl}{bd.name.Substring(bd.name.LastIndexOf("/") + 1)}";
                        downloader.AddDownloadItem(url, bd.hash, bd.size, bd.name);
                    }

                    // Progress from the downloader counts only the current chapter, so the bytes
                    // already finished are added to it. If the first chapter ended at 500 bytes
                    // and the second reports 200, _downloadedBytes is 700.
                    var startDownloadBytes = _downloadedBytes;
                    await downloader.Download(DOWNLOAD_COURSE_TIMEOUT, (d) =>
                    {
                        _downloadedBytes = startDownloadBytes + d.downloadedBytes;
                        _stats.Update(_downloadedBytes);
                    });

                    //下载完需要判断是否成功
                    if (!downloader.success)
                    {
                        throw new Exception($"[CourseRequestTask]download ab error={response.errorMessage}");
                    }

                    //AB包下载完成，重写checklist文件
                    if (downloadData.serverManifestBytes != null)
                    {
                        var checklistPath = $"{savePath}{string.Format("course/{0}/checklist", arrangementID)}";
                        ResourceModule.WriteAllBytes(checklistPath, downloadData.serverManifestBytes);

                        #region 加入课位的大包标识 为了与资源服的考试安全区分

                        // Writes the folderName that Prepare compares on the next run to decide
                        // whether the local checklist can be trusted.
                        var idPath = $@"{savePath}course/{arrangementID}/__id__";
                        System.IO.File.WriteAllText(idPath, chapter.folderName);
                        #endregion
                    }

                    //资源下载完成，更新Manifest
                    ABLoader.Manifest.Merge(downloadData.serveManifest);
                }

                _stats.Reset();
                // 处理舞台区的 stage.sb3 下载
                _stats.Reset();
                // 启动时 开始下载包(是按文件下载 2 3d有数据大小 1代表有资源要更新 避免大文件下载从0开始 进度条退化)
                MortonUnitSB3Downloader sb3Downloader = new MortonUnitSB3Downloader();

                // In this stage _totalBytes and _downloadedBytes hold file counts rather than
                // bytes. The start callback changes the text and sends the notification only when
                // the downloader has something to fetch.
                Action sb3StartCallBack = () =>
                {
                    if (sb3Downloader.Size != 0)
                    {
                        _desc = "下载舞台区资源";
                        _downloadedBytes = 1;
                        _totalBytes = (ulong)sb3Downloader.FileCount;
                        facade.SendNotification("EVENT_UPDATE_CHAPTERDOWNLOAD");
                    }
                };

                // The callback argument feeds the speed stats, while the shown progress comes from
                // the downloader's current file index.
                Action<ulong> sb3ProgessAct = (ulong speed) =>
                {
                    _downloadedBytes = (ulong)sb3Downloader.CurFileIndex;
                    _stats.Update(speed);
                };

                await sb3Downloader.StartDownload(new UnitUrlData() { chapterUrlList = _chapters }, sb3StartCallBack, sb3ProgessAct);

                // 处理舞台区的 ide文件下载
                if (GlobalDefine.IsUseNewLoading == true)
                {
                    //目前统一新版的下载进度
                    {
                        _stats.Reset();
                        // 启动时 开始下载包(是按文件下载 2 3d有数据大小 1代表有资源要更新 避免大文件下载从0开始 进度条退化)
                        MortonUnitIDEFileDownloader ideFileDownloader = new MortonUnitIDEFileDownloader();
                        Action ideStartCallBack = () =>
                        {
                            if (ideFileDownloader.Size != 0)
                            {
                                _desc = "下载IDE内文件";
                                _downloadedBytes = 1;
                                _totalBytes = (ulong)ideFileDownloader.FileCount;
                                facade.SendNotification("EVENT_UPDATE_CHAPTERDOWNLOAD");
                            }
                        };

                        Action <ulong> ideProgessAct = (ulong speed) =>
                        {
                            _downloadedBytes = (ulong)ideFileDownloader.CurFileIndex;
                            _stats.Update(speed);
                        };

                        await ideFileDownloader.StartDownload(new UnitUrlData() { chapterUrlList = _chapters }, ideStartCallBack, ideProgessAct);
                    }
                }
                {
                    _stats.Reset();
                    // 启动时 开始下载包
                    CreationMortonUnitDownloader mortonDownloader = new CreationMortonUnitDownloader();
                    // The 3D stage switches progress back to bytes, using the downloader's Size as
                    // the total and its reported size as the downloaded amount.
                    Action startCallBack = () =>
                    {
                        if (mortonDownloader.Size != 0)
                        {
                            _desc = "下载3D课包资源";
                            _downloadedBytes = 0;
                            _totalBytes = mortonDownloader.Size;
                            facade.SendNotification("EVENT_UPDATE_CHAPTERDOWNLOAD");
                        }
                    };

                    Action<ulong, string> progessAct = (size, message) =>
                    {
                        _downloadedBytes = size;
                        _stats.Update(_downloadedBytes);
                    };

                    await mortonDownloader.StartDownload(new UnitUrlData() { chapterUrlList = _chapters }, startCallBack, progessAct);
                }
                Debug.Log($"[CourseRequestTask]Finished, unitId={_unitCfg.unitId}, silent={silent}");

                // Reached only after every stage has completed without throwing.
                Finished();
            }
            catch (Exception e)
            {
                Debug.LogError($"[CourseRequestTask]Error = {e}");
                Error($"[CourseRequestTask]exception on response, e={e}");

                // 磁盘剩余空间不足
                if (e is IOException ioe)
                {
                    // Only the low 16 bits of the HResult are compared. For example 0x80070070
                    // gives 0x70, which is 112, so the disk-full message is set.
                    uint code = (uint)(ioe.HResult & 0x0000FFFF);
                    const uint ERROR_DISK_FULL = 112; // Windows 错误码
                    const uint ERROR_HANDLE_DISK_FULL = 39;

                    if (code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL)
                    {
                        _error = "磁盘空间已满\n请清理磁盘后重试";
                    }
                }
            }
        }

        /// <summary>
        /// Validates the chapters, then decides per chapter whether the local checklist can be
        /// reused or the server checklist must be fetched. It records the diff in _downloadMap and
        /// sums the diff sizes into _totalBytes. useMulti lets the checklist request try multi-CDN
        /// domains in order.
        /// </summary>
        public async FSTask<PrepareResult> Prepare(bool useMulti = false)
        {
            if (_chapters.Count == 0)
            {
                return PrepareResult.NoDownload;
            }

            for (int i = 0; i < _chapters.Count; ++i)
            {
                var arrangementID = _chapters[i].arrangementID;
                var chapterUrl = _chapters[i].chapterUrl;
                // One chapter with a non-positive id or an empty url fails the whole Prepare
                // before any state is reset. The message box is shown only when the task is not
                // silent.
                if (arrangementID <= 0 || string.IsNullOrEmpty(chapterUrl))
                {
                    var errMsg = $"{I18NEx.Str("CourseBundleError")},UnitId:{_unitCfg.detailInfo.id} arrangementId:{arrangementID}";
                    HotLog.Debug($"{TAG}{errMsg}");
                    if (!_silent)
                    {
                        await UIModule.MsgBox(I18NEx.Str("Error"), errMsg);
                    }
                    return PrepareResult.Failed;
                }
            }

            // Clears totals and per-chapter data so that calling Prepare again starts from
            // scratch.
            _totalBytes = 0;
            _downloadedBytes = 0;
            _downloadMap.Clear();

            foreach (var chapter in _chapters)
            {
                var arrangementID = chapter.arrangementID;
                var downloadData = GetDownloadData(arrangementID);

                // The local checklist counts as current only when the __id__ file exists and its
                // text equals the chapter's folderName.
                bool localCheckFileExist = false;

                // 优先本地课位下面的id文件与当前返回的id不一致
                var fileName = $"course/{arrangementID}/__id__";
                var idLocation = ResourceModule.GetResourceFullPath(ResourceModule.BundlesPathRelative + fileName, false, out var __path);
                var idFileContent = string.Empty;
                if (idLocation == ResourceModule.ResourceLocation.Local)
                {
                    idFileContent = File.ReadAllText(__path);
                }

                if (!string.IsNullOrEmpty(idFileContent) && chapter.folderName == idFileContent)
                {
                    localCheckFileExist = true;
                    HotLog.Debug("[CourseRequestTask]Local id file exist!");
                }

                // 优先去读本地checklist文件
                var checkFileName = $"course/{arrangementID}/checklist";
                var location = ResourceModule.GetResourceFullPath(ResourceModule.BundlesPathRelative + checkFileName, false, out var checkLocalPath);
                ResourceManifest localManifest = null;
                if (location == ResourceModule.ResourceLocation.Local)
                {
                    // 我们没有ResourceManifest.Deserialized API, 所以用这种方式读取
                    localManifest = ABLoader.LoadManifest(checkFileName, false);
                }

                // A matching id file is not enough on its own; without a loadable local checklist,
                // the server checklist is fetched.
                if (localManifest == null)
                {
                    localCheckFileExist = false;
                    HotLog.Debug("[CourseRequestTask]Local checklist is not exist!");
                }

                if (localCheckFileExist)
                {
                    downloadData.serveManifest = localManifest;
                }
                else
                {
                    // 服务器checklist
                    WebRequestResponse webResponse = null;

                    string checksum = "";

                    // Tries each domain in order and stops at the first response with errorCode 0.
                    // If every domain fails, webResponse holds the last failure and the check
                    // below returns Failed. An empty domain list falls back to the chapter url.
                    if (useMulti == true && MultiCdnMgr.Instance.Enable == true)
                    {
                        List<string> domains = MultiCdnMgr.Instance.TryGetMultiDomains(chapter.chapterUrl, true);
                        if (domains.Count == 0)
                        {
                            domains.Add(chapter.chapterUrl);
                        }

                        for (int d = 0; d < domains.Count; d++)
                        {
                            string multiCdnDomain = domains[d];
                            checksum = $"{multiCdnDomain}checklist";
                            webResponse = await WebRequestTaskQueue.Instance.DownloadAsync(checksum, this, null, DOWNLOAD_COURSE_TIMEOUT);

                            bool track = webResponse.errorCode == 0;
                            if (track == false)
                            {
                                string nextMultiCdnDomain = "";
                                int nextDomain = d - 1;
                                if (nextDomain >= 0 && nextDomain < domains.Count)
                                {
                                    nextMultiCdnDomain = domains[nextDomain];
                                }
                                MultiCdnMgr.Instance.TrackMultiCdn(track, webResponse.errorMessage, nextMultiCdnDomain, multiCdnDomain);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        string finalUrl = chapter.chapterUrl;
                        checksum = $"{finalUrl}checklist";
                        webResponse = await WebRequestTaskQueue.Instance.DownloadAsync(checksum, this, null, DOWNLOAD_COURSE_TIMEOUT);
                    }

                    // Any nonzero errorCode ends Prepare with Failed. The response bytes are read
                    // only on success.
                    if(webResponse.errorCode != 0)
                    {
                        HotLog.Debug($"[CourseRequestTask] download {checksum} failed");
                        return PrepareResult.Failed;
                    }

                    // 资源server checklist
                    var serverManifestBytes = webResponse.bytes;
                    // Keeps a separate copy of the checklist bytes so that OnStart can write it to
                    // disk after the bundles download.
                    downloadData.serverManifestBytes = new byte[serverManifestBytes.Length];
                    Array.Copy(serverManifestBytes, downloadData.serverManifestBytes, serverManifestBytes.Length);
                    downloadData.serveManifest = new ResourceManifest(serverManifestBytes);
                }

                // 计算区别
                downloadData.arrayDiff = localManifest == null ? downloadData.serveManifest.bundles : ResourceManifest.GetDiffFiles(localManifest, downloadData.serveManifest);

                // 文件大小
                if (downloadData.arrayDiff.Length == 0)
                {
                    // 没有差异需要下载，但是因为之前添加课包ID文件机制，所以要判定本地课位的ID是否对应 对应不上时重新写id文件
                    if(localCheckFileExist == false)
                    {
                        string savePath = $"{ResourceModule.PersistentDataPath}{ResourceModule.BundlesPathRelative}";
                        var idPath = $@"{savePath}course/{arrangementID}/__id__";
                        System.IO.File.WriteAllText(idPath, chapter.folderName);
                    }
                }
                else
                {
                    foreach (var bd in downloadData.arrayDiff)
                    {
                        _totalBytes += bd.size;
                    }
                }
            }


            // 继续把所有都加上 因为后面有对资源的加载
            foreach (var chapter in _chapters)
            {
                var arrangementID = chapter.arrangementID;
                var downloadData = GetDownloadData(arrangementID);
                if (downloadData.arrayDiff.Length == 0)
                {
                    ABLoader.Manifest.Merge(downloadData.serveManifest);
                    continue;
                }
            }

            // 由于3d的包是分批发送的，所以需要先查等一下
            if (_totalBytes == 0)
            {
                var mortonDownloader = new CreationMortonUnitDownloader();
                Debug.Log($"[CourseRequestTask]start 3d prepare download={Time.realtimeSinceStartup}");

                await mortonDownloader.PrepareDownload(new UnitUrlData() { chapterUrlList = _chapters });
                Debug.Log($"[CourseRequestTask]end 3d prepare download={Time.realtimeSinceStartup}");
                if (mortonDownloader.Size != 0)
                {
                    return PrepareResult.NeedDownload;
                }
            }

            HotLog.Debug($"[CourseRequestTask]Prepare Total bytes=>{_totalBytes}");

            // For example, two chapters with diffs of 300 and 0 bytes give a _totalBytes of 300
            // and NeedDownload.
            return _totalBytes > 0 ? PrepareResult.NeedDownload : PrepareResult.NoDownload;
        }

        /// <summary>
        /// Returns the entry for courseId, creating and storing an empty DownloadData on first use,
        /// so repeated calls share one object.
        /// </summary>
        private DownloadData GetDownloadData(int courseId)
        {
            DownloadData data = null;
            var success = _downloadMap.TryGetValue(courseId, out data);
            if (!success)
            {
                data = new DownloadData();
                _downloadMap.Add(courseId, data);
            }

            return data;
        }

        /// <summary>
        /// Runs Prepare with multi-CDN enabled. Only on NeedDownload is the task added to
        /// CourseRequestTaskQueue, and its result awaited. A result that is not a
        /// CourseRequestResponse gives null, while NoDownload and Failed both return a new empty
        /// response.
        /// </summary>
        public async FSTask<CourseRequestResponse> StartDownload()
        {
            var prepareResult = await Prepare(true);
            if (prepareResult == PrepareResult.NeedDownload)
            {
                CourseRequestTaskQueue.Instance.Add(this, true);
                var response = await WaitResult();
                return response is CourseRequestResponse variantResponse ? variantResponse : null;
            }
            return new CourseRequestResponse();
        }
    }
}
