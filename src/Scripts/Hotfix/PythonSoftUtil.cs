/*
 * Keeps extracted web-code folders current: CheckJsCodeUpdate runs either the single PythonWeb
 * check or a loop over the webCodeAttrs list; each check reads a version from a packaged asset or
 * a server text file, compares it with the version file inside the extracted folder, and when that
 * is missing or older fetches zip bytes, extracts them and writes the version file last. Each
 * WebCodeAttr carries a download state that makes a second check of the same entry wait. Other
 * helpers parse judge JSON, rewrite compiler-message row:column prefixes, build and compare zips,
 * and cache downloads on disk.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using VeryFS.Utilities.Async;
using UnityEngine;
using VeryFS.Framework.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FairyGUI;
using LitJson;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public static partial class PythonSoftUtil
    {
        /// <summary>The JSON settings for reading the page's messages into plain objects.</summary>
        public static readonly Newtonsoft.Json.JsonSerializerSettings Default_ConvertToSimpleObject_settings =
            new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None };

        /// <summary>How many lines of the code are statements (neither blank nor comments).</summary>
        public static int GetTrueBlockCount(string code)
        {
            // Null or empty code counts as zero; otherwise each '\n'-separated line is trimmed
            // first, so indented comments are excluded too. Example: "x = 1\n  # note\n\n//
            // y\nprint(x)" gives 2, because the hash line, the blank line and the slash line are
            // dropped. A '\r' left over from CRLF text is removed by Trim, so such text counts the
            // same.
            if (string.IsNullOrEmpty(code)) return 0;
            int count = 0;
            foreach (string line in code.Split('\n'))
            {
                string text = line.Trim();
                if (text.Length > 0 && !text.StartsWith("#") && !text.StartsWith("//")) count++;
            }
            return count;
        }

        /// <summary>
        /// Zip address for the single-folder path, read by DownloadJsCode. It has no query of its
        /// own; DownloadJsCode appends "?time=" plus the version string, so the URL changes
        /// whenever the server version changes.
        /// </summary>
        public static string jsCodeZipUrl {
            get { 
                return "https://static.example/u3d/test/python/dist.zip";
            }
        }
        /// <summary>
        /// Shared list of update targets, filled by InitWebCodeAttrs on first use by either
        /// CheckJsCodeSingleUpdate or CheckAllWebCodeUpdate. Its order is the order
        /// CheckAllWebCodeUpdate checks them in, which matters for nested folders. The same
        /// WebCodeAttr instances persist across calls, so their download state is seen by every
        /// caller.
        /// </summary>
        private static List<WebCodeAttr> webCodeAttrs = new List<WebCodeAttr>();

        /// <summary>
        /// Returns 1 when everything checked is current or was refreshed and 0 on failure; the
        /// single-folder path can also pass on 2 from its download step.
        /// GlobalDefine.IsUseNewLoading selects the loop over all webCodeAttrs instead of the
        /// single PythonWeb folder. Both branches catch their own exceptions, so the Stop call
        /// below is reached.
        /// </summary>
        public static async FSTask<int> CheckJsCodeUpdate()
        {
            var result = 0;
            CodeTimer.Start("CheckJsCodeUpdateAll");
            if (GlobalDefine.IsUseNewLoading)
            {
                result = await CheckAllWebCodeUpdate();
            }
            else
            {
                result = await CheckJsCodeUpdateBack();
            }
            CodeTimer.Stop("CheckJsCodeUpdateAll");
            return result;
        }

        public static async FSTask<int> CheckJsCodeSingleUpdate(string webCodeType)
        {
            var result = 0;
            // The list is built lazily here as well, so a single-entry check works before any full
            // update has run.
            if (webCodeAttrs == null || webCodeAttrs.Count == 0)
            {
                InitWebCodeAttrs();
            }

            // The argument is compared with each entry's webPath, not with its webCodeType field,
            // and only the first match is checked. An unknown value leaves result at 0, so callers
            // see the same code as a failed check.
            for (var i = 0; i < webCodeAttrs.Count; i++)
            {
                var webCodeAttr = webCodeAttrs[i];
                if (webCodeAttr.webPath == webCodeType)
                {
                    result = await CheckJsCodeUpdateEx(webCodeAttr);
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Log prefix shared by the update messages and by the cache and parser error logs further
        /// down.
        /// </summary>
        private const string TAG = "[PythonSoftUtil.CheckUpdate]";
        
        /// <summary>
        /// Version file address for the single-folder path; the request appends the current ticks
        /// to it. localTimeFileName below names the copy of that version text stored inside the
        /// extracted folder.
        /// </summary>
        private static string jsCodeTimestampTxt = "https://static.example/u3d/test/python/config.txt";
        private static string localTimeFileName = "config.txt";

        /// <summary>
        /// Single-folder counterpart of CheckJsCodeUpdateEx, fixed to the PythonWeb folder and the
        /// pythonweb asset names, with no download-state flag of its own. Returns 0 when the
        /// version asset is missing or anything throws, 1 when the local copy is current, or
        /// whatever DownloadJsCode returns (0, 1 or 2).
        /// </summary>
        public static async FSTask<int> CheckJsCodeUpdateBack()
        {
            try
            {
                UnityEngine.Debug.Log("[PythonSoftUtil.CheckUpdate]Python CheckJsCodeUpdate Start");
                var localTargetPath = Path.Combine(UnityEngine.Application.persistentDataPath, "PythonWeb");
                var timeFilePath = Path.Combine(localTargetPath, localTimeFileName);
                var somTimeStr = String.Empty;
                // With IsUseBundleWeb both the version and, later, the zip come from packaged
                // assets, so this path makes no network request.
                if (AppDefines.IsUseBundleWeb)
                {
                    var asyncAsset = AssetLoader.StartLoad("json/pythonwebcodeversion.txt");
                    var asset = await asyncAsset.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        UnityEngine.Debug.LogError("json/pythonwebcodeversion.txt is null");
                        return 0;
                    }
                    // GetEncodingBOMStr turns the asset bytes into text; that text is parsed as a
                    // long below, so it is expected to hold a bare integer.
                    somTimeStr = global::IL2CppUtility.GetEncodingBOMStr(textAsset.bytes);
                    asyncAsset = null;
                    textAsset = null;
                }
                else
                {
                    // Appending the current ticks gives every request a distinct URL, so a cached
                    // copy of an earlier version file is not returned; the ticks play no part in
                    // the version compared below.
                    byte[] data = await GetDataFromServer(jsCodeTimestampTxt + "?timestamp=" + System.DateTime.Now.Ticks);
                    somTimeStr = global::IL2CppUtility.GetEncodingBOMStr(data);
                    data = null;
                }

                // long.TryParse writes 0 when the text is empty or not a number, so an unreadable
                // server version counts as 0 and can never exceed a readable local one. Example:
                // server text "205" against local "190" gives 205 > 190 and a download; server
                // text "abc" gives 0 and no download, unless the folder or file is missing.
                long serverTime = 0;
                long.TryParse(somTimeStr, out serverTime);
                
                UnityEngine.Debug.LogFormat("[PythonSoftUtil.CheckUpdate] try to parse the data jsTime:{0}, serverTime:{1}", somTimeStr, serverTime);

                // Three cases download, tested in this order: the folder is missing, the version
                // file inside it is missing, or the server number is larger. The folder test comes
                // first because the version file lives inside the folder that extraction
                // recreates.
                if (!Directory.Exists(localTargetPath))
                {
                    UnityEngine.Debug.Log("[PythonSoftUtil.CheckUpdate]本地没有web代码，所以下载");
                    var result = await DownloadJsCode(somTimeStr);
                    Debug.Log(TAG + $"下载web完成 {result}");
                    return result;
                }

                if (!File.Exists(timeFilePath))
                {
                    Debug.Log("[PythonSoftUtil.CheckUpdate]本地没有web的时间对比文件，所以下载" + localTargetPath);
                    var result = await DownloadJsCode(somTimeStr);
                    Debug.Log(TAG + $"下载web完成 {result}");
                    return result;
                }else 
                {
                    string localTimeStr = File.ReadAllText(timeFilePath);
                    // The -1 start value does not survive: TryParse sets localTime to 0 when the
                    // saved text is not a number, so a corrupt local file triggers a download only
                    // when the server number is above 0. Equal numbers mean up to date, and a
                    // lower server number never replaces the local copy.
                    long localTime = -1;
                    long.TryParse(localTimeStr, out localTime);
                    Debug.LogFormat("[PythonSoftUtil.CheckUpdate] try to read local time from the file {0}{1}", localTimeStr, localTime);
                    if (serverTime > localTime)
                    {
                        Debug.Log("[PythonSoftUtil.CheckUpdate]本地的时间对比文件没有服务器新，所以下载");
                        var result = await DownloadJsCode(somTimeStr);
                        Debug.Log(TAG + $"下载web完成 {result}");
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", ex.ToString());
                return 0;
            }
            
            // Reached when the local copy is at least as new as the server's number, so nothing
            // was downloaded.
            return 1;
        }

        /// <summary>
        /// Per-entry update check with the entry's download state as a busy flag. A caller arriving
        /// while a check runs waits for the state to return to None and then reports 1, without
        /// learning the running check's own result. The test and the assignment to Ing have no
        /// await between them, so two callers on one thread cannot both pass. Each return inside
        /// the try and its catch sets the state back to None, so later callers are not left
        /// waiting.
        /// </summary>
        public static async FSTask<int> CheckJsCodeUpdateEx(WebCodeAttr webCodeAttr)
        {
            if (webCodeAttr.WebCodeAttrDownLoadState == WebCodeAttrDownLoadState.Ing)
            {
                global::IL2Log.LogOnline("CheckJsCodeUpdateEx->" + webCodeAttr.webCodeType + "--" + webCodeAttr.webPath +
                                         "-" +
                                         webCodeAttr.jsCodeBundlePath + "-DownLoadIng", null);
                // Waits until the running check resets the state; nothing here bounds how long
                // that takes.
                await  FSTask.When(() => webCodeAttr.WebCodeAttrDownLoadState == WebCodeAttrDownLoadState.None);
                global::IL2Log.LogOnline("CheckJsCodeUpdateEx->" + webCodeAttr.webCodeType + "--" + webCodeAttr.webPath +
                                         "-" +
                                         webCodeAttr.jsCodeBundlePath + "--DownLoadIng-Complete", null);
                return 1;
            }
            webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.Ing;

            UnityEngine.Debug.Log("[PythonSoftUtil.CheckUpdate]Python CheckJsCodeUpdate Start");
            // The entry's folder under persistentDataPath and the version file inside it; for
            // nested entries such as CppNewWeb/TaskTargetWeb this folder sits inside another
            // entry's folder.
            var localTargetPath =
                Path.Combine(UnityEngine.Application.persistentDataPath, webCodeAttr.webPath);
            var timeFilePath = Path.Combine(localTargetPath, webCodeAttr.localTimeFileName);
            var somTimeStr = String.Empty;
            try
            {
                // Same branch as the single-folder path, but the asset name comes from
                // jsCodeVersionBundlePath and the timer keys include webPath, so each entry is
                // timed separately. On a missing asset the flag is cleared before returning 0,
                // which makes CheckAllWebCodeUpdate stop at this entry.
                if (AppDefines.IsUseBundleWeb)
                {
                    CodeTimer.Start("ReadLocalTimeFile   " + webCodeAttr.webPath);
                    var asyncAsset = AssetLoader.StartLoad(webCodeAttr.jsCodeVersionBundlePath);
                    var asset = await asyncAsset.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        UnityEngine.Debug.LogError(webCodeAttr.jsCodeVersionBundlePath + " is null");
                        webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                        return 0;
                    }

                    somTimeStr = global::IL2CppUtility.GetEncodingBOMStr(textAsset.bytes);
                    CodeTimer.Stop("ReadLocalTimeFile   " + webCodeAttr.webPath);
                    asyncAsset = null;
                    textAsset = null;
                }
                else
                {
                    CodeTimer.Start("GetDataFromServer" + webCodeAttr.webPath);
                    // Fresh ticks on each request give a distinct URL, so an earlier cached
                    // version file is not served.
                    byte[] data = await GetDataFromServer(webCodeAttr.jsCodeTimestampTxt + "?timestamp=" +
                                                          System.DateTime.Now.Ticks);
                    somTimeStr = global::IL2CppUtility.GetEncodingBOMStr(data);
                    CodeTimer.Stop("GetDataFromServer" + webCodeAttr.webPath);
                    data = null;
                }

                long serverTime = 0;
                long.TryParse(somTimeStr, out serverTime);

                UnityEngine.Debug.LogFormat("[PythonSoftUtil.CheckUpdate] try to parse the data jsTime:{0}, serverTime:{1}",
                    somTimeStr, serverTime);

                // Download rules match the single-folder path: missing folder, missing version
                // file, or a larger server number. DownloadJsCodeEx returns 0, 1 or 2, passed back
                // unchanged; CheckAllWebCodeUpdate treats only 0 as failure, so a 2 from an
                // exception while writing does not stop its loop.
                if (!Directory.Exists(localTargetPath))
                {
                    UnityEngine.Debug.Log("[PythonSoftUtil.CheckUpdate]本地没有web代码，所以下载");
                    var result = await DownloadJsCodeEx(webCodeAttr, somTimeStr);
                    Debug.Log(TAG + $"下载web完成 {result}");
                    webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                    return result;
                }

                if (!File.Exists(timeFilePath))
                {
                    Debug.Log("[PythonSoftUtil.CheckUpdate]本地没有web的时间对比文件，所以下载" + localTargetPath);
                    var result = await DownloadJsCodeEx(webCodeAttr, somTimeStr);
                    Debug.Log(TAG + $"下载web完成 {result}");
                    webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                    return result;
                }
                else
                {
                    string localTimeStr = File.ReadAllText(timeFilePath);
                    long localTime = -1;
                    long.TryParse(localTimeStr, out localTime);
                    Debug.LogFormat("[PythonSoftUtil.CheckUpdate] try to read local time from the file {0}{1}",
                        localTimeStr, localTime);
                    if (serverTime > localTime)
                    {
                        Debug.Log("[PythonSoftUtil.CheckUpdate]本地的时间对比文件没有服务器新，所以下载");
                        var result = await DownloadJsCodeEx(webCodeAttr, somTimeStr);
                        Debug.Log(TAG + $"下载web完成 {result}");
                        webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                        return result;
                    }
                    else
                    {
                        // The local copy is current; only the busy flag needs clearing before the
                        // return of 1 below.
                        webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag here keeps an exception from leaving the entry marked busy,
                // which would make later callers wait without end.
                webCodeAttr.WebCodeAttrDownLoadState = WebCodeAttrDownLoadState.None;
                UnityEngine.Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", ex.ToString());
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Fetches the PythonWeb zip from the packaged asset or the server, extracts it, and only
        /// then writes the version text into the folder. Returns 0 on a missing asset or failed
        /// extraction, 1 on success, and 2 if anything throws.
        /// </summary>
        private async static FSTask<int> DownloadJsCode(string timeStr)
        {
            try
            {
                var localTargetPath =
                    Path.Combine(UnityEngine.Application.persistentDataPath, "PythonWeb");
                var timeFilePath = Path.Combine(localTargetPath, localTimeFileName);
                byte[] zipData = null;
                
                if (AppDefines.IsUseBundleWeb)
                {
                    var asyncAsset = AssetLoader.StartLoad("json/pythonwebcode.bytes");
                    var asset = await asyncAsset.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        UnityEngine.Debug.LogError(" pythonwebcode.bytes textAsset is null");
                        return 0;
                    }
                    zipData = textAsset.bytes;
                    asyncAsset = null;
                    textAsset = null;
                }
                else
                {
                    // The "?time=" value is the version string itself, so the URL changes with
                    // each new server version but stays the same for repeated fetches of one
                    // version.
                    var url = jsCodeZipUrl + "?time=" + timeStr;
                    zipData = await GetDataFromServer(url);
                }

                // Extraction is delegated to IL2CppUtility.UnZipProject; a false result returns 0
                // before any version file is written.
                if (!global::IL2CppUtility.UnZipProject(zipData, localTargetPath))
                {
                    return 0;
                }

                // Writing the version last makes it a completion marker: it exists only after a
                // successful extraction. If extraction fails, no file is written and the next
                // check finds it missing and retries.
                System.IO.File.WriteAllText(timeFilePath, timeStr);

                return 1;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" write text to local file exception {0}", ex.ToString());
                return 2;
            }
        }

        /// <summary>
        /// Wrapper over DownloadProject that logs and returns null for an empty URL or an
        /// exception. The loop body returns on its first pass in both branches, so each call makes
        /// one download attempt and retries are left to callers.
        /// </summary>
        private async static FSTask<byte[]> GetDataFromServer(string ur)
        {
            try
            {
                if (string.IsNullOrEmpty(ur))
                {
                    Debug.Log( "[PythonSoftUtil.CheckUpdate]url is null");
                    return null;
                }

                while (true)
                {
                    byte[] zipData = await DownloadProject(ur);
                    if (zipData == null)
                    {
                        return null;
                    }
                    else
                    {
                        return zipData;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Per-entry version of DownloadJsCode, with the same source choice, extraction and
        /// version-file order but paths and names taken from webCodeAttr. It does not touch the
        /// entry's download state; CheckJsCodeUpdateEx clears that after this returns. Returns 0 on
        /// a missing asset or failed extraction, 1 on success, 2 on an exception.
        /// </summary>
        private async static FSTask<int> DownloadJsCodeEx(WebCodeAttr webCodeAttr, string timeStr)
        {
            try
            {
                var localTargetPath =
                    Path.Combine(UnityEngine.Application.persistentDataPath, webCodeAttr.webPath);
                var timeFilePath = Path.Combine(localTargetPath, webCodeAttr.localTimeFileName);
                byte[] zipData = null;

                if (AppDefines.IsUseBundleWeb)
                {
                    CodeTimer.Start("ReadLocalWebCodeFile   " + webCodeAttr.webPath);
                    var asyncAsset = AssetLoader.StartLoad(webCodeAttr.jsCodeBundlePath);
                    var asset = await asyncAsset.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        UnityEngine.Debug.LogError(webCodeAttr.jsCodeBundlePath + " textAsset is null");
                        return 0;
                    }
                    zipData = textAsset.bytes;
                    CodeTimer.Stop("ReadLocalWebCodeFile   " + webCodeAttr.webPath);
                    asyncAsset = null;
                    textAsset = null;
                }
                else
                {
                    // The version string is appended as a query value, so a new server version
                    // gives a new URL.
                    var url = webCodeAttr.jsCodeZipUrl + "?time=" + timeStr;
                    zipData = await GetDataFromServer(url);
                }

                if (!global::IL2CppUtility.UnZipProject(zipData, localTargetPath))
                {
                    return 0;
                }

                System.IO.File.WriteAllText(timeFilePath, timeStr);

                return 1;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" write text to local file exception {0}", ex.ToString());
                return 2;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch; Clear comes first so a second call does not duplicate
        /// entries. Each block fills one WebCodeAttr with server URLs, packaged asset names, a
        /// folder under persistentDataPath and the saved version file name. Order matters: each
        /// TaskTargetWeb entry sits in a subfolder of the entry added just before it, and
        /// extracting the parent wipes that subfolder with its version file. Checking the parent
        /// first therefore lets the child's own check find its folder missing and extract again.
        /// </summary>
        private static void InitWebCodeAttrs()
        {
            webCodeAttrs.Clear();
            var attr = new WebCodeAttr();
            //CppNewWeb
            attr.jsCodeZipUrl = "https://ide-cdn.example/ide/dist.zip?t=" + DateTime.UtcNow.Ticks;
            // The ticks in the zip URL above are taken when the list is built and stay fixed until
            // InitWebCodeAttrs runs again; the version-file URL gets fresh ticks on every request
            // in CheckJsCodeUpdateEx.
            attr.jsCodeTimestampTxt = "https://ide-cdn.example/ide/config.txt";
            attr.localTimeFileName = "config.txt";
            // webPath is both the folder name under persistentDataPath and the key
            // CheckJsCodeSingleUpdate matches against.
            attr.webPath = "CppNewWeb";
            attr.jsCodeBundlePath = "json/cppwebcode_new.bytes";
            attr.jsCodeVersionBundlePath = "json/cppwebcodeversion_new.txt";
            attr.webCodeType = "CppNewWeb";
            webCodeAttrs.Add(attr);
            //TaskTargetWeb
            attr = new WebCodeAttr();
            attr.jsCodeZipUrl = "https://static.example/u3d/test/cpp/target/dist.zip?t=" + DateTime.UtcNow.Ticks;
            attr.jsCodeTimestampTxt = "https://static.example/u3d/test/cpp/target/config.txt";
            attr.localTimeFileName = "config.txt";
            // This folder lies inside CppNewWeb, so this entry must stay after that one in the
            // list.
            attr.webPath = "CppNewWeb/TaskTargetWeb";
            attr.jsCodeBundlePath = "json/tasktargetweb_new.bytes";
            attr.jsCodeVersionBundlePath = "json/tasktargetwebversion_new.txt";
            webCodeAttrs.Add(attr);

            //CppWeb
            attr = new WebCodeAttr();
            attr.jsCodeZipUrl = "https://static.example/u3d/test/cpp/dist.zip?t=" + DateTime.UtcNow.Ticks;
            attr.jsCodeTimestampTxt = "https://static.example/u3d/test/cpp/config.txt";
            attr.localTimeFileName = "config.txt";
            attr.webPath = "CppWeb";
            attr.jsCodeBundlePath = "json/cppwebcode.bytes";
            attr.jsCodeVersionBundlePath = "json/cppwebcodeversion.txt";
            attr.webCodeType = "CppWeb";
            webCodeAttrs.Add(attr);
            //TaskTargetWeb
            attr = new WebCodeAttr();
            attr.jsCodeZipUrl = "https://static.example/u3d/test/target/dist.zip?t=" + DateTime.UtcNow.Ticks;
            attr.jsCodeTimestampTxt = "https://static.example/u3d/test/target/config.txt";
            attr.localTimeFileName = "config.txt";
            attr.webPath = "CppWeb/TaskTargetWeb";
            attr.jsCodeBundlePath = "json/tasktargetweb.bytes";
            attr.jsCodeVersionBundlePath = "json/tasktargetwebversion.txt";
            webCodeAttrs.Add(attr);

            //PythonWeb
            attr = new WebCodeAttr();
            // The Python zip URLs carry no ticks, so the version string appended at download time
            // is their only query value.
            attr.jsCodeZipUrl = "https://static.example/u3d/test/python/dist.zip";
            attr.jsCodeTimestampTxt = "https://static.example/u3d/test/python/config.txt";
            attr.localTimeFileName = "config.txt";
            attr.webPath = "PythonWeb";
            attr.jsCodeBundlePath = "json/pythonwebcode.bytes";
            attr.jsCodeVersionBundlePath = "json/pythonwebcodeversion.txt";
            webCodeAttrs.Add(attr);
            //TaskTargetWeb
            attr = new WebCodeAttr();
            attr.jsCodeZipUrl = "https://static.example/u3d/test/target/dist.zip";
            attr.jsCodeTimestampTxt = "https://static.example/u3d/test/target/config.txt";
            attr.localTimeFileName = "config.txt";
            attr.webPath = "PythonWeb/TaskTargetWeb";
            attr.jsCodeBundlePath = "json/tasktargetweb.bytes";
            attr.jsCodeVersionBundlePath = "json/tasktargetwebversion.txt";
            webCodeAttrs.Add(attr);

            //ProgramReadingWeb
            if(!GlobalDefine.ReplacePBWebview)
            {
                // The program-reading entry comes from its own config builder and is appended
                // last, and only while GlobalDefine.ReplacePBWebview is false. The list length
                // therefore depends on that flag at the time the list is first built.
                webCodeAttrs.Add(ProgramReadingBrowserConfig.BuildWebCodeAttr());
            }

        }

        /// <summary>
        /// Checks each entry in list order, awaiting each check before starting the next, and stops
        /// at the first entry whose check returns 0, leaving later entries unchecked. Results 1 and
        /// 2 both continue, and the loop ends with 1.
        /// </summary>
        private static async FSTask<int> CheckAllWebCodeUpdate()
        {
            try
            {
                if (webCodeAttrs == null || webCodeAttrs.Count == 0)
                {
                    InitWebCodeAttrs();
                }
                CodeTimer.Start("CheckJsCodeUpdateEx");
                for (var i = 0; i < webCodeAttrs.Count; i++)
                {
                    CodeTimer.Start("CheckJsCodeUpdateEx" + i.ToString());
                    var result2 = await CheckJsCodeUpdateEx(webCodeAttrs[i]);
                    CodeTimer.Stop("CheckJsCodeUpdateEx" + i.ToString());
                    if (result2 == 0)
                    {
                        return 0;
                    }
                }

                CodeTimer.Stop("CheckJsCodeUpdateEx");
                return 1;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", ex.ToString());
                return 0;
            }
        }

        // 通过压缩包里所有条目的名称和 CRC-32 判断两个压缩包内容是否相同
        public static bool AreZipsEquivalent(byte[] zipA, byte[] zipB)
        {
            // 快速比较：读取 ZIP 结构的文件名和CRC（性能高）
            var entriesA = FastGetZipEntryInfo(zipA);
            var entriesB = FastGetZipEntryInfo(zipB);

            // Two archives match when they list the same entry names, compared without regard to
            // case, with equal CRC-32 values. Compression method, timestamps and entry order are
            // ignored, and nothing is extracted. Empty or very short arrays give empty maps, so
            // two of them compare equal.
            if (entriesA.Count != entriesB.Count) return false;

            foreach (var kv in entriesA)
            {
                uint crcB;
                if (!entriesB.TryGetValue(kv.Key, out crcB) || crcB != kv.Value)
                    return false;
            }
            return true;
        }

        // 快速读取 ZIP 结构中的文件名 + CRC（无需解压），用于比较
        private static Dictionary<string, uint> FastGetZipEntryInfo(byte[] zipBytes)
        {
            // Scans the raw bytes for central directory records, the 46-byte fixed headers that
            // list the archive's entries. Names are keyed case-insensitively, so two entries
            // differing only in case collapse into one and the later one wins. A null array throws
            // when its Length is read.
            var info = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            // Stopping 46 bytes before the end keeps every fixed field read below, up to offset
            // 33, inside the array; arrays shorter than 47 bytes skip the loop and return an empty
            // map.
            int end = zipBytes.Length - 46;
            while (index < end)
            {
                // Matches the four-byte central directory header signature; otherwise the scan
                // moves on by one byte and tries again.
                if (zipBytes[index]   == 0x50 &&
                    zipBytes[index+1] == 0x4B &&
                    zipBytes[index+2] == 0x01 &&
                    zipBytes[index+3] == 0x02)
                {
                    // Fields are little-endian. Example: bytes 78 56 34 12 at offsets 16 to 19
                    // give CRC 0x12345678, and bytes 05 00 at offsets 28 and 29 give a name length
                    // of 5.
                    uint crc = (uint)(zipBytes[index+16] | (zipBytes[index+17] << 8) |
                                      (zipBytes[index+18] << 16) | (zipBytes[index+19] << 24));
                    int nameLen     = zipBytes[index+28] | (zipBytes[index+29] << 8);
                    int extraLen    = zipBytes[index+30] | (zipBytes[index+31] << 8);
                    int commentLen  = zipBytes[index+32] | (zipBytes[index+33] << 8);
                    bool utf8 = (zipBytes[index+11] & 0x08) != 0;
                    var encoding = utf8 ? Encoding.UTF8 : Encoding.ASCII;

                    // The name starts right after the 46-byte fixed part; a name that would run
                    // past the array end is not read, but the scan still jumps over the whole
                    // record.
                    if (nameLen > 0 && index + 46 + nameLen <= zipBytes.Length)
                    {
                        string name = encoding.GetString(zipBytes, index + 46, nameLen);
                        if (!string.IsNullOrEmpty(name))
                            info[name] = crc;
                    }
                    // Jumping past the name, extra field and comment lands on the next header,
                    // since central directory records follow one another directly.
                    index += 46 + nameLen + extraLen + commentLen;
                }
                else
                {
                    index++;
                }
            }
            return info;
        }

        /// <summary>
        /// Builds a CPPErrorInfo from judge JSON: result 0 means success, any other value an error,
        /// and the scalar fields come from ReadInt and ReadString with the defaults shown. samples
        /// contributes only its first element, and a missing samples key sets input and output to a
        /// single space. samplesAll and resultCases are copied element by element only when the key
        /// is present and holds an array; otherwise those arrays stay unset.
        /// </summary>
        public static CPPErrorInfo ParseCppOJResult(JsonData ojData)
        {
            CPPErrorInfo outInfo = new CPPErrorInfo();
            outInfo.result = ojData.ReadInt("result");
            if (outInfo.result == 0)
            {
                outInfo.errorType = PythonErrorType.OjSuccess;
            }
            else
            {
                outInfo.errorType = PythonErrorType.OjError;
            }

            outInfo.totalScore = ojData.ReadInt("totalScore");
            outInfo.timeCost = ojData.ReadString("timeCost", "");
            outInfo.memoryCost = ojData.ReadString("memoryCost", "");
            outInfo.caseCount = ojData.ReadInt("caseCount");
            outInfo.passCaseCount = ojData.ReadInt("passCaseCount");
            outInfo.errorInfo = ojData.ReadString("errorMsg", "");
            outInfo.userOut = ojData.ReadString("userOut", "");
            if (ojData.ContainsKey("samples"))
            {
                var samples = ojData["samples"];
                if (samples != null)
                {
                    var testCase = samples[0];
                    if (testCase != null)
                    {
                        outInfo.testInputInfo = testCase.ReadString("input");
                        outInfo.testOutputInfo = testCase.ReadString("output");
                    }
                }
            }
            else
            {
                outInfo.testInputInfo = " ";
                outInfo.testOutputInfo = " ";
            }
            if (ojData.ContainsKey("samplesAll"))
            {
                var samplesAll = ojData["samplesAll"];
                if (samplesAll != null)
                {
                    if (samplesAll.IsArray)
                    {
                        // The output array has one slot per JSON element, so indexes match the
                        // judge's sample order.
                        outInfo.samplesAll = new CppOjSample[samplesAll.Count];
                        for (int i = 0; i < samplesAll.Count; i++)
                        {
                            outInfo.samplesAll[i] = new CppOjSample()
                            {
                                problemId = samplesAll[i].ReadInt("problemId"),
                                input = samplesAll[i].ReadString("input"),
                                output = samplesAll[i].ReadString("output"),
                                inurl = samplesAll[i].ReadString("inurl"),
                                outurl = samplesAll[i].ReadString("outurl"),
                                type = samplesAll[i].ReadInt("type"),
                                sampleType = samplesAll[i].ReadInt("sampleType"),
                            };
                        }
                    }
                }
            }
            if (ojData.ContainsKey("resultCases"))
            {
                var resultCases = ojData["resultCases"];
                if (resultCases != null)
                {
                    if (resultCases.IsArray)
                    {
                        outInfo.resultCases = new ResultCases[resultCases.Count];
                        for (int i = 0; i < resultCases.Count; i++)
                        {
                            outInfo.resultCases[i] = new ResultCases()
                            {
                                result = resultCases[i].ReadInt("result"),
                                runResult = resultCases[i].ReadInt("runResult"),
                                timeused = resultCases[i].ReadInt("timeused"),
                                memoryused = resultCases[i].ReadInt("memoryused"),
                                errormessage = resultCases[i].ReadString("errormessage"),
                                userout = resultCases[i].ReadString("userout"),
                                groupNum = resultCases[i].ReadInt("groupNumber"),
                                groupRunResult = resultCases[i].ReadInt("groupRunResult"),
                                groupScore = resultCases[i].ReadInt("groupScore"),
                                caseInfo = resultCases[i].ContainsKey("caseInfo")? resultCases[i]["caseInfo"]: null,
                            };
                        }
                    }
                }
            }

            return outInfo;
        }

        /// <summary>
        /// Maps the older judge result codes to Chinese labels; -2, 6 and 7 all give the
        /// compile-error label, and any code not listed, such as 2, comes back as its number in
        /// text, "2".
        /// </summary>
        public static string GetResultShow(int result)
        {
            switch (result)
            {
                case -2:
                    return "编译错误";
                case -1:
                    return "答案错误";
                case 0:
                    return "成功";
                case 1:
                    return "超出CPU时间限制";
                case 3:
                    return "超出内存限制";
                case 4:
                    return "运行时错误";
                case 5:
                    return "系统误差";
                case 6:
                    return "编译错误";
                case 7:
                    return "编译错误";
                case 8:
                    return "部分通过";
                case 9:
                    return "超过输出限制";
                default:
                    return result.ToString();
            }
        }

        /// <summary>
        /// Returns the file bytes, or null on an empty URL or an exception. In the editor a URL
        /// starting with "https:file:" is read from disk with that prefix removed, e.g.
        /// "https:file:D:/tmp/dist.zip" reads D:/tmp/dist.zip; every other URL goes through
        /// WebRequestUtil.DownLoadFile, in the editor and in players alike.
        /// </summary>
        public static async FSTask<byte[]> DownloadProject(string projectUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(projectUrl))
                {
                    UnityEngine.Debug.LogError("python projectUrl is empty or null");
                    return null;
                }
                byte[] result = null;
                if (UnityEngine.Application.isEditor)
                {
                    if (projectUrl.StartsWith("https:file:"))
                    {
                        result = File.ReadAllBytes(projectUrl.Replace("https:file:", ""));
                    }
                    else
                    {
                        result =  await WebRequestUtil.DownLoadFile(projectUrl, null, true, "");
                    }
                }
                else
                {
                    result = await WebRequestUtil.DownLoadFile(projectUrl, null, true, "");
                }

                return result;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" DownloadProject {1} exception {0}", ex.ToString(), projectUrl);
                return null;
            }
        }

        /// <summary>
        /// 获取指定目录下所有的文件夹与文件名
        /// </summary>
        /// <param name="path">遍历的目录</param>
        public static List<string> ListDir(string path)
        {
            // Returns bare names, not full paths, one level deep: folders first, then files, each
            // logged. A missing directory makes GetDirectories throw DirectoryNotFoundException,
            // which is not caught here.
            List<string> allPath = new List<string>();
 
            DirectoryInfo theFolder = new DirectoryInfo(path);
 
            //遍历文件夹
            DirectoryInfo[] dirInfo = theFolder.GetDirectories();
            foreach (DirectoryInfo NextFolder in dirInfo)
            {
                allPath.Add(NextFolder.Name);
                UnityEngine.Debug.Log("文件夹: " + NextFolder.Name);
            }
 
            //遍历文件
            FileInfo[] fileInfo = theFolder.GetFiles();
            foreach (FileInfo NextFile in fileInfo)
            {
                allPath.Add(NextFile.Name);
                UnityEngine.Debug.Log("文件: " + NextFile.Name);
            }
            return allPath;
        }

        /// <summary>
        /// A directory that does not exist counts as success; false comes only when Delete throws,
        /// for instance on a file that cannot be removed.
        /// </summary>
        public static bool DeleteDir(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat(" DeleteDir exception {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Ignores data and returns GB2312; Encoding.GetEncoding throws when that code page is not
        /// available.
        /// </summary>
        static Encoding CheckFilenameEncode(byte[] data)
        {
            return Encoding.GetEncoding("GB2312");
        }

        /// <summary>
        /// Extracts a zip into destPath after wiping that folder. Entry names are read as GB2312
        /// unless utf8Encoding is set or GB2312 cannot be created, in which case UTF-8 is used. Any
        /// entry whose path, folder or file fails bumps failedCount; if that ends above zero, or
        /// anything throws, the whole job goes to UnZipProjectFallback. Entries resolving outside
        /// destPath are skipped without counting as failures.
        /// </summary>
        public static bool UnZipProject(byte[] data, string destPath, bool utf8Encoding = false)
        {
            if (data == null || data.Length == 0)
            {
                UnityEngine.Debug.LogError("UnZipProject: data is null or empty.");
                return false;
            }
            if (string.IsNullOrEmpty(destPath))
            {
                UnityEngine.Debug.LogError("UnZipProject: destPath is null or empty.");
                return false;
            }

            try
            {
                Encoding entryNameEncoding;
                try
                {
                    entryNameEncoding = utf8Encoding ? Encoding.UTF8 : Encoding.GetEncoding("GB2312");
                }
                catch (Exception)
                {
                    entryNameEncoding = Encoding.UTF8;
                }
                // The folder is deleted and recreated before extraction, so files from an earlier
                // version never remain; false here means the old contents could not be removed,
                // and nothing is extracted.
                if (!PrepareDestDirectory(destPath))
                {
                    return false;
                }

                // Each entry's resolved full path is checked against this full base path, so any
                // ".." in an entry name is already resolved when they are compared.
                string baseFullPath = Path.GetFullPath(destPath);

                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Read, false, entryNameEncoding))
                    {
                        var entries = archive.Entries;
                        int failedCount = 0;

                        for (int i = 0, n = entries.Count; i < n; i++)
                        {
                            ZipArchiveEntry entry = entries[i];
                            string rawEntryName = entry.FullName;

                            // Skips empty names and macOS metadata entries; since Contains is
                            // used, any path with "__MACOSX" or ".DS_Store" anywhere in it is
                            // skipped too.
                            if (string.IsNullOrEmpty(rawEntryName)
                                || rawEntryName.Contains("__MACOSX")
                                || rawEntryName.Contains(".DS_Store"))
                            {
                                continue;
                            }
                            // Backslashes become slashes and leading slashes are removed, so
                            // Path.Combine cannot treat the entry as rooted and drop baseFullPath.
                            // Example: "\img\a.png" becomes "img/a.png", while "/" alone becomes
                            // empty and is skipped.
                            string normalizedEntryName = rawEntryName.Replace('\\', '/');
                            while (normalizedEntryName.Length > 0 && normalizedEntryName[0] == '/')
                            {
                                normalizedEntryName = normalizedEntryName.Substring(1);
                            }
                            if (normalizedEntryName.Length == 0)
                                continue;


                            string entryPath;
                            try
                            {
                                entryPath = Path.GetFullPath(Path.Combine(baseFullPath, normalizedEntryName));
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogErrorFormat(
                                    "UnZipProject: bad entry path '{0}', {1}", rawEntryName, e);
                                failedCount++;
                                continue;
                            }

                            // Example: with base "/data/Web", the entry "../x.txt" resolves to
                            // "/data/x.txt", which lies outside, so it is logged and skipped.
                            if (!IsInsideDirectory(entryPath, baseFullPath))
                            {
                                UnityEngine.Debug.LogErrorFormat(
                                    "UnZipProject: skip unsafe entry '{0}'", rawEntryName);
                                continue;
                            }

                            // An entry is a folder when its Name, the part after the last slash,
                            // is empty or the raw name ends in a separator; folder entries only
                            // create directories.
                            bool isDirectory = string.IsNullOrEmpty(entry.Name)
                                               || rawEntryName.EndsWith("/")
                                               || rawEntryName.EndsWith("\\");

                            if (isDirectory)
                            {
                                if (!SafeCreateDirectory(entryPath)) failedCount++;
                            }
                            else
                            {
                                // The parent folder is created first because archives need not
                                // hold separate folder entries; if that fails the file is not
                                // attempted.
                                string parentDir = Path.GetDirectoryName(entryPath);
                                if (!string.IsNullOrEmpty(parentDir))
                                {
                                    if (!SafeCreateDirectory(parentDir))
                                    {
                                        failedCount++;
                                        continue;
                                    }
                                }

                                if (!WriteEntryToFile(entry, entryPath))
                                {
                                    failedCount++;
                                }
                            }
                        }

                        // The fallback starts again from the original bytes rather than where this
                        // pass stopped, and it recreates the folder, so partly written files from
                        // this pass are removed.
                        if (failedCount > 0)
                        {
                            UnityEngine.Debug.LogErrorFormat(
                                "UnZipProject: {0} entries failed, falling back.", failedCount);
                            return UnZipProjectFallback(data, destPath, utf8Encoding);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProject exception {0}, 尝试使用备用解压方式", ex.ToString());
                return UnZipProjectFallback(data, destPath, utf8Encoding);
            }
        }


        /// <summary>
        /// Second extraction pass with the same skip, normalise and containment rules as
        /// UnZipProject, plus separate counts of extracted, skipped and failed entries for the
        /// final log. It does not hand off again, so a failure here is final. Skipped entries
        /// (metadata, empty names, paths outside destPath) do not count as failures.
        /// </summary>
        private static bool UnZipProjectFallback(byte[] data, string destPath, bool utf8Encoding)
        {
            if (data == null || data.Length == 0)
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProjectFallback: data is null or empty.");
                return false;
            }
            if (string.IsNullOrEmpty(destPath))
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProjectFallback: destPath is null or empty.");
                return false;
            }

            // Uses the cached encoding lookup, so the GB2312 attempt and its warning happen once
            // per process rather than on every fallback.
            Encoding entryNameEncoding = ResolveEntryNameEncoding(utf8Encoding);

            if (!PrepareDestDirectory(destPath))
            {
                return false;
            }

            // 计算目标目录的规范化绝对路径（防 zip-slip）
            string baseFullPath;
            try
            {
                baseFullPath = Path.GetFullPath(destPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProjectFallback: invalid destPath '{0}', {1}",
                    destPath, e);
                return false;
            }

            int successCount = 0;
            int skippedCount = 0;
            int failedCount = 0;

            MemoryStream memoryStream = null;
            ZipArchive archive = null;
            try
            {
                memoryStream = new MemoryStream(data);
                // leaveOpen=true 便于尽快自行 Dispose 顺序
                archive = new ZipArchive(memoryStream, ZipArchiveMode.Read, true, entryNameEncoding);
                var entries = archive.Entries;

                for (int i = 0, n = entries.Count; i < n; i++)
                {
                    ZipArchiveEntry entry = entries[i];
                    string rawEntryName = entry.FullName;

                    if (string.IsNullOrEmpty(rawEntryName)
                        || rawEntryName.Contains("__MACOSX")
                        || rawEntryName.Contains(".DS_Store"))
                    {
                        skippedCount++;
                        continue;
                    }

                    // 规范化：兼容系统级解压器常见的路径问题
                    // 1) Windows 目录分隔符 '\' -> '/'
                    // 2) 去掉开头的 '/'，避免 Path.Combine 出现绝对路径逃逸
                    string normalizedEntryName = rawEntryName.Replace('\\', '/');
                    while (normalizedEntryName.Length > 0 && normalizedEntryName[0] == '/')
                    {
                        normalizedEntryName = normalizedEntryName.Substring(1);
                    }
                    if (normalizedEntryName.Length == 0)
                    {
                        skippedCount++;
                        continue;
                    }

                    // 路径合法性校验 + 防 zip-slip
                    string entryPath;
                    try
                    {
                        entryPath = Path.GetFullPath(Path.Combine(baseFullPath, normalizedEntryName));
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogErrorFormat(
                            "UnZipProjectFallback: bad entry path '{0}', {1}", rawEntryName, e);
                        failedCount++;
                        continue;
                    }

                    if (!IsInsideDirectory(entryPath, baseFullPath))
                    {
                        UnityEngine.Debug.LogErrorFormat(
                            "UnZipProjectFallback: skip unsafe (zip-slip) entry '{0}'", rawEntryName);
                        skippedCount++;
                        continue;
                    }

                    bool isDirectory = string.IsNullOrEmpty(entry.Name) || rawEntryName.EndsWith("/") ||
                                       rawEntryName.EndsWith("\\");
                    if (isDirectory)
                    {
                        if (!SafeCreateDirectory(entryPath)) failedCount++;
                        continue;
                    }

                    // 确保父目录存在
                    string parentDir = Path.GetDirectoryName(entryPath);
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        if (!SafeCreateDirectory(parentDir))
                        {
                            failedCount++;
                            continue;
                        }
                    }

                    // 写盘（带重试）
                    if (WriteEntryToFile(entry, entryPath))
                    {
                        successCount++;
                    }
                    else
                    {
                        failedCount++;
                    }
                }

                UnityEngine.Debug.LogFormat(
                    "UnZipProjectFallback done: extracted={0}, skipped={1}, failed={2}, dest='{3}'",
                    successCount, skippedCount, failedCount, destPath);

                // Only failures decide the result. Example: ten entries with one __MACOSX entry
                // skipped and nine written gives true, while one failed write gives false even if
                // the other nine succeeded.
                return failedCount == 0;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProjectFallback exception {0}", ex);
                return false;
            }
            finally
            {
                // Each Dispose has its own try, so a failure disposing the archive does not skip
                // the stream; the archive was opened with leaveOpen true, so closing the stream is
                // left to the second call.
                if (archive != null)
                {
                    try { archive.Dispose(); } catch (Exception) { }
                }
                if (memoryStream != null)
                {
                    try { memoryStream.Dispose(); } catch (Exception) { }
                }
            }
        }
        
        /// <summary>
        /// 编码方式。
        /// 先尝试 GB2312（系统级解压器写入的项目默认编码），
        /// GB2312 唔可用时（少见的裁剪平台）退化到 UTF-8。
        /// </summary>
        private static bool s_encodingResolved;
        /// <summary>
        /// Cached result of the GB2312 lookup; null after a failed lookup, which
        /// ResolveEntryNameEncoding turns into UTF-8. s_encodingResolved records that the lookup
        /// was attempted.
        /// </summary>
        private static Encoding s_cachedGbEncoding;
        /// <summary>
        /// utf8Encoding short-circuits without touching the cache. The first call without it marks
        /// the lookup resolved before trying, so even a failure is cached: later calls return UTF-8
        /// at once, without retrying or logging again.
        /// </summary>
        private static Encoding ResolveEntryNameEncoding(bool utf8Encoding)
        {
            if (utf8Encoding) return Encoding.UTF8;
            if (s_encodingResolved) return s_cachedGbEncoding ?? Encoding.UTF8;

            s_encodingResolved = true;
            try
            {
                s_cachedGbEncoding = Encoding.GetEncoding("GB2312");
                return s_cachedGbEncoding;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarningFormat(
                    "UnZipProjectFallback: GB2312 unavailable, fallback to UTF-8. {0}", e.Message);
                s_cachedGbEncoding = null;
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// 准备解压目标目录。
        /// 直接整目录删除重建，保证解压结果和压缩包内容
        /// 的强一致性（不会残留删除后遗留的旧文件，也不会夹带其他地方写进来的东西）。
        /// </summary>
        private static bool PrepareDestDirectory(string destPath)
        {
            // Deletes up to three times, sleeping 80 ms between tries, then recreates the folder;
            // when every try fails the calling thread is blocked for 160 ms in total. Returns
            // false if the last delete or the create throws. A folder that does not exist yet is
            // simply created.
            try
            {
                if (Directory.Exists(destPath))
                {
                    const int maxRetry = 3;
                    bool deleted = false;
                    for (int i = 0; i < maxRetry; i++)
                    {
                        try
                        {
                            Directory.Delete(destPath, true);
                            deleted = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            if (i == maxRetry - 1)
                            {
                                UnityEngine.Debug.LogErrorFormat(
                                    "UnZipProjectFallback: delete dest failed after retry. {0}", e);
                                return false;
                            }
                            // 短暂等待文件锁释放
                            System.Threading.Thread.Sleep(80);
                        }
                    }

                    if (!deleted)
                    {
                        return false;
                    }
                }

                Directory.CreateDirectory(destPath);
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("UnZipProjectFallback: prepare dest dir failed. {0}", e);
                return false;
            }
        }

        /// <summary>
        /// 判断 candidate 是否位于 baseDir 内部（防 zip-slip）。
        /// </summary>
        private static bool IsInsideDirectory(string candidate, string baseDir)
        {
            // baseDir 已是 Path.GetFullPath 后的绝对路径
            string baseWithSeparator = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;

            // Both comparisons ignore case. The separator appended to the base before the prefix
            // test keeps a sibling such as "/data/WebOther/a.txt" from passing as inside
            // "/data/Web". The base folder itself counts as inside, which covers entries resolving
            // to the root.
            if (string.Equals(candidate, baseDir, StringComparison.OrdinalIgnoreCase))
                return true; // 解压目录自身（条目根）

            return candidate.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 安全创建目录
        /// </summary>
        private static bool SafeCreateDirectory(string path)
        {
            // Returns true when the folder already exists or was created; an exception is logged
            // and becomes false, which the callers count as a failed entry.
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat(
                    "UnZipProjectFallback: create dir failed '{0}', {1}", path, e);
                return false;
            }
        }

        /// <summary>
        /// 写盘：把 ZIP 条目流式拷贝到目标文件，带基础重试
        /// </summary>
        private static bool WriteEntryToFile(ZipArchiveEntry entry, string entryPath)
        {
            // maxRetry 2 allows up to three attempts, with 50 ms sleeps between them.
            // FileMode.Create truncates an existing file, so a retry overwrites any partial write
            // left by a failed attempt, and each attempt opens the entry again so the copy starts
            // from its beginning.
            const int maxRetry = 2;
            for (int attempt = 0; attempt <= maxRetry; attempt++)
            {
                FileStream fileStream = null;
                Stream entryStream = null;
                try
                {
                    fileStream = new FileStream(entryPath, FileMode.Create);
                    entryStream = entry.Open();
                    entryStream.CopyTo(fileStream);
                    fileStream.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    if (attempt == maxRetry)
                    {
                        UnityEngine.Debug.LogErrorFormat(
                            "UnZipProjectFallback: write file failed '{0}', {1}", entryPath, e);
                        return false;
                    }
                    // 短暂等待文件锁释放
                    System.Threading.Thread.Sleep(50);
                }
                finally
                {
                    if (entryStream != null)
                    {
                        try { entryStream.Dispose(); } catch (Exception) { }
                    }
                    if (fileStream != null)
                    {
                        try { fileStream.Dispose(); } catch (Exception) { }
                    }
                }
            }
            return false;
        }
        #region 拷贝目录工具 
        /// <summary>
        /// 在发送代码之前替换中文符号
        /// </summary>
        private static Dictionary<string, string> chineseCharsMap_Py = new Dictionary<string, string>
            {
                { "（", "(" },  // U+FF08
                { "）", ")" },  // U+FF09
                { "：", ":" },  // U+FF1A
                { "“", "\"" },  // U+201C 左双引号
                { "”", "\"" },  // U+201D 右双引号
                { "，", "," },  // U+FF0C
                { "？", "?" },  // U+FF1F
                { "【", "[" },  // U+3010
                { "】", "]" },  // U+3011
                { "‘", "'" },   // U+2018 左单引号
                { "’", "'" },   // U+2019 右单引号
                { "。", "." },  // U+3002
                { "　", " " }   // U+3000 全角空格 → 半角空格
            };
        /// <summary>
        /// Returns null and empty input unchanged. Each mapped full-width or curly punctuation mark
        /// is replaced across the whole string, then IL2CppUtility.FullWidthToHalfWidth converts
        /// any remaining full-width characters. Example: print（“hi”） becomes print("hi").
        /// Replacement also reaches inside string literals of the code.
        /// </summary>
        public static string ReplaceChineseSymbol(string inputStr)
        {
            if (string.IsNullOrEmpty(inputStr)) return inputStr;

            //修改中文标点符号
            foreach (string key in chineseCharsMap_Py.Keys)
            {
                var value = chineseCharsMap_Py[key];
                inputStr = inputStr.Replace(key, value);
            }
            inputStr = IL2CppUtility.FullWidthToHalfWidth(inputStr);
            return inputStr;
        }
        /// <summary>
        /// Older variant of the judge-result parser: the same success rule and scalar fields as
        /// ParseCppOJResult, but it reads ojData["samples"][0] directly, so callers rely on the
        /// reply carrying at least one sample.
        /// </summary>
        public static PythonErrorInfo ParseOJResult(JsonData ojData)
        {
            PythonErrorInfo outInfo = new PythonErrorInfo();
            outInfo.result = ojData.ReadInt("result");
            if (outInfo.result == 0)
            {
                outInfo.errorType = PythonErrorType.OjSuccess;
            }
            else
            {
                outInfo.errorType = PythonErrorType.OjError;
            }

            outInfo.totalScore = ojData.ReadInt("totalScore");
            outInfo.timeCost = ojData.ReadString("timeCost", "");
            outInfo.memoryCost = ojData.ReadString("memoryCost", "");
            outInfo.caseCount = ojData.ReadInt("caseCount");
            outInfo.passCaseCount = ojData.ReadInt("passCaseCount");
            outInfo.errorInfo = ojData.ReadString("errorMsg", "");

            JsonData testCase = ojData["samples"][0];
            outInfo.testInputInfo = testCase.ReadString("input");
            outInfo.testOutputInfo = testCase.ReadString("output");

            return outInfo;
        }
        /// <summary>
        /// 获取相对于根目录的路径
        /// </summary>
        private static string GetRelativePath(string rootPath, string fullPath)
        {
            // 去掉根目录部分并拼接相对路径
            return fullPath.Substring(rootPath.Length + 1);
        }

        /// <summary>
        /// Adds sourceFolder's files, then each subfolder as an explicit "name/" entry followed by
        /// its contents, recursively; entry names are relative to rootFolder. GetRelativePath drops
        /// rootFolder plus one separator, so rootFolder must prefix every path, as it does when the
        /// recursion starts at rootFolder. Example: root "/w" and file "/w/src/a.py" give the entry
        /// "src/a.py". Empty subfolders still appear through their folder entries.
        /// </summary>
        private static void CompressFolderRecursive(string sourceFolder, ZipArchive archive, string rootFolder)
        {
            string[] files = Directory.GetFiles(sourceFolder);
            string[] directories = Directory.GetDirectories(sourceFolder);

            // 添加文件
            foreach (string filePath in files)
            {
                string entryName = GetRelativePath(rootFolder, filePath); 
                // Zip entry names use forward slashes, so Windows separators are converted.
                entryName = entryName.Replace("\\", "/");
                archive.CreateEntryFromFile(filePath, entryName);
            }

            // 添加子文件夹内容
            foreach (string directory in directories)
            {
                string entryName = GetRelativePath(rootFolder, directory);
                archive.CreateEntry(entryName + "/"); // 创建目录条目
                CompressFolderRecursive(directory, archive, rootFolder); // 递归调用
            }
        }


        /// <summary>
        /// Replaces dest with a full copy of src: dest is deleted first, all subfolders are
        /// created, then every file is copied with overwrite. Destination paths come from
        /// string-replacing src with dest in each full path.
        /// </summary>
        public static void CopyDirectory(string src, string dest)
        {
            if (Directory.Exists(dest))
            {
                Directory.Delete(dest, true);
            }

            Directory.CreateDirectory(dest);

            // All subfolders exist before any file is copied, so File.Copy always finds its target
            // folder.
            foreach (string dirPath in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(src, dest));

            foreach (string newPath in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(src, dest), true);
        }

        /// <summary>
        /// Zips a folder tree in memory; when the folder is missing it logs and returns null. The
        /// body has no await, so it runs synchronously despite the async signature.
        /// </summary>
        public static async FSTask<byte[]> GetZipData(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                // 创建 MemoryStream 用于存储 ZIP 数据
                using (var memoryStream = new MemoryStream())
                {
                    // 创建 ZipArchive 对象
                    using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        CompressFolderRecursive(folderPath, zipArchive, folderPath);
                    }

                    // 获取压缩后的字节数组
                    byte[] zipData = memoryStream.ToArray();
                    return zipData;
                }
            }
            else
            {
                UnityEngine.Debug.LogError("文件夹不存在：" + folderPath);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The count is the number of '\n' separators plus one. "a\nb\n" gives 3, because the
        /// trailing newline yields an empty last segment.
        /// </summary>
        /// <summary>The text of a file, or an empty string when it does not exist.</summary>
        public static string ReadStringFile(string path)
        {
            // A missing file gives an empty string rather than an exception, so callers cannot
            // tell a missing file from an empty one.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>Writes text to a file, creating its folder first.</summary>
        public static void WriteStringFile(string path, string content)
        {
            // A bare file name has an empty directory part, so no folder is created;
            // CreateDirectory leaves an existing folder alone. Null content writes an empty file.
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(path, content ?? string.Empty);
        }

        /// <summary>Saves a code file of the local workspace.</summary>
        public static void SaveTextFileToLocal(string path, string content)
        {
            // Delegates to WriteStringFile, so the folder is created and null content becomes an
            // empty file.
            WriteStringFile(path, content);
        }

        /// <summary>Creates a folder (and its parents); false when that fails.</summary>
        public static bool CreateFolder(string path)
        {
            // CreateDirectory also succeeds for an existing folder, so true can mean the folder
            // was already there.
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"CreateFolder {path} failed: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// The JSON text of data, escaped to sit inside a double-quoted JavaScript string (the form
        /// in which the IDE's JS functions take their argument).
        /// </summary>
        public static string JsonDataToStr(JsonData data)
        {
            string json = data == null ? "null" : data.ToJson();
            // Backslashes are doubled first; doing it after the quote step would double the
            // backslashes just added. Example: {"a":"x"} becomes {\"a\":\"x\"}. Null data gives
            // the text null.
            return json.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Only '\n' splits, so CRLF text counts the same as LF text, and a text with no newline
        /// gives 1.
        /// </summary>
        public static int GetStringLineCount(string sourceStr)
        {
            if (string.IsNullOrEmpty(sourceStr)) return 0;
            string[] newStrArray = sourceStr.Split('\n');
            if (newStrArray == null) return 0;
            return newStrArray.Length;
        }

        public static string GetRightDownloadUrl(string url)
        {
            // 判断 URL 是否以 "/" 开头，如果是就去除
            if (url.StartsWith("//"))
            {
                url = url.TrimStart('/');
                Debug.Log("移除开头的协议->" + url);
            }
            if (!url.StartsWith("http") && !url.StartsWith("//"))
            {
                url = "https://" + url;
            }

            return url;
        }
        /// <summary>
        /// Counts visible children among the first numItems and sizes the list to that many, so
        /// hidden items no longer reserve space; minSize is passed on to ResizeToFit unchanged.
        /// </summary>
        public static void ResizeToFitVisible(this GList list, int minSize = 0)
        {
            int count = 0;
            for (int i = 0; i < list.numItems; i++)
            {
                if (list.GetChildAt(i).visible)
                    count++;
            }
            list.ResizeToFit(count, minSize);

        }
        /// <summary>
        /// Marker inside one text that separates the part to show from the part to speak.
        /// </summary>
        public const string TtsDelimiter = "[TTS]";
        /// <summary>
        /// Splits at the first marker only. Example: "Hello[TTS]Hi there" gives display "Hello" and
        /// speech "Hi there"; text without the marker is used for both, and null or empty is passed
        /// through to both. A second marker stays inside the speech part.
        /// </summary>
        public static void SplitForDisplayAndTts(string raw, out string displayText, out string ttsText)
        {
            if (string.IsNullOrEmpty(raw))
            {
                displayText = raw;
                ttsText = raw;
                return;
            }

            // 优先匹配分隔符；找不到就退化成一样的文本，保证老的单语言内容也能正常播
            int idx = raw.IndexOf(TtsDelimiter, StringComparison.Ordinal);
            if (idx < 0)
            {
                displayText = raw;
                ttsText = raw;
            }
            else
            {
                displayText = raw.Substring(0, idx);
                ttsText = raw.Substring(idx + TtsDelimiter.Length);
            }
        }

        /// <summary>
        /// Logs the old and new sizes, clamps negatives to 0, and for a PC browser resizes only
        /// when either side differs from the native size by at least 0.01, raising both sides to at
        /// least 1 first. Example: width -20 becomes 0, differs from 800, and is sent as 1. Other
        /// browser types are not resized here.
        /// </summary>
        public static void ResizeWeb(EmbeddedBrowser browser, int width, int height, WebViewType webViewType,
            string invoke, bool isResize = true)
        {
            if (browser != null && browser.Img != null)
            {
                global::IL2Log.LogOnline($"ResizeWeb-{browser.Img.width}--{browser.Img.height}---{width}--{height}--"+invoke);
                width = Mathf.Max(0, width);
                height = Mathf.Max(0, height);
                if (isResize)
                {
                    if (browser is PCEmbeddedBrowser)
                    {
                        var pcBrowser = browser as PCEmbeddedBrowser;
                        if (Mathf.Abs(pcBrowser.NativeBrowser.Size.x - width) >= 0.01f || Mathf.Abs(pcBrowser.NativeBrowser.Size.y - height) >= 0.01f)
                        {
                            width = Mathf.Max(1, width);
                            height = Mathf.Max(1, height);
                            browser?.ReSize(width, height);
                        }
                    }
                }
                
                // The size-change notification is sent whenever browser and Img exist, even when
                // isResize is false or nothing was resized.
                VeryFacade.Instance.SendNotification("EVT_WEB_SIZE_CHANGE", webViewType);
            }
        }
        
        /// <summary>
        /// Saves data under fileCachePath plus the last segment of the URL path; fileCachePath must
        /// end with a separator because the two are joined by plain concatenation. Existing files
        /// are kept unless overriderCache is set. Non-http URLs are ignored and IO errors are only
        /// logged.
        /// </summary>
        public static void WriteFileCacheToDisk(string fileCachePath, string url, byte[] data, bool overriderCache = false)
        {
            if (string.IsNullOrEmpty(url))
                return;

            // 只处理包含http/https的URL
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // 从URL中获取文件名（最后一个/后面的部分）
                    var uri = new Uri(url);
                    // LocalPath excludes the query, so ".../a.js?v=2" is cached as "a.js"; URLs
                    // differing only in query or folder share one cache file.
                    string fileName = System.IO.Path.GetFileName(uri.LocalPath);

                    // 拼接完整文件路径
                    string fullPath = fileCachePath + fileName;

                    // 确保目录存在
                    if (!System.IO.Directory.Exists(fileCachePath))
                    {
                        System.IO.Directory.CreateDirectory(fileCachePath);
                    }

                    // 如果文件不存在，则写入
                    if (!System.IO.File.Exists(fullPath))
                    {
                        UnityEngine.Debug.Log("缓存文件到" + fullPath);
                        System.IO.File.WriteAllBytes(fullPath, data);
                    }
                    else
                    {
                        if (overriderCache)
                        {
                            UnityEngine.Debug.Log("覆盖缓存" + fullPath);
                            System.IO.File.WriteAllBytes(fullPath, data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("写入CppNew缓存文件异常: " + ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Cache lookup using the same naming as WriteFileCacheToDisk; returns the bytes of an
        /// existing file, or null when it is absent. A relative URL makes new Uri throw, which is
        /// logged and treated as a miss.
        /// </summary>
        public static byte[] CheckLocalFIle(string fileCachePath, string url)
        {
            try
            {
                var uri = new Uri(url);
                string fileName = System.IO.Path.GetFileName(uri.LocalPath);

                // 拼接完整文件路径
                string fullPath = fileCachePath + fileName;

                if (System.IO.File.Exists(fullPath))
                {
                    UnityEngine.Debug.Log("当前文件已缓存：" + fullPath + "   直接读取");
                    return System.IO.File.ReadAllBytes(fullPath);
                }
            }
            catch (Exception e)
            {
                global::IL2Log.LogError(e.Message + "->CheckLocalFIle->" + url, TAG);
            }
            return null;
        }

        /// <summary>
        /// Same shape as ParseCppOJResult with three differences: runResult is read too; an empty
        /// timeCost becomes "0ms" while any other is lower-cased, e.g. "15MS" becomes "15ms"; and
        /// each result case is parsed in its own try, so a bad case is logged and stored
        /// half-filled instead of aborting the whole parse.
        /// </summary>
        public static CPPNewErrorInfo ParseCppNewOJResult(JsonData ojData)
        {
            CPPNewErrorInfo outInfo = new CPPNewErrorInfo();
            outInfo.result = ojData.ReadInt("result");

            outInfo.runResult = ojData.ReadInt("runResult");
            if (outInfo.result == 0)
            {
                outInfo.errorType = PythonErrorType.OjSuccess;
            }
            else
            {
                outInfo.errorType = PythonErrorType.OjError;
            }

            outInfo.totalScore = ojData.ReadInt("totalScore");
            outInfo.timeCost = String.IsNullOrEmpty(ojData.ReadString("timeCost", ""))?"0ms": ojData.ReadString("timeCost", "").ToLower();
            outInfo.memoryCost = ojData.ReadString("memoryCost", "");
            outInfo.caseCount = ojData.ReadInt("caseCount");
            outInfo.passCaseCount = ojData.ReadInt("passCaseCount");
            outInfo.errorInfo = ojData.ReadString("errorMsg", "");
            outInfo.userOut = ojData.ReadString("userOut", "");
            if (ojData.ContainsKey("samples"))
            {
                var samples = ojData["samples"];
                if (samples != null)
                {
                    var testCase = samples[0];
                    if (testCase != null)
                    {
                        outInfo.testInputInfo = testCase.ReadString("input");
                        outInfo.testOutputInfo = testCase.ReadString("output");
                    }
                }
            }
            else
            {
                outInfo.testInputInfo = " ";
                outInfo.testOutputInfo = " ";
            }
            if (ojData.ContainsKey("samplesAll"))
            {
                var samplesAll = ojData["samplesAll"];
                if (samplesAll != null)
                {
                    if (samplesAll.IsArray)
                    {
                        outInfo.samplesAll = new CppNewOjSample[samplesAll.Count];
                        for (int i = 0; i < samplesAll.Count; i++)
                        {
                            outInfo.samplesAll[i] = new CppNewOjSample()
                            {
                                problemId = samplesAll[i].ReadInt("problemId"),
                                input = samplesAll[i].ReadString("input"),
                                output = samplesAll[i].ReadString("output"),
                                inurl = samplesAll[i].ReadString("inurl"),
                                outurl = samplesAll[i].ReadString("outurl"),
                                type = samplesAll[i].ReadInt("type"),
                                sampleType = samplesAll[i].ReadInt("sampleType"),
                            };
                        }
                    }
                }
            }
            if (ojData.ContainsKey("resultCases"))
            {
                var resultCases = ojData["resultCases"];
                if (resultCases != null)
                {
                    if (resultCases.IsArray)
                    {
                        outInfo.resultCases = new CppNewResultCases[resultCases.Count];
                        for (int i = 0; i < resultCases.Count; i++)
                        {
                            CppNewResultCases attr = new CppNewResultCases();
                            try
                            {
                                attr.result = resultCases[i].ReadInt("result");
                                attr.runResult = resultCases[i].ReadInt("runResult");
                                attr.timeused = resultCases[i].ReadInt("timeused");
                                attr.memoryused = resultCases[i].ReadInt("memoryused");
                                attr.errormessage = resultCases[i].ReadString("errormessage");
                                attr.userout = resultCases[i].ReadString("userout");
                                attr.groupNum = resultCases[i].ReadInt("groupNum");
                                attr.groupRunResult = resultCases[i].ReadInt("groupRunResult");
                                attr.groupScore = resultCases[i].ReadInt("groupScore");
                                if (resultCases[i].ContainsKey("caseInfo"))
                                {
                                    attr.caseInfo = resultCases[i]["caseInfo"];
                                }
                            }
                            catch (Exception e)
                            {
                                global::IL2Log.LogError(e.Message, TAG + "-ParseCppNewOJResult");
                            }
                            finally
                            {
                                // The finally stores the case whether or not parsing threw, so
                                // resultCases has no null slots.
                                outInfo.resultCases[i] = attr;
                            }
                            
                        }
                    }
                }
            }

            return outInfo;
        }

        /// <summary>
        /// Builds an error result without server data: code 8 in result and runResult shows as
        /// System Error in GetNewResultShow, the message becomes errorInfo, and every other field
        /// keeps its default.
        /// </summary>
        public static CPPNewErrorInfo OJServerFailed(string errorMsg)
        {
            CPPNewErrorInfo outInfo = new CPPNewErrorInfo();
            outInfo.result = 8;
            outInfo.runResult = 8;
            outInfo.errorType = PythonErrorType.OjError;
            outInfo.errorInfo = errorMsg;
            return outInfo;
        }

        /// <summary>
        /// Newer code table, with English labels or Chinese ones when isTranslate is true; -1 and 4
        /// share the wrong-answer label, and any unlisted code gives Other Error.
        /// </summary>
        public static string GetNewResultShow(int result, bool isTranslate = false)
        {
            switch (result)
            {
                case -1:
                    return isTranslate ? "答案错误" : "Wrong Answer";
                case 0:
                    return isTranslate ? "运行成功" : "Accepted";
                case 1:
                    return isTranslate ? "格式错误" : "Presentation Error";
                case 2:
                    return isTranslate ? "运行时间超限" : "Time Limit Exceeded";
                case 3:
                    return isTranslate ? "运行内存超限" : "Memory Limit Exceeded";
                case 4:
                    return isTranslate ? "答案错误" : "Wrong Answer";
                case 5:
                    return isTranslate ? "运行错误" : "Runtime Error";
                case 6:
                    return isTranslate ? "输出超限" : "Output Limit Exceeded";
                case 7:
                    return isTranslate ? "编译错误" : "Compile Error";
                case 8:
                    return isTranslate ? "服务系统错误" : "System Error";
                case 9:
                    return isTranslate ? "运行已取消" : "Cancelled";
                default:
                    return isTranslate ? "其它错误" : "Other Error";
            }
        }

        /// <summary>
        /// 使用正则表达式在源字符串中按替换元素
        /// </summary>
        /// <param name="source">输入的字符串</param>
        /// <param name="sourceChar">需要匹配替换的key(例:'$')</param>
        /// <param name="targetChar">替换值</param>
        /// <param name="cppNewErrorInfo">OJ错误信息类</param>
        /// <param name="limitCount">替换数量，当最大值为未达到字符串数量是按源字符串数</param>
        /// <returns>替换后的字符串</returns>        
        public static string ReplaceFirestLineContentByPattern(string source, char sourceChar, string targetChar,
            CPPNewErrorInfo cppNewErrorInfo, int limitCount = -1)
        {
            // Fills ParsedErrors and returns the message with every sourceChar…sourceChar span
            // replaced by targetChar. Lines starting with "row:col" add a ParsedError; spans
            // between § marks are collected; "row:col:" right after a § is rewritten as
            // "row行col列"; then the i-th span, rewritten the same way, is stored on the i-th
            // ParsedError. Pairing is by position, so spans and matching lines are assumed to
            // occur in the same order.
            if (string.IsNullOrEmpty(source)) return string.Empty;
            if (string.IsNullOrEmpty(targetChar)) return source;
            string modifyInfo = source;
            // ParsedErrors is reset so errors from an earlier message do not mix in; without an
            // ojParserErrorResult nothing is recorded and only the text is rewritten.
            if (cppNewErrorInfo.ojParserErrorResult != null)
            {
                if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors != null)
                {
                    cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Clear();
                }
                else
                {
                    cppNewErrorInfo.ojParserErrorResult.ParsedErrors = new List<ParsedError>();
                }
            }
            try
            {
                string[] tempInfoLines = source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // ROW_COLUMN_REGEX is anchored at line start. Example: "12:5: expected ';'" gives
                // row 12 and column 5, while "main.cpp:12:5:" does not match.
                Regex pattern = ROW_COLUMN_REGEX;

                for (int i = 0; i < tempInfoLines.Length; i++)
                {
                    string line = tempInfoLines[i];
                    Match match = pattern.Match(line);
                    int row = 0, column = 0;

                    // 解析成功则赋值
                    if (match.Success)
                    {
                        int.TryParse(match.Groups[1].Value, out row);
                        int.TryParse(match.Groups[2].Value, out column);
                        if (cppNewErrorInfo.ojParserErrorResult != null) cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Add(new ParsedError() { LineNumber = row, ColumnNumber = column });
                    }
                }



                // Spans are collected before the rewrite on the next lines, so each span text
                // still holds "row:col:". Example: "§3:7: bad§" yields "3:7: bad", which
                // pattern.Replace below turns into "3行7列bad" because the trailing colon and space
                // are consumed.
                var matches = Regex.Matches(source, @"§(.*?)§",
                    RegexOptions.IgnoreCase);
                // limitCount -1 takes every span; otherwise at most limitCount, e.g. 2 of 5.
                var maxcount = limitCount == -1 ? matches.Count : Math.Min(limitCount, matches.Count);
                string pattern1 = @"(?<=§)(\d+):(\d+):";
                // The lookbehind limits the rewrite to numbers directly after a § mark. Example:
                // "§3:7: bad§" becomes "§3行7列 bad§"; the space stays because pattern1 ends at the
                // colon.
                source = Regex.Replace(source, pattern1, "$1行$2列");
                for (int i = 0; i < maxcount; i++)
                {
                    var result = matches[i].Groups[1].Value;
                    if (cppNewErrorInfo.ojParserErrorResult != null)
                    {
                        if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors != null)
                        {
                            // Spans beyond the number of ParsedErrors get nowhere to store their
                            // translation and are dropped.
                            if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Count > i)
                            {
                                result = pattern.Replace(result, "$1行$2列");
                                cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].TranslateLaterStrs = result;
                            }
                        }
                    }
                }

                // Each shortest sourceChar…sourceChar span, markers included, becomes targetChar.
                // If anything above throws, modifyInfo still holds the original source and that is
                // returned.
                modifyInfo = Regex.Replace(source, string.Format(@"{0}(.*?){1}", sourceChar, sourceChar), targetChar,
                    RegexOptions.IgnoreCase);

            }
            catch (Exception e)
            {
                global::IL2Log.LogError($"{e.Message}", nameof(ReplaceFirestLineContentByPattern));
            }

            return modifyInfo;
        }

        /// <summary>
        /// 使用正则表达式在源字符串中按替换元素,保留源字符串内容
        /// </summary>
        /// <param name="source">输入的字符串</param>
        /// <param name="sourceChar">需要匹配替换的key(例:'$')</param>
        /// <param name="targetChar">替换值</param>
        /// <param name="cppNewErrorInfo">OJ错误信息类</param>
        /// <param name="limitCount">替换数量，当最大值为未达到字符串数量是按源字符串数</param>
        /// <returns>替换后的字符串</returns>  
        public static string ReplaceFirestLineContentByPatternHight(string source, char sourceChar, string targetChar,
            CPPNewErrorInfo cppNewErrorInfo, int limitCount = -1)
        {
            // Variant that keeps span texts untranslated: the same ParsedErrors collection and §
            // span pairing, but TranslateLaterStrs receives the raw span text and the message gets
            // no row/column rewrite before the final replacement. An empty targetChar returns an
            // empty string here, while ReplaceFirestLineContentByPattern returns source.
            if (string.IsNullOrEmpty(source)) return string.Empty;
            if (string.IsNullOrEmpty(targetChar)) return string.Empty;
            string[] tempInfoLines = null;

            string modifyInfo = source;
            if (cppNewErrorInfo.ojParserErrorResult != null)
            {
                if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors != null)
                {
                    cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Clear();
                }
                else
                {
                    cppNewErrorInfo.ojParserErrorResult.ParsedErrors = new List<ParsedError>();
                }
            }
            try
            {
                tempInfoLines = source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Regex pattern = ROW_COLUMN_REGEX;

                for (int i = 0; i < tempInfoLines.Length; i++)
                {
                    string line = tempInfoLines[i];
                    Match match = pattern.Match(line);
                    int row = 0, column = 0;

                    // 解析成功则赋值
                    if (match.Success)
                    {
                        int.TryParse(match.Groups[1].Value, out row);
                        int.TryParse(match.Groups[2].Value, out column);
                        if (cppNewErrorInfo.ojParserErrorResult != null) cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Add(new ParsedError() { LineNumber = row, ColumnNumber = column });
                    }
                }

                var matches = Regex.Matches(source, @"§(.*?)§",
                    RegexOptions.IgnoreCase);
                var maxcount = limitCount == -1 ? matches.Count : Math.Min(limitCount, matches.Count);
                for (int i = 0; i < maxcount; i++)
                {
                    var result = matches[i].Groups[1].Value;
                    if (cppNewErrorInfo.ojParserErrorResult != null)
                    {
                        if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors != null)
                        {
                            if (cppNewErrorInfo.ojParserErrorResult.ParsedErrors.Count > i)
                            {
                                cppNewErrorInfo.ojParserErrorResult.ParsedErrors[i].TranslateLaterStrs = result;
                            }
                        }
                    }
                }

                modifyInfo = Regex.Replace(source, string.Format(@"{0}(.*?){1}", sourceChar, sourceChar), targetChar,
                    RegexOptions.IgnoreCase);

            }
            catch (Exception e)
            {
                global::IL2Log.LogError($"{e.Message}", nameof(ReplaceFirestLineContentByPattern));
            }

            return modifyInfo;
        }

        /// <summary>
        /// 使用正则表达式在源字符串中按替换元素,保留源字符串内容
        /// </summary>
        /// <param name="source">输入的字符串</param>
        /// <param name="insertContent">需要插入的</param>
        /// <param name="pattern">正则表达式</param>
        /// <returns>替换后的字符串</returns> 
        public static OJParserErrorResult InsertRowColumnInNextLine(string source, Regex pattern, string insertContent)
        {
            // Copies source into the result, adds a ParsedError for each line the supplied pattern
            // matches, reading row and column from its first two groups and keeping the line as
            // WarningMsgStrs, and inserts insertContent as a new line after each such line.
            // AppendLine adds a newline after every line, so the result ends with one even if
            // source did not. ParsedErrors stays null when no line matches.
            OJParserErrorResult result = new OJParserErrorResult();
            result.Info = source;
            result.Info_SourceContent = source;


            try
            {
                // 将源代码按行分割处理（兼容\r\n和\n换行符）
                string[] lines = source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (lines.Length == 0) return result;

                StringBuilder modifiedSource = new StringBuilder();
                foreach (string line in lines)
                {
                    modifiedSource.AppendLine(line);
                    Match match = pattern.Match(line);
                    if (match.Success)
                    {
                        if (result.ParsedErrors == null)
                        {
                            result.ParsedErrors = new List<ParsedError>();
                        }
                        // int.Parse throws on a number too large for int; the catch then leaves
                        // Info as the original source, while ParsedErrors keeps the entries added
                        // before the failing line.
                        int row = int.Parse(match.Groups[1].Value);
                        int column = int.Parse(match.Groups[2].Value);
                        result.ParsedErrors.Add(new ParsedError()
                        { LineNumber = row, ColumnNumber = column, WarningMsgStrs = line });
                        if (!string.IsNullOrEmpty(insertContent))
                            modifiedSource.AppendLine(insertContent);
                    }
                }

                result.Info = modifiedSource.ToString();
            }
            catch (Exception e)
            {
                global::IL2Log.LogError($"{e.Message}", nameof(InsertRowColumnInNextLine));
            }

            return result;
        }
        /// <summary>
        /// Shared by the three parsers above; it matches only at the start of a string, so they
        /// feed it one line at a time. The optional trailing colon and whitespace belong to the
        /// match, which matters when Replace uses it.
        /// </summary>
        static Regex ROW_COLUMN_REGEX = new Regex(@"^(\d+):(\d+):?\s*");

        /// <summary>
        /// Up to three attempts to get bytes for a URL, trying the local cache first. The URL is
        /// normalised the same way as in GetRightDownloadUrl, and the cache folder is
        /// persistentDataPath/cachePath/. callBack runs after every attempt, also with null. A null
        /// result retries at once; an exception waits 500 ms first.
        /// </summary>
        public static async FSTask<byte[]> GetContentFromServer(string ur, System.Action<byte[]> callBack = null, bool isUseCache = true, bool overriderCache = false, string cachePath = "CppNewCache")
        {
            int total = 3;
            int i = 0;
            byte[] data = null;

            while (i < total)
            {
                try
                {
                    if (string.IsNullOrEmpty(ur))
                    {
                        global::IL2Log.LogOnline(" GetContentFromServer url is null", TAG);

                        return null;
                    }

                    if (ur.StartsWith("//"))
                    {
                        ur = ur.TrimStart('/');
                        Debug.Log("移除开头的协议->" + ur);
                    }

                    if (!ur.StartsWith("http") && !ur.StartsWith("//"))
                    {
                        ur = "https://" + ur;
                    }

                    // 线上下载到本地文件夹对应路径 还要拼接网页的后缀名字
                    var fileCachePath = "" + UnityEngine.Application.persistentDataPath + "/" + cachePath + "/";

                    // The cache is keyed by file name only, so a hit returns the stored copy even
                    // if the server file has changed; only isUseCache false forces a download.
                    if (isUseCache) data = PythonSoftUtil.CheckLocalFIle(fileCachePath, ur);

                    // 没有找到本地文件
                    if (data == null)
                    {
                        data = await DownloadProject(ur);
                    }

                    // With caching on, data is written back after every attempt, overwriting the
                    // stored file only when overriderCache is set; with caching off but
                    // overriderCache set, downloaded data still replaces the cached file.
                    if (isUseCache)
                    {
                        if (data != null)
                        {
                            PythonSoftUtil.WriteFileCacheToDisk(fileCachePath, ur, data, overriderCache);
                        }
                    }

                    if (overriderCache && !isUseCache)
                    {
                        if (data != null)
                        {
                            PythonSoftUtil.WriteFileCacheToDisk(fileCachePath, ur, data, true);
                        }
                    }

                    if (callBack != null)
                    {
                        callBack(data);
                    }

                    i++;
                    // The counter advances before the null test, so a download that keeps
                    // returning null stops after three rounds and the final return gives null.
                    if (data != null)
                    {
                        return data;
                    }
                }
                catch (Exception ex)
                {
                    i++;
                    global::IL2Log.LogError(ex.Message,null);
                    await FSTask.Delay(500);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds the Skulpt draft as zip bytes from the in-memory files: each file is stored
        /// under its name without the workspace prefix; when no file is held, the default code is
        /// stored as the project's only file, named after the project zip.
        /// </summary>
        public static async FSTask<byte[]> Skulpt_GetSkultFile(string zipName, string defaultCode, Dictionary<string, string> files, string workspacePrefix)
        {
            // The await only satisfies the async signature; the rest runs synchronously. Entry
            // names drop the prefix when a key starts with it, e.g. prefix "ws/" and key
            // "ws/main.py" give "main.py", while other keys stay whole. Files are written as UTF-8
            // without BOM and null contents as empty files; an empty zipName falls back to
            // "main.py", and empty defaultCode with no files gives an empty zip.
            await FSTask.CompletedTask;
            using (var memoryStream = new MemoryStream())
            {
                using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    int count = 0;
                    if (files != null)
                    {
                        foreach (var kv in files)
                        {
                            if (string.IsNullOrWhiteSpace(kv.Key))
                            {
                                continue;
                            }
                            var name = !string.IsNullOrEmpty(workspacePrefix) && kv.Key.StartsWith(workspacePrefix, StringComparison.Ordinal)
                                ? kv.Key.Substring(workspacePrefix.Length)
                                : kv.Key;
                            var entry = zipArchive.CreateEntry(name);
                            using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                            {
                                writer.Write(kv.Value ?? "");
                            }
                            count++;
                        }
                    }
                    if (count == 0 && !string.IsNullOrEmpty(defaultCode))
                    {
                        var entry = zipArchive.CreateEntry((string.IsNullOrEmpty(zipName) ? "main" : zipName) + ".py");
                        using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                        {
                            writer.Write(defaultCode);
                        }
                    }
                }
                // ToArray runs after the archive is disposed because that is when ZipArchive
                // writes the central directory; leaveOpen true keeps the stream usable here.
                return memoryStream.ToArray();
            }
        }
    }
}
