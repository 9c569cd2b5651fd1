// PriviLioResourceService.cs
// 核桃下载页 ensureResources 的 C# 落地：依次请求 board / unit 资源清单
// → 比对本地 manifest / index.json → 下载缺失或损坏的文件 → 经 PriviLioResourceStore 原子
// 落盘、标记 complete、清理旧版本目录并更新 index.json。
// 全局静态服务：提供 Loading 进度（复用旧更新通道 EVT_UPDATE_UI_LOADING_DATA）、取消能力，
// 且托管 board 至 unit 整段生命周期（Ensure 内部会停留至下载完成）。
//
// 请求统一走 VeryFS 的 HttpRequest.SendRequest（async 返回 body，出错弹 MsgBoxType.Warring）。
// HwResUpdate 只负责语义路由：Parse → IsSuccess 才算成功。
//
// 目录语义（见 PriviLioResourceStore）：board 一份共用、unit 按 unitId 多份。

using System;
using System.Collections.Generic;
using System.IO;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace HardwarePlugin.ResourceUpdate
{
    /// <summary>
    /// Makes sure the board resource set and the unit resource set are on local disk, downloading
    /// them if needed, and reports progress to the loading UI. EnsureResourcesAsync asks the server
    /// for the board list and then the unit list. It checks each version directory through
    /// PriviLioResourceStore, asks the caller to confirm, and then downloads board files before
    /// unit files through DownloadAllAsync and WriteFileAtomic. Finished sets are marked complete,
    /// their old versions are removed, and they are registered in the index. Three static fields
    /// are shared across calls: the two "already requested this run" sets and the cancel flag,
    /// which is read after every await.
    /// </summary>
    public static class PriviLioResourceService
    {
        /// <summary>
        /// Prefix on every log line, so one Ensure pass can be followed in the log.
        /// </summary>
        private const string TAG = "[HwResUpdate]";

        // 服务资源接口路径（拼到域名 pyApiHost 之后）
        private const string BoardResourceApiPath =
            "/hardware-gateway/v1/gwpub/board/resources";
        /// <summary>
        /// Appended to WebAPI.Instance.PyApiHost by BuildBoardUrl and BuildUnitUrl, which then add
        /// the query string.
        /// </summary>
        private const string UnitResourceApiPath =
            "/hardware-gateway/v1/gwpub/unit/resources";

        // 超时：请求 15s、下载 30s
        private const int RequestTimeoutSeconds = 15;
        /// <summary>
        /// RequestTimeoutSeconds is passed to SendRequest, and DownloadTimeoutSeconds to
        /// DownLoadFileWithTimeout for each file.
        /// </summary>
        private const int DownloadTimeoutSeconds = 30;

        // Loading 进度条标题
        private const string LoadingTitle = "更新硬件资源";

        // 接口启用开关
        private const bool EnableBoardResourceRequest = true;
        private const bool EnableUnitResourceRequest = true;

        // 本次运行内已请求过的 board / unit：进入下载页仅探测一次服务端。
        private static readonly HashSet<string> BoardRequested = new HashSet<string>();
        /// <summary>
        /// A key is added only at the end of a pass that got this far without failing or being
        /// canceled. A failed or canceled call leaves the key out, so the next call asks the server
        /// again.
        /// </summary>
        private static readonly HashSet<int> UnitRequested = new HashSet<int>();

        /// <summary>
        /// Set by RequestCancel and cleared at the start of every EnsureResourcesAsync call, so a
        /// cancel made before a call starts has no effect on that call.
        /// </summary>
        private static bool _canceled;

        /// <summary>取消正在进行的探测/下载（与 macOS isDownloadCanceled 等价）。</summary>
        public static void RequestCancel()
        {
            // This does not abort a request or download already in flight. The flag is read after
            // each awaited step returns and before each file starts.
            _canceled = true;
        }

        /// <summary>
        /// 确保 board + unit 的资源齐全。缺失则触发下载并等待所有文件完成；
        /// 已齐全或本次运行已请求过则直接返回。
        /// onDownloadRequested：首次进入下载前的确认回调——任一目录缺失需下载时让调用方
        /// 先弹窗（与 macOS 先等用户按 Download 再下载一致）；返回 false 或回调出错视为取消，
        /// 避免页面已关闭仍偷偷下载；未提供时直接开下。已 complete 的情形不触发确认直接返回。
        /// 返回 Ensured 表示真正执行过下载，UIDownloadTask 用它决定要不要
        /// ReloadAllHardwareCSV 重读 CSV（避免 UpToDate 时丢弃固件协议模式）。
        /// </summary>
        public static async FSTask<PriviLioResourceResult> EnsureResourcesAsync(
            string boardName, int unitId, int unitVersion,
            Action onDownloadStarted = null, Func<FSTask<bool>> onDownloadRequested = null)
        {
            // Clearing here means only cancels arriving during this call count.
            _canceled = false;
            // An empty boardName is never "cached", so both-cached can never be true then. The
            // board request is also skipped for an empty name.
            var boardCached = !string.IsNullOrEmpty(boardName) && BoardRequested.Contains(boardName);
            var unitCached = UnitRequested.Contains(unitId);
            Debug.Log($"{TAG} Ensure begin: boardName={boardName}, unitId={unitId}, unitVersion={unitVersion}, boardCached={boardCached}, unitCached={unitCached}");
            // Example: both keys were added by an earlier successful pass, so no request is made
            // and nothing is reindexed.
            if (boardCached && unitCached)
            {
                Debug.Log($"{TAG} Ensure: both cached this run, skip request → UpToDate");
                return PriviLioResourceResult.UpToDate;
            }

            PriviLioResourceResponse boardResponse = null;
            if (!boardCached && !string.IsNullOrEmpty(boardName))
            {
                // The board is requested first. A failure here returns before the unit request is
                // ever sent.
                boardResponse = await RequestAsync(BuildBoardUrl(boardName));
                if (_canceled)
                {
                    Debug.Log($"{TAG} canceled after board request");
                    return PriviLioResourceResult.Canceled;
                }

                // A null response means the request threw or Parse returned null. Either case,
                // like a response that is not IsSuccess, ends the call as Failed.
                if (boardResponse == null || !boardResponse.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} board resources request FAILED, boardName={boardName}, errcode={boardResponse?.ErrCode}, errmsg={boardResponse?.ErrMsg}");
                    return PriviLioResourceResult.Failed;
                }

                Debug.Log($"{TAG} board resources ok: hasVersion={boardResponse.HasVersion}, version={boardResponse.ResourceVersion}, count={boardResponse.Resources.Count}");
                Debug.Log($"{TAG} board resource names: {FormatResourceNames(boardResponse.Resources)}");
            }

            PriviLioResourceResponse unitResponse = null;
            // The unit is requested whenever it is not cached, even if boardName was empty.
            if (!unitCached)
            {
                unitResponse = await RequestAsync(BuildUnitUrl(unitId, unitVersion));
                if (_canceled)
                {
                    Debug.Log($"{TAG} canceled after unit request");
                    return PriviLioResourceResult.Canceled;
                }

                if (unitResponse == null || !unitResponse.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} unit resources request FAILED, unitId={unitId}, unitVersion={unitVersion}, errcode={unitResponse?.ErrCode}, errmsg={unitResponse?.ErrMsg}");
                    return PriviLioResourceResult.Failed;
                }

                Debug.Log($"{TAG} unit resources ok: unitId={unitId}, count={unitResponse.Resources.Count}");
                Debug.Log($"{TAG} unit resource names: {FormatResourceNames(unitResponse.Resources)}");
            }

            // ---- board 目录判定 ----
            string boardDir = null;
            List<PriviLioResourceItem> boardItems = null;
            var needBoardDownload = false;
            if (boardResponse != null)
            {
                // A board response without a version maps to version directory 0.
                int boardVer = boardResponse.HasVersion ? boardResponse.ResourceVersion : 0;
                boardDir = PriviLioResourceStore.GetBoardVersionDir(boardName, boardVer);
                boardItems = boardResponse.Resources;
                // A download is needed if the complete marker is missing, or if the files on disk
                // do not satisfy the new manifest. So a complete directory with changed or damaged
                // files is still fetched again.
                needBoardDownload = !PriviLioResourceStore.IsComplete(boardDir) ||
                                    !PriviLioResourceStore.IsManifestSatisfied(boardDir, boardItems);
                Debug.Log($"{TAG} board dir={boardDir}, needDownload={needBoardDownload}");
            }

            // ---- unit 目录判定 ----
            string unitDir = null;
            List<PriviLioResourceItem> unitItems = null;
            var needUnitDownload = false;
            if (unitResponse != null)
            {
                // The unit directory is keyed by the caller's unitId and unitVersion, not by
                // anything in the response.
                unitDir = PriviLioResourceStore.GetUnitVersionDir(unitId, unitVersion);
                unitItems = unitResponse.Resources;
                needUnitDownload = !PriviLioResourceStore.IsComplete(unitDir) ||
                                   !PriviLioResourceStore.IsManifestSatisfied(unitDir, unitItems);
                Debug.Log($"{TAG} unit dir={unitDir}, needDownload={needUnitDownload}");
            }

            var didDownload = false;
            // When neither set needs files, no confirmation is asked and no callback runs.
            // Execution goes straight to indexing.
            if (needBoardDownload || needUnitDownload)
            {
                // 弹确认阶段：用户未确认时直接返回 Canceled；点下载才开始下载。回调抛错视为未确认。
                if (onDownloadRequested != null)
                {
                    bool confirmed;
                    try
                    {
                        // The confirmation is awaited only once, even if both sets need
                        // downloading.
                        confirmed = await onDownloadRequested();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"{TAG} onDownloadRequested callback error: {ex.Message}");
                        confirmed = false;
                    }

                    // The flag is checked too, because RequestCancel may have been called while
                    // the dialog was open.
                    if (!confirmed || _canceled)
                    {
                        Debug.Log($"{TAG} download rejected by user");
                        return PriviLioResourceResult.Canceled;
                    }
                }

                // Unlike the confirmation callback, an exception here is only logged and the
                // download goes ahead.
                try
                {
                    onDownloadStarted?.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"{TAG} onDownloadStarted callback error: {ex.Message}");
                }

                // Only sets that will actually be downloaded count toward the progress total.
                // Example: board needs 3 MB and unit is complete, so totalBytes is 3 MB and the
                // bar can reach 100% on board files alone.
                var totalBytes = SumSize(needBoardDownload ? boardItems : null) +
                                 SumSize(needUnitDownload ? unitItems : null);
                long downloadedBase = 0;
                Debug.Log($"{TAG} download start: totalBytes={totalBytes}, board={needBoardDownload}, unit={needUnitDownload}");

                if (needBoardDownload)
                {
                    // Board files start at progress base 0. On failure the call returns before the
                    // unit set is touched.
                    var ok = await DownloadAllAsync(boardDir, boardItems, totalBytes, downloadedBase);
                    if (!ok)
                    {
                        Debug.LogWarning($"{TAG} board download {(_canceled ? "CANCELED" : "FAILED")}");
                        return _canceled ? PriviLioResourceResult.Canceled : PriviLioResourceResult.Failed;
                    }

                    // The marker is written only after every file of the set is on disk. Cleanup
                    // then keeps this directory and removes the other version directories under
                    // the board's parent.
                    PriviLioResourceStore.MarkComplete(boardDir);
                    PriviLioResourceStore.CleanupOldVersions(PriviLioResourceStore.GetBoardParentDir(boardName), boardDir);
                    // Moves the base past the board bytes so unit progress continues from there.
                    // Example: 3 MB board plus 1 MB unit gives 4 MB total, and unit progress
                    // starts at 3 MB.
                    downloadedBase += SumSize(boardItems);
                    didDownload = true;
                    Debug.Log($"{TAG} board download done + marked complete: {boardDir}");
                }

                if (needUnitDownload)
                {
                    // A board download that succeeded earlier stays marked complete even if this
                    // unit download fails. A later call will then find the board satisfied and
                    // skip it.
                    var ok = await DownloadAllAsync(unitDir, unitItems, totalBytes, downloadedBase);
                    if (!ok)
                    {
                        Debug.LogWarning($"{TAG} unit download {(_canceled ? "CANCELED" : "FAILED")}");
                        return _canceled ? PriviLioResourceResult.Canceled : PriviLioResourceResult.Failed;
                    }

                    PriviLioResourceStore.MarkComplete(unitDir);
                    PriviLioResourceStore.CleanupOldVersions(PriviLioResourceStore.GetUnitParentDir(unitId), unitDir);
                    didDownload = true;
                    Debug.Log($"{TAG} unit download done + marked complete: {unitDir}");
                }
            }

            // ---- 索引登记（每路独立调用，避免单次调用多个目录的文件同名冲突）----
            if (boardResponse != null)
            {
                // Indexing also runs when no download was needed, so a set that was already
                // complete still gets registered.
                PriviLioResourceStore.RegisterToIndex(boardDir, boardItems);
                // The name is added only after the set is indexed, so later calls in this run skip
                // the board request.
                BoardRequested.Add(boardName);
                Debug.Log($"{TAG} board indexed + cached: boardName={boardName}");
            }

            if (unitResponse != null)
            {
                PriviLioResourceStore.RegisterToIndex(unitDir, unitItems);
                UnitRequested.Add(unitId);
                Debug.Log($"{TAG} unit indexed + cached: unitId={unitId}");
            }

            // Updated means at least one set was downloaded. UpToDate covers both the cached case
            // and the already-complete case.
            var result = didDownload ? PriviLioResourceResult.Updated : PriviLioResourceResult.UpToDate;
            // IndexCount is logged to show the index size after both registrations.
            Debug.Log($"{TAG} Ensure done → {result} (indexTotal={PriviLioResourceStore.IndexCount})");
            return result;
        }

        /// <summary>发起 GET：HttpRequest.SendRequest 出错时弹 MsgBoxType.Warring 窗口；
        /// 返回 body 交由 PriviLioResourceResponse.Parse 解析，异常时返回 null。</summary>
        private static async FSTask<PriviLioResourceResponse> RequestAsync(string url)
        {
            try
            {
                Debug.Log($"{TAG} request → {url}");
                // Sends a GET with an empty body and a 15-second timeout. The awaited result is
                // the response body text.
                var json = await VeryFS.Framework.App.HttpRequest.Instance.SendRequest(
                    url, string.Empty, "GET", true, "application/json", false, RequestTimeoutSeconds,
                    VeryFS.Framework.Runtime.MsgBoxType.Warring, true);
                Debug.Log($"{TAG} response ← {url}, body={TrimForLog(json)}");
                // Parse may return null for a body it cannot read. That null is returned as is,
                // and the caller counts it as a failure.
                var response = PriviLioResourceResponse.Parse(json);
                if (response == null)
                {
                    Debug.LogWarning($"{TAG} parse FAILED: {url}, body={TrimForLog(json)}");
                }

                return response;
            }
            catch (Exception ex)
            {
                // Any exception from the send or the parse becomes null, so EnsureResourcesAsync
                // has only one failure path to handle.
                Debug.LogWarning($"{TAG} request exception: {url}, error={ex}");
                return null;
            }
        }

        private static string TrimForLog(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Caps logged bodies at 800 characters. Example: a 2,000-character body logs its first
            // 800 plus "...".
            return value.Length <= 800 ? value : value.Substring(0, 800) + "...";
        }

        private static string FormatResourceNames(List<PriviLioResourceItem> items)
        {
            if (items == null || items.Count == 0) return "<empty>";

            var names = new List<string>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item != null && item.IsValid) names.Add(item.FileName);
            }

            return names.Count == 0 ? "<none>" : string.Join(",", names);
        }

        /// <summary>逐个下载 items 到目标 versionDir；全部落盘且通过尺寸校验返回 true，
        /// 取消或失败返回 false。已落盘且通过尺寸校验的文件直接跳过。</summary>
        private static async FSTask<bool> DownloadAllAsync(
            string versionDir, List<PriviLioResourceItem> items, long totalBytes, long downloadedBase)
        {
            // An empty list counts as success, so the caller still marks the directory complete.
            if (items == null || items.Count == 0) return true;

            try
            {
                // CreateDirectory does nothing when the directory already exists, so resuming into
                // a partial directory works.
                Directory.CreateDirectory(versionDir);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"{TAG} create dir failed: {versionDir}, error={ex.Message}");
                return false;
            }

            var batchBase = downloadedBase;
            for (int i = 0; i < items.Count; i++)
            {
                // Cancel is checked before each file, so a cancel stops the batch at the next file
                // boundary.
                if (_canceled) return false;

                var item = items[i];
                // Null or invalid items are skipped without failing. SumSize leaves them out too,
                // so the progress total stays consistent.
                if (item == null || !item.IsValid) continue;

                var normalizedFileName = PriviLioResourceStore.NormalizeLocalFileName(item.FileName);
                // A name that NormalizeLocalFileName rejects fails the whole set instead of being
                // skipped.
                if (normalizedFileName == null)
                {
                    Debug.LogWarning($"{TAG} invalid manifest file name: {item.FileName}");
                    return false;
                }
                var finalPath = Path.Combine(versionDir, normalizedFileName);
                // A file already on disk that passes IsFileValid for the manifest size is not
                // downloaded again, but its size still counts toward progress.
                if (PriviLioResourceStore.IsFileValid(finalPath, item.FileSize))
                {
                    batchBase += item.FileSize;
                    ReportProgress(batchBase, totalBytes);
                    Debug.Log($"{TAG} skip (already valid): {item.FileName} [{i + 1}/{items.Count}]");
                    continue;
                }

                Debug.Log($"{TAG} downloading [{i + 1}/{items.Count}]: {item.FileName}, size={item.FileSize}, url={item.FileUrl}");
                // The lambda would capture the batchBase variable itself, which changes later.
                // Copying it into itemBase keeps this file's progress measured from the base at
                // the time it started.
                var itemBase = batchBase;
                var bytes = await Scripts.Hotfix.WebRequestUtil.DownLoadFileWithTimeout(
                    item.FileUrl,
                    (downloaded, total) => ReportProgress(itemBase + downloaded, totalBytes),
                    string.Empty,
                    DownloadTimeoutSeconds);

                // The download is awaited to the end first. Its bytes are dropped if a cancel came
                // in meanwhile.
                if (_canceled)
                {
                    Debug.Log($"{TAG} canceled during download: {item.FileName}");
                    return false;
                }

                // An empty body counts as a failed download even when the manifest size is 0.
                if (bytes == null || bytes.Length == 0)
                {
                    Debug.LogWarning($"{TAG} download FAILED (empty): {item.FileUrl}");
                    return false;
                }

                // manifest 提供 FileSize 时做大小校验，防止截断写盘
                if (item.FileSize > 0 && bytes.Length != item.FileSize)
                {
                    Debug.LogWarning($"{TAG} size mismatch: {item.FileName}, expect={item.FileSize}, got={bytes.Length}");
                    return false;
                }

                // A write failure has already been logged inside WriteFileAtomic, so only the
                // failure is passed on here.
                if (!WriteFileAtomic(finalPath, bytes))
                {
                    return false;
                }

                // When FileSize is positive this equals FileSize, because the size check above
                // passed.
                batchBase += bytes.Length;
                ReportProgress(batchBase, totalBytes);
            }

            return true;
        }

        /// <summary>临时文件落盘后覆盖目标，避免进程中途崩溃留下残缺文件被误判完成。</summary>
        private static bool WriteFileAtomic(string finalPath, byte[] bytes)
        {
            // The bytes go to a sibling ".tmp" file first, so the final name never holds a partly
            // written file.
            var tempPath = finalPath + ".tmp";
            try
            {
                File.WriteAllBytes(tempPath, bytes);
                // The existing target is deleted before the move, because File.Move fails if the
                // destination already exists.
                if (File.Exists(finalPath)) File.Delete(finalPath);
                File.Move(tempPath, finalPath);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"{TAG} write file failed: {finalPath}, error={ex.Message}");
                try
                {
                    // Removes a leftover temp file so it does not remain in the version directory.
                    if (File.Exists(tempPath)) File.Delete(tempPath);
                }
                catch
                {
                    // 清理失败不影响主流程
                }

                return false;
            }
        }

        /// <summary>项目统一进度条：发 MVC 通知 EVT_UPDATE_UI_LOADING_DATA。</summary>
        private static void ReportProgress(long downloaded, long total)
        {
            // The ratio is a percentage clamped to 0–100, and it is 0 when the total is 0.
            // Example: 300 of 1,200 bytes gives 25.
            var ratio = total > 0 ? Mathf.Clamp((float)(100.0 * downloaded / total), 0f, 100f) : 0f;
            // 进度文案：一位小数，自动换单位（G / M / K / B 1024 进制）
            var data = new LoadingData(ratio, LoadingTitle, FormatProgressSize(downloaded, total));
            // The notification is sent synchronously from whatever context the download callback
            // or loop is running on.
            VeryFacade.Instance.SendNotification("EVT_UPDATE_UI_LOADING_DATA", data, null);
        }

        /// <summary>按 total 选最大单位，downloaded/total 同单位除；1 位小数 ("29.8/938.7G")。</summary>
        private static string FormatProgressSize(long downloaded, long total)
        {
            double div;
            string unit;
            // The unit is chosen from the total only, so both numbers share it. Example: total
            // 1,572,864 and downloaded 524,288 pick M and give "0.5/1.5M".
            if (total >= 1024.0 * 1024 * 1024) { div = 1024.0 * 1024 * 1024; unit = "G"; }
            else if (total >= 1024.0 * 1024) { div = 1024.0 * 1024; unit = "M"; }
            else if (total >= 1024.0) { div = 1024.0; unit = "K"; }
            else { div = 1.0; unit = "B"; }
            return $"{downloaded / div:0.0}/{total / div:0.0}{unit}";
        }

        private static long SumSize(List<PriviLioResourceItem> items)
        {
            if (items == null) return 0;
            long sum = 0;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Items with no positive FileSize add nothing, so sets with no sizes give a total
                // of 0 and the progress bar stays at 0.
                if (item != null && item.IsValid && item.FileSize > 0) sum += item.FileSize;
            }

            return sum;
        }

        private static string BuildBoardUrl(string boardName)
        {
            // boardName is placed into the query string as it is, with no escaping applied here.
            return $"{Scripts.Hotfix.WebAPI.Instance.PyApiHost}{BoardResourceApiPath}?boardName={boardName}";
        }

        private static string BuildUnitUrl(int unitId, int unitVersion)
        {
            return $"{Scripts.Hotfix.WebAPI.Instance.PyApiHost}{UnitResourceApiPath}?unitId={unitId}&unitVersion={unitVersion}";
        }
    }
}
