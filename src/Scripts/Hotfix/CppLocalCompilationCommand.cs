/*
 * Decides whether a local compilation environment must be prepared and, when needed, downloads it,
 * unpacks it and starts its service, reporting each stage through facade notifications. Execute
 * starts an async flow that stops early when the feature switch is off, the manager is already
 * ready, or a saved flag blocks it. Otherwise, unless the notification body is true, it first
 * checks for an existing install and starts that. When the check fails or a retry is asked for, it
 * downloads an archive and a list of allowed file paths, extracts on a worker thread into a
 * temporary sibling folder, compares the result with the list, and moves the folder into place.
 * Starting adds the bin folder to the user path and an env file, waits, then starts the manager's
 * service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 断网，有环境命令初始化检查
    /// 有网command ,无文件压缩包，直接触发，提升体验
    /// </summary>
    public class CppLocalCompilationCommand : VeryCommand
    {
        /// <summary>
        /// Returns as soon as ExecuteAsync reaches its first await. ExecuteAsync is async void, so
        /// the caller of Execute cannot wait for the flow or observe its exceptions.
        /// </summary>
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            // Three gates, checked in order: the global switch, the manager already being ready,
            // and the saved "IsForbidLocalCCEnvironment" flag that UnzipFail sets after the third
            // failure in a row. Any of them ends the command before any notification is sent.
            if (!GlobalDefine.isEnableCppLocalCompilation) return;
            if (LocalCCManager.Instance.isLocalCCReady) return;
            if (PlayerPrefs.GetInt("IsForbidLocalCCEnvironment", 0) == 1)
            {
                Debug.Log("[Local CC] 本地编译环境被禁用");
                return;
            }

            // Only a body that is the boolean true marks a retry, which skips the environment
            // check and goes straight to a fresh download. A null body, a non-bool body or false
            // all mean a normal run.
            bool isRetry = notification.Body != null && notification.Body is bool && (bool)notification.Body;
            // The first-time flag is read before it is cleared on the next line, so it is true
            // only on the first run on this device.
            bool isFirstTime = PlayerPrefs.GetInt("IsFirstTimeLocalCCInstall", 1) == 1;
            PlayerPrefs.SetInt("IsFirstTimeLocalCCInstall", 0);
            // On a normal run a passing check starts the service and returns. A failing check
            // falls through to the download exactly as a retry would.
            if (!isRetry)
            {
                // 检查本地编译环境
                bool rest = await CheckLocalCC();
                if (rest)
                {
                    Debug.Log("[Local CC] 本地编译环境检测通过, 启动本地编译环境");
                    PlayerPrefs.SetInt("IsLocalCCEnvironmentEnable", 1);
                    StartLocalCC();
                    return;
                }
            }

            // A successful download sets "IsLocalCCEnvironmentEnable" to 1 before starting, as the
            // passing check does. A failed download leaves that flag unchanged and starts nothing.
            bool downloadSuccess = await DownloadLocalCC();
            if (downloadSuccess)
            {
                PlayerPrefs.SetInt("IsLocalCCEnvironmentEnable", 1);
                StartLocalCC();
            }
        }

        #region 本地编译环境检测+下载+解压

        /// <summary>
        /// Wraps the Windows check with START and RESULT notifications. RESULT is sent only when
        /// the check finishes without throwing; an exception yields false with just the START
        /// notification sent.
        /// </summary>
        private async FSTask<bool> CheckLocalCC()
        {
            Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START");
            bool rest;
            try
            {
                rest = await CheckLocalCC_Win();
                Debug.Log($"[Local CC] 本地编译环境检测结果: {rest}");
                Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT", rest);
            }
            catch (Exception e)
            {
                Debug.LogError("[Local CC] 本地编译环境检测异常: " + e.Message);
                rest = false;
            }

            return rest;
        }

        /// <summary>
        /// Waits one second, then passes only when the bin folder exists and the manager reports
        /// its environment ready. Both conditions must hold.
        /// </summary>
        private async FSTask<bool> CheckLocalCC_Win()
        {
            await FSTask.Delay(1000);
            bool rest = Directory.Exists(CppCloudCompilationDef.localCCBinWin) && LocalCCManager.Instance.IsLocalCCEnvironmentReady();
            return rest;
        }

        /// <summary>
        /// Passes when the path printed by "xcode-select -p" names an existing directory. RunCmd
        /// hands back the output reader only when the process exits with code 0.
        /// </summary>
        private async FSTask<bool> CheckLocalCC_Mac()
        {
            await FSTask.Delay(1000);
            RunCmd("/usr/bin/xcode-select", "-p", out StreamReader sr); //检测xcode路径是否正确
            string str = sr.ReadToEnd().Trim();
            bool boolen = Directory.Exists(str);
            return boolen;
        }

        /// <summary>
        /// Always takes the Windows download path. The result is logged and broadcast in a
        /// DOWNLOAD_RESULT notification whether it is true or false.
        /// </summary>
        private async FSTask<bool> DownloadLocalCC()
        {
            Debug.Log("[Local CC] 下载本地编译环境");
            bool rest = await DownloadLocalCCWin(); // 统一win, mac不下载
            Debug.Log($"[Local CC] 下载本地环境结果: {rest}");
            Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT", rest);
            return rest;
        }

        /// <summary>
        /// Progress notifications split the range: the archive download covers 0 to 0.6, the
        /// allowed-list download holds at 0.6, and extraction maps its own 0 to 1 onto 0.6 to 1.
        /// Failure paths add an "error_msg" of "network" or "other" to the tracking properties and
        /// send one analytics event before returning false.
        /// </summary>
        private async FSTask<bool> DownloadLocalCCWin()
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
            try
            {
                Debug.Log("[Local CC] Download win");

                Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START");

                // The tag file and the old install folder are removed before anything is fetched.
                // An interrupted run therefore leaves neither the old install nor its tag file
                // behind.
                if (File.Exists(CppCloudCompilationDef.localCCTagFileWin))
                {
                    File.Delete(CppCloudCompilationDef.localCCTagFileWin);
                }

                if (Directory.Exists(CppCloudCompilationDef.localCCPathWin))
                {
                    Directory.Delete(CppCloudCompilationDef.localCCPathWin, true);
                }

                byte[] rest = null;
                string legalFileListContent = null;
                UnityWebRequest request = UnityWebRequest.Get(CppCloudCompilationDef.localCCUrlWin);
                try
                {
                    // The archive request may take up to 3600 seconds before timing out.
                    request.timeout = 3600;
                    request.certificateHandler = new AppWebRequestCert();
                    float lastProgressTime = 0f;
                    float progressInterval = 0.2f; // 秒，至少间隔0.2秒
                    // The callback passed to AsTask runs while the request is in flight. Progress
                    // notifications are throttled to at most one per 0.2 seconds of real time, and
                    // download progress is scaled by 0.6. For example, 50% downloaded is sent as
                    // 0.3.
                    await request.SendWebRequest().AsTask(req =>
                    {
                        if (Time.realtimeSinceStartup - lastProgressTime >= progressInterval)
                        {
                            float p = Clamp01(req.downloadProgress);
                            Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS", p * 0.6f);
                            lastProgressTime = Time.realtimeSinceStartup;
                        }

                        // 检测网络是否可用 - 用于解决弱网或者断网不走onError的情况，导致一直在loading
                        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                        {
                            // Aborting when the device reports no connectivity ends the wait, and
                            // the aborted request then fails the Success check below.
                            request.Abort();
                            Debug.LogError("[Local CC] 网络不可用, 终止下载");
                        }
                    });
                    // Any result other than Success, including an abort or a timeout, is tagged as
                    // "network" and returns without calling UnzipFail.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"[Local CC] 下载本地编译环境失败: error={request.error}, code={request.responseCode}");
                        properties.Add("error_msg", "network");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                        return false;
                    }

                    // An empty or missing body is also a failure, tagged "other". It likewise does
                    // not count toward the block.
                    rest = request.downloadHandler.data;
                    if (rest == null || rest.Length == 0)
                    {
                        Debug.LogError("[Local CC] 下载本地编译环境失败: 返回数据为空");
                        properties.Add("error_msg", "other");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                        return false;
                    }
                }
                finally
                {
                    // Disposal in finally covers the early returns above as well. The archive
                    // bytes were already read into rest before this point.
                    request.Dispose();
                }

                // Marks the end of the archive stage at exactly 0.6, whatever the last throttled
                // value was.
                Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS", 0.6f);

                // 下载合法文件列表
                UnityWebRequest legalListRequest = UnityWebRequest.Get(CppCloudCompilationDef.localCClegalFileListUrl);
                try
                {
                    // The allowed-file list is fetched with a 120-second timeout and no progress
                    // reporting. It must be non-blank text with one relative path per line, as
                    // parsed during extraction.
                    legalListRequest.timeout = 120;
                    legalListRequest.certificateHandler = new AppWebRequestCert();
                    await legalListRequest.SendWebRequest().AsTask(req => { });
                    if (legalListRequest.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"[Local CC] 下载合法文件列表失败: error={legalListRequest.error}, code={legalListRequest.responseCode}");
                        properties.Add("error_msg", "network");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                        return false;
                    }

                    legalFileListContent = legalListRequest.downloadHandler.text;
                    if (string.IsNullOrWhiteSpace(legalFileListContent))
                    {
                        Debug.LogError("[Local CC] 下载合法文件列表失败: 返回内容为空");
                        properties.Add("error_msg", "other");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                        return false;
                    }
                }
                finally
                {
                    legalListRequest.Dispose();
                }

                // UnZipProjectAsync reports back through callbacks posted to the captured
                // main-thread context. These two locals therefore change only between the
                // one-second polls below.
                bool unzipRest = false;
                bool unzipCompleted = false;
                // Must be called from the main thread so that a SynchronizationContext is current.
                // Without one, onCompleted(false) runs synchronously before the call returns and
                // the poll below ends at once.
                UnZipProjectAsync(
                    rest,
                    CppCloudCompilationDef.localCCPathWin,
                    legalFileListContent,
                    onProgress: unzipProgress =>
                    {
                        // Extraction progress is placed in the last 40% of the bar. For example,
                        // 0.5 becomes 0.6 + 0.5 × 0.4 = 0.8.
                        float downloadProgress = 0.6f + Clamp01(unzipProgress) * 0.4f;
                        Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS", downloadProgress);
                    },
                    onCompleted: success =>
                    {
                        unzipRest = success;
                        unzipCompleted = true;
                        if (success)
                        {
                            Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS", 1f);
                            // onCompleted(true) is posted only after the folder has been moved
                            // into place and its file list written. The empty tag file therefore
                            // marks a finished install.
                            using (File.Create(CppCloudCompilationDef.localCCTagFileWin))
                            {
                            }
                        }
                    });

                // Polls once per second for up to 360 checks, about six minutes. If extraction has
                // not reported by then, the download counts as failed.
                int checkCount = 0;
                while (!unzipCompleted && checkCount < 360)
                {
                    await FSTask.Delay(1000);
                    checkCount++;
                }

                // A timeout and a failed extraction are both tracked as "other" and counted by
                // UnzipFail.
                if (!unzipCompleted || !unzipRest)
                {
                    properties.Add("error_msg", "other");
                    SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                    UnzipFail();
                    return false;
                }

                // Success resets the failure counter, so only three failures in a row block the
                // feature.
                PlayerPrefs.SetInt("LocalCCUnzipFailedCout", 0);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[Local CC] 下载本地编译环境失败: {e}");
                properties.Add("error_msg", "other");
                SensorsDataAPI.Track("u3d_cpp_localcompile_error", properties);
                UnzipFail();
                return false;
            }
        }

        /// <summary>
        /// Increments the saved counter "LocalCCUnzipFailedCout" and, once it reaches 3, sets the
        /// forbid flag that the first gate in ExecuteAsync checks. For example, counts of 1, 2 and
        /// 3 over three failed runs block the fourth run. Nothing in this class clears the forbid
        /// flag.
        /// </summary>
        private void UnzipFail()
        {
            int iCount = PlayerPrefs.GetInt("LocalCCUnzipFailedCout", 0) + 1;
            PlayerPrefs.SetInt("LocalCCUnzipFailedCout", iCount);
            if (iCount >= 3)
            {
                PlayerPrefs.SetInt("IsForbidLocalCCEnvironment", 1);
            }
        }

        /// <summary>
        /// Shows the install intro window and runs the install command only when the window returns
        /// 1. The method returns false either way.
        /// </summary>
        private async FSTask<bool> DownloadLocalCCMac()
        {
            Debug.Log("[Local CC] Download mac");
            int rest = await ShowDownloadIntro();
            if (rest == 1) //rest==1 点击立即安装按钮，安装Xcode
            {
                RunCmd("xcode-select  --install", "", out _);
            }

            return false;
        }

        /// <summary>
        /// Sends a display tracking event, then awaits the window's integer result. The window is
        /// opened with one argument, an empty string list.
        /// </summary>
        private async FSTask<int> ShowDownloadIntro()
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);

            SensorsDataAPI.Track("u3d_cpp_localcompile_mac_show", properties);
            var rest = await Facade.ShowWindowAsync("PopupLocalCCInstallIntroView.Universal", new object[] { new List<String>() });
            return rest;
        }

        #endregion

        #region 启动本地编译环境服务

        /// <summary>
        /// Callers do not await this method, so ExecuteAsync finishes before the service is up.
        /// Exceptions raised inside are only logged here.
        /// </summary>
        private async void StartLocalCC()
        {
            try
            {
                // handle win路径环境变量问题
                string binPath = CppCloudCompilationDef.localCCBinWin.Replace("/", "\\");
                bool rest = EnvBridgeWin.AddUserPath(binPath);
                Debug.Log($"[Local CC] 用户环境变量结果: {rest}");
                bool absPathRest = LocalCCManager.Instance.WriteEnvFile(binPath);
                Debug.Log($"[Local CC] 写入环境文件结果: {absPathRest}");

                // Continues if either write reports success. If both report false, nothing else
                // happens and no PROCESS_RESULT notification is sent.
                if (rest || absPathRest)
                {
                    // 改写环境变量之后，需要延时等待环境变量生效，否则readEV还是旧值
                    await FSTask.Delay(2000);
                    // If the manager became ready during the two-second wait, this returns without
                    // starting the service again or sending a notification.
                    if (LocalCCManager.Instance.isLocalCCReady)
                    {
                        Debug.Log($"[Local CC] 本地编译环境已就绪, 端口号：{LocalCCManager.Instance.ServicePort}");
                        return;
                    }

                    // useLocalWs copies the manager's readiness after StartService completes, and
                    // the same value is broadcast to listeners.
                    await LocalCCManager.Instance.StartService();
                    CppCloudCompilationDef.useLocalWs = LocalCCManager.Instance.isLocalCCReady;
                    Facade.SendNotification("EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT", LocalCCManager.Instance.isLocalCCReady);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[Local CC] 启动本地编译环境失败: " + e.Message);
            }
        }

        #endregion

        #region Win CMD 执行方法

        /// <summary>
        /// Runs a process with both output streams redirected and no window, then waits for it to
        /// exit. It returns true and hands back the stdout reader only for exit code 0. Any other
        /// exit code, or an exception, leaves sr null and returns false.
        /// </summary>
        private bool RunCmd(string fileName, string arg, out StreamReader sr)
        {
            sr = null;
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arg,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        sr = process.StandardOutput;
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[Local CC] CMD执行异常: " + e.Message);
                return false;
            }
        }

        #endregion

        #region 解压方法

        /// <summary>
        /// Keeps progress values in 0 to 1 for every progress path. NaN passes through unchanged,
        /// because both comparisons are false for it.
        /// </summary>
        private static float Clamp01(float value)
        {
            if (value < 0f) return 0f;
            if (value > 1f) return 1f;
            return value;
        }

        /// <summary>
        /// Matches macOS archive metadata: anything under a top-level "__MACOSX/" folder and any
        /// ".DS_Store" file at any depth. The name must already use forward slashes with no leading
        /// slash, as both callers ensure.
        /// </summary>
        private static bool IsIgnoredMacZipMetaEntry(string entryName)
        {
            return entryName.StartsWith("__MACOSX/", StringComparison.OrdinalIgnoreCase) || entryName.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase) ||
                   entryName.EndsWith("/.DS_Store", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Treats an entry as a folder when its normalized name ends in a slash or its file-name
        /// part is empty.
        /// </summary>
        private static bool IsZipDirectoryEntry(string entryName, ZipArchiveEntry entry)
        {
            return entryName.EndsWith("/", StringComparison.Ordinal) || string.IsNullOrEmpty(entry.Name);
        }

        /// <summary>
        /// Work runs on a pool thread in three phases. First, a counting pass over the archive;
        /// second, extraction into a fresh temporary folder next to destPath; third, checks against
        /// the allowed list, then a replace-and-move into destPath and a written file list. All
        /// outcomes reach the caller only through onCompleted, posted to the main thread exactly
        /// once per call.
        /// </summary>
        private void UnZipProjectAsync(byte[] data, string destPath, string legalFileListContent, Action<float> onProgress = null, Action<bool> onCompleted = null)
        {
            // The context captured here is used later for every progress and completion callback.
            SynchronizationContext unityContext = SynchronizationContext.Current;
            if (unityContext == null)
            {
                Debug.LogError("[Local CC] UnZipProjectAsync 必须从 Unity 主线程调用，当前未捕获到 SynchronizationContext");
                onCompleted?.Invoke(false);
                return;
            }

            Debug.Log($"[Local CC] 开始解压本地编译环境");
            // The task is discarded, so this method returns immediately. Results arrive only
            // through the posted callbacks.
            _ = Task.Run(() =>
            {
                bool success = false;
                string summaryLog = null;
                string errorLog = null;
                List<string> warningLogs = new List<string>();

                string destFullPath = null;
                string tempUnzipPath = null;
                string fileListPath = null;
                int entryCount = 0;
                int expectedFileCount = 0;
                int actualDiskFileCount = 0;
                int skippedMetaCount = 0;
                int duplicateCount = 0;
                int caseConflictCount = 0;
                long totalUncompressedBytes = 0;
                long extractedBytes = 0;
                List<string> fileList = new List<string>();
                float lastReportProgress = -1f;

                // 限频进度回调 - 只有进度变化 >= 0.5% 或达到 100% 时才真正上报
                Action<float> reportProgress = progress =>
                {
                    progress = Clamp01(progress);
                    // For example, after 0.300 has been reported, 0.304 is dropped and 0.306 is
                    // sent. The first call and any value of 1 always go through. p is copied so
                    // that each posted callback keeps its own value.
                    if (progress < 1f && lastReportProgress >= 0f && progress - lastReportProgress < 0.005f)
                        return;
                    lastReportProgress = progress;
                    float p = progress;
                    unityContext.Post(_ => onProgress?.Invoke(p), null);
                };

                try
                {
                    // Bad input throws into the catch below, which leads to onCompleted(false)
                    // like any other failure.
                    if (data == null || data.Length == 0)
                    {
                        throw new Exception("zip data 为空");
                    }

                    if (string.IsNullOrWhiteSpace(destPath))
                    {
                        throw new Exception("destPath 为空");
                    }

                    if (string.IsNullOrWhiteSpace(legalFileListContent))
                    {
                        throw new Exception("legalFileListContent 为空");
                    }

                    // Trailing separators are trimmed so that GetDirectoryName returns the real
                    // parent and GetFileName returns the folder's own name.
                    destFullPath = Path.GetFullPath(destPath);
                    destFullPath = destFullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                    // A root path has no parent, and it is rejected.
                    string parentDir = Path.GetDirectoryName(destFullPath);
                    if (string.IsNullOrEmpty(parentDir))
                    {
                        throw new Exception("[Local CC] 无法获取目标目录父路径");
                    }

                    if (!Directory.Exists(parentDir))
                    {
                        Directory.CreateDirectory(parentDir);
                    }

                    // 同目录临时目录，确保 Move 原子成功
                    tempUnzipPath = Path.Combine(parentDir, Path.GetFileName(destFullPath) + "__unzipping_" + Guid.NewGuid().ToString("N").Substring(0, 6));

                    // 清理可能残留的旧临时目录
                    string tempPattern = Path.GetFileName(destFullPath) + "__unzipping_*";
                    // Leftover folders from earlier runs that match the folder name plus
                    // "__unzipping_*" are deleted after their file attributes are reset, which
                    // clears read-only. Failures here are ignored. The new temporary folder is
                    // created only afterwards, so it is never matched.
                    string[] oldTempDirs = Directory.GetDirectories(parentDir, tempPattern);
                    for (int i = 0; i < oldTempDirs.Length; i++)
                    {
                        try
                        {
                            string[] fs = Directory.GetFiles(oldTempDirs[i], "*", SearchOption.AllDirectories);
                            for (int j = 0; j < fs.Length; j++) File.SetAttributes(fs[j], FileAttributes.Normal);
                            Directory.Delete(oldTempDirs[i], true);
                        }
                        catch { /* 清理旧目录失败不影响新解压 */ }
                    }

                    // The temporary folder sits under the same parent as the destination, so the
                    // final Directory.Move stays within one volume.
                    Directory.CreateDirectory(tempUnzipPath);

                    // The trailing separator makes the prefix check below accept only paths inside
                    // the temporary folder, not a sibling whose name merely starts with the same
                    // text.
                    string baseFullPath = tempUnzipPath + Path.DirectorySeparatorChar;
                    // The exact-match set detects repeated paths, and the case-insensitive set
                    // detects paths that differ only in letter case.
                    HashSet<string> writtenFullPaths = new HashSet<string>(StringComparer.Ordinal);
                    HashSet<string> writtenCaseInsensitivePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    using (var dataStream = new MemoryStream(data, false))
                    using (var archive = new ZipArchive(dataStream, ZipArchiveMode.Read, false))
                    {
                        // The first pass writes nothing. It counts real files and sums their
                        // uncompressed sizes to drive progress.
                        entryCount = archive.Entries.Count;

                        for (int i = 0; i < archive.Entries.Count; i++)
                        {
                            ZipArchiveEntry entry = archive.Entries[i];
                            // Names are normalized to forward slashes with no leading slash. The
                            // second pass applies the same normalization, so both passes skip the
                            // same entries.
                            string entryName = entry.FullName ?? string.Empty;
                            entryName = entryName.Replace('\\', '/').TrimStart('/');
                            if (string.IsNullOrEmpty(entryName))
                                continue;

                            if (IsIgnoredMacZipMetaEntry(entryName))
                                continue;

                            if (IsZipDirectoryEntry(entryName, entry))
                                continue;

                            expectedFileCount++;

                            // Sums the declared sizes. If the next addition would overflow a long,
                            // the total becomes -1 and stops growing; a total of -1 or 0 switches
                            // progress to per-file counting.
                            if (entry.Length > 0 && totalUncompressedBytes >= 0)
                            {
                                if (totalUncompressedBytes > long.MaxValue - entry.Length)
                                {
                                    totalUncompressedBytes = -1;
                                }
                                else
                                {
                                    totalUncompressedBytes += entry.Length;
                                }
                            }
                        }

                        // An archive that holds only folders or macOS metadata fails here.
                        if (expectedFileCount <= 0)
                        {
                            throw new Exception("[Local CC] ZIP 中没有可解压文件");
                        }

                        // 初始化进度：开始
                        reportProgress(0.01f);

                        // One 1 MiB buffer is reused for every entry.
                        byte[] buffer = new byte[1024 * 1024];
                        bool hasReliableSize = totalUncompressedBytes > 0;

                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string entryName = entry.FullName ?? string.Empty;
                            entryName = entryName.Replace('\\', '/').TrimStart('/');
                            if (string.IsNullOrEmpty(entryName))
                                continue;

                            if (IsIgnoredMacZipMetaEntry(entryName))
                            {
                                skippedMetaCount++;
                                continue;
                            }

                            // Each entry is resolved against the temporary folder. A name that
                            // resolves outside it, for example through "../" segments, aborts the
                            // whole extraction. The check ignores letter case.
                            string fullPath = Path.GetFullPath(Path.Combine(tempUnzipPath, entryName));
                            if (!fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(fullPath, tempUnzipPath, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("[Local CC] ZIP 中存在非法路径: " + entry.FullName);
                            }

                            // Folder entries only create folders. They are not added to the file
                            // list.
                            if (IsZipDirectoryEntry(entryName, entry))
                            {
                                if (!Directory.Exists(fullPath))
                                    Directory.CreateDirectory(fullPath);
                                continue;
                            }

                            string fullPathKey = fullPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                            bool added = writtenFullPaths.Add(fullPathKey);
                            bool addedCaseInsensitive = writtenCaseInsensitivePaths.Add(fullPathKey);
                            // A path already seen exactly counts as a duplicate. A path that is
                            // new exactly but already seen in another case counts as a case
                            // conflict. The file is still written in both cases, and the failure
                            // comes after the loop. Warnings of all kinds share a cap of 20.
                            if (!added)
                            {
                                duplicateCount++;
                                if (warningLogs.Count < 20)
                                    warningLogs.Add("[Local CC] ZIP 中存在重复文件条目，后写会覆盖前写: " + entry.FullName);
                            }
                            else if (!addedCaseInsensitive)
                            {
                                caseConflictCount++;
                                if (warningLogs.Count < 20)
                                    warningLogs.Add("[Local CC] 检测到大小写路径冲突，不同设备可能表现不同: " + entry.FullName);
                            }

                            string entryDir = Path.GetDirectoryName(fullPath);
                            if (!string.IsNullOrEmpty(entryDir) && !Directory.Exists(entryDir))
                                Directory.CreateDirectory(entryDir);

                            // FileMode.Create truncates any file already at that path, so a
                            // duplicate entry overwrites the earlier one.
                            using (Stream inputStream = entry.Open())
                            using (FileStream outputStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                int readLen;
                                while ((readLen = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    outputStream.Write(buffer, 0, readLen);

                                    // 进度回调
                                    if (hasReliableSize)
                                    {
                                        extractedBytes += readLen;
                                        // Byte progress is scaled into 0 to 0.9. For example, 300
                                        // of 600 MB gives 0.5, which is reported as 0.45. Math.Min
                                        // keeps the ratio at most 1 if entries yield more bytes
                                        // than declared.
                                        float progress = (float)((double)Math.Min(extractedBytes, totalUncompressedBytes) / totalUncompressedBytes);
                                        reportProgress(progress * 0.9f);
                                    }
                                }
                                outputStream.Flush();
                            }

                            // Stores the path relative to the temporary folder with forward
                            // slashes, for example "bin/tool.exe", for the list check and the
                            // manifest.
                            string relativePath = fullPath.Substring(baseFullPath.Length);
                            relativePath = relativePath.Replace(Path.DirectorySeparatorChar, '/');
                            fileList.Add(relativePath);

                            // Without reliable sizes, progress advances per file. For example, 30
                            // of 120 files gives 0.25, reported as 0.225.
                            if (!hasReliableSize)
                            {
                                float progress = (float)fileList.Count / expectedFileCount;
                                reportProgress(progress * 0.9f);
                            }
                        }
                    }

                    // Three checks run in order: duplicates, then case conflicts, then the count
                    // of files on disk against the files recorded. Any mismatch fails the whole
                    // extraction.
                    actualDiskFileCount = fileList.Count;
                    int diskFileUnderTemp = Directory.GetFiles(tempUnzipPath, "*", SearchOption.AllDirectories).Length;
                    if (duplicateCount > 0)
                    {
                        throw new Exception("[Local CC] ZIP 中存在重复文件条目，数量=" + duplicateCount);
                    }
                    if (caseConflictCount > 0)
                    {
                        throw new Exception("[Local CC] ZIP 中存在大小写路径冲突，数量=" + caseConflictCount);
                    }
                    if (diskFileUnderTemp != actualDiskFileCount)
                    {
                        throw new Exception($"[Local CC] 解压结果异常，记录文件数={actualDiskFileCount}，磁盘文件数={diskFileUnderTemp}");
                    }

                    // 文件合法性验证（对比合法文件列表，基于解压文件列表验证）
                    reportProgress(0.92f);

                    // Each line is trimmed and has a leading BOM removed. Backslashes become
                    // slashes, leading slashes are dropped, and doubled slashes are collapsed.
                    // Blank lines are skipped. Matching is ordinal, so case must agree exactly. A
                    // repeated line is an error, and so is a list with no usable line.
                    HashSet<string> legalFilePaths = new HashSet<string>(StringComparer.Ordinal);
                    string[] legalLines = legalFileListContent.Replace("\r\n", "\n").Replace('\r', '\n').Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < legalLines.Length; i++)
                    {
                        string legalPath = legalLines[i] ?? string.Empty;
                        legalPath = legalPath.Trim().TrimStart('\uFEFF');
                        legalPath = legalPath.Replace('\\', '/').TrimStart('/');
                        while (legalPath.Contains("//")) legalPath = legalPath.Replace("//", "/");
                        if (string.IsNullOrEmpty(legalPath))
                            continue;
                        bool addedLegal = legalFilePaths.Add(legalPath);
                        if (!addedLegal)
                        {
                            throw new Exception("[Local CC] 合法文件列表存在重复项: " + legalPath);
                        }
                    }

                    if (legalFilePaths.Count == 0)
                    {
                        throw new Exception("[Local CC] 合法文件列表为空");
                    }

                    // Extracted paths get the same normalization, so the two sets compare like
                    // with like.
                    HashSet<string> extractedFilePaths = new HashSet<string>(StringComparer.Ordinal);
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        string extractedPath = fileList[i] ?? string.Empty;
                        extractedPath = extractedPath.Trim().TrimStart('\uFEFF');
                        extractedPath = extractedPath.Replace('\\', '/').TrimStart('/');
                        while (extractedPath.Contains("//")) extractedPath = extractedPath.Replace("//", "/");
                        if (string.IsNullOrEmpty(extractedPath))
                            continue;
                        bool addedExtracted = extractedFilePaths.Add(extractedPath);
                        if (!addedExtracted)
                        {
                            throw new Exception("[Local CC] 实际解压文件列表存在重复项: " + extractedPath);
                        }
                    }

                    // The comparison runs in both directions: allowed paths that were not
                    // extracted, and extracted paths that are not allowed. Up to 20 samples of
                    // each are kept for the error text.
                    int missingCount = 0;
                    int extraCount = 0;
                    List<string> missingSamples = new List<string>();
                    List<string> extraSamples = new List<string>();

                    foreach (string legalPath in legalFilePaths)
                    {
                        if (!extractedFilePaths.Contains(legalPath))
                        {
                            missingCount++;
                            if (missingSamples.Count < 20)
                                missingSamples.Add(legalPath);
                        }
                    }

                    foreach (string extractedPath in extractedFilePaths)
                    {
                        if (!legalFilePaths.Contains(extractedPath))
                        {
                            extraCount++;
                            if (extraSamples.Count < 20)
                                extraSamples.Add(extractedPath);
                        }
                    }

                    // Any missing or extra file fails the whole extraction before the destination
                    // is touched.
                    if (missingCount > 0 || extraCount > 0)
                    {
                        StringBuilder verifyError = new StringBuilder();
                        verifyError.Append($"[Local CC] 文件合法性验证失败，合法文件数={legalFilePaths.Count}，实际文件数={extractedFilePaths.Count}，缺少={missingCount}，多出={extraCount}");
                        if (missingSamples.Count > 0)
                        {
                            verifyError.Append("\n[Local CC] 缺少文件示例:");
                            for (int i = 0; i < missingSamples.Count; i++)
                                verifyError.Append("\n - ").Append(missingSamples[i]);
                        }
                        if (extraSamples.Count > 0)
                        {
                            verifyError.Append("\n[Local CC] 多出文件示例:");
                            for (int i = 0; i < extraSamples.Count; i++)
                                verifyError.Append("\n - ").Append(extraSamples[i]);
                        }
                        throw new Exception(verifyError.ToString());
                    }

                    reportProgress(0.95f);

                    // 原子替换最终目录
                    try
                    {
                        // The old destination is deleted after its attributes are reset, then the
                        // temporary folder is moved into its place. Between those two steps no
                        // destination folder exists.
                        if (Directory.Exists(destFullPath))
                        {
                            string[] oldFiles = Directory.GetFiles(destFullPath, "*", SearchOption.AllDirectories);
                            for (int i = 0; i < oldFiles.Length; i++) File.SetAttributes(oldFiles[i], FileAttributes.Normal);
                            Directory.Delete(destFullPath, true);
                        }

                        MoveDirectoryWithRetry(tempUnzipPath, destFullPath, warningLogs);
                        tempUnzipPath = null; // 移动成功，防止 finally 清理误删
                    }
                    catch
                    {
                        throw;
                    }

                    // 生成文件列表
                    fileListPath = Path.Combine(destFullPath, Path.GetFileName(destFullPath) + "_file_list.txt");
                    // The manifest is written inside the destination as "<folder>_file_list.txt",
                    // using platform separators and UTF-8 without a BOM. It is written after the
                    // list check, so it is not part of the comparison.
                    string[] relativePathsForWinFile = new string[fileList.Count];
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        // 生成的 file list 写当前平台路径分隔符
                        relativePathsForWinFile[i] = fileList[i].Replace('/', Path.DirectorySeparatorChar);
                    }
                    File.WriteAllLines(fileListPath, relativePathsForWinFile, new UTF8Encoding(false));

                    // The summary is logged on the main thread together with any collected
                    // warnings.
                    summaryLog = $"[Local CC] 解压完成，ZIP Entry={entryCount}，成功文件数={actualDiskFileCount}，" + $"磁盘文件数={diskFileUnderTemp}，跳过MAC元数据={skippedMetaCount}，" + $"重复路径={duplicateCount}，大小写冲突={caseConflictCount}，" + $"合法文件数={legalFilePaths.Count}，文件清单={fileListPath}，文件合法性验证通过";
                    success = true;

                    // 最终：完成
                    reportProgress(1f);
                }
                catch (Exception ex)
                {
                    // The temporary folder is deleted unless the move already succeeded, since
                    // tempUnzipPath is null after that. A failure after the move, such as writing
                    // the manifest, leaves the moved destination in place.
                    errorLog = "[Local CC] 解压失败: " + ex;
                    try
                    {
                        if (!string.IsNullOrEmpty(tempUnzipPath) && Directory.Exists(tempUnzipPath))
                            Directory.Delete(tempUnzipPath, true);
                    }
                    catch (Exception cleanupEx)
                    {
                        errorLog += "\n[Local CC] 清理解压临时目录失败: " + cleanupEx;
                    }
                }

                // Warnings, the summary or error, and onCompleted all run on the main thread after
                // the worker finishes, whichever way it ended.
                unityContext.Post(_ =>
                {
                    for (int i = 0; i < warningLogs.Count; i++)
                        Debug.LogWarning(warningLogs[i]);

                    if (success)
                        Debug.Log(summaryLog);
                    else
                        Debug.LogError(errorLog);

                    onCompleted?.Invoke(success);
                }, null);
            });
        }

        /// <summary>
        /// Makes up to 10 attempts, sleeping 300 ms before each retry, about 2.7 seconds of waiting
        /// in all. Only IOException and UnauthorizedAccessException are retried;
        /// DirectoryNotFoundException for a missing source is an IOException, so it is retried too.
        /// Other errors are rethrown at once. After ten failures it throws an IOException wrapping
        /// the last error.
        /// </summary>
        private void MoveDirectoryWithRetry(string sourcePath, string destPath, List<string> warningLogs = null)
        {
            Exception lastError = null;
            for (int i = 0; i < 10; i++)
            {
                if (i > 0) Thread.Sleep(300);
                try
                {
                    if (!Directory.Exists(sourcePath))
                    {
                        throw new DirectoryNotFoundException("[Local CC] 临时解压目录不存在: " + sourcePath);
                    }
                    Directory.Move(sourcePath, destPath);
                    return;
                }
                catch (Exception ex)
                {
                    if (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        lastError = ex;
                        if (warningLogs != null && warningLogs.Count < 20)
                            warningLogs.Add($"[Local CC] 移动临时解压目录失败，准备重试 {i + 1}/{10}: " + sourcePath + " -> " + destPath + ", error=" + ex.Message);
                        continue;
                    }
                    throw;
                }
            }
            throw new IOException("[Local CC] 移动临时解压目录失败，已达到最大重试次数: " + sourcePath + " -> " + destPath, lastError);
        }

        #endregion
    }
}
