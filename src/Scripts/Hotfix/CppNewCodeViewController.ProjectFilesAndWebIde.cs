/*
 * Runs the web IDE side of a C++ coding lesson: it fetches and unpacks IDE and project zips,
 * creates the embedded browsers, launches the IDE and reacts to its status messages. CheckJsCode
 * compares the server's IDE version with the local version.txt and retries on a mismatch. Once
 * they match, or after it gives up, it unpacks the download through UnzipFileToDir into
 * ProjectPath and hands over to CheckWorkSpace. InitWebIde then sends LaunchInfo before
 * LoadWorkspace. Opened and edited files share the nameAndCodeDic cache, and OnSubmit must capture
 * the screen before SaveHomeworkByType uploads that capture with the code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using Dravilix.Morton3D.Player;
using System.Drawing;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using static Dravilix.Morton3D.Player.EventBuilder;

using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using LitJson;
using NativePlatformPlugin;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using SensorsAnalytics;
using Spine;
using Spine.Unity;
using ICSharpCode.SharpZipLib.Zip; 
using ICSharpCode.SharpZipLib.Core;
using System.IO.Compression;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        // Run, save and JS-update state kept by this part.
        private bool isCorrectFinish;
        /// <summary>
        /// Counts server/local version mismatches seen by CheckJsCode; at 22 it stops retrying.
        /// </summary>
        private int updateNum;
        private bool _leaveCourseIgnoreSaveAlert;
        private string _newCacheCodeFileName;
        /// <summary>
        /// Name under which the editor text is stashed in memory before another file is opened from
        /// the file tree.
        /// </summary>
        private string _currentSaveFileName;
        /// <summary>
        /// Fallback local IDE version when version.txt is empty, and the version folder in the
        /// forced download URL.
        /// </summary>
        private string localJsCodeVersion;
        /// <summary>
        /// Last segment of the forced JS download URL, which is sourceServerUrl +
        /// localJsCodeVersion + "/" + mainJsName.
        /// </summary>
        private string mainJsName;

        protected override async void OnClickBtnComplete()
        {
            // Reports the click with whether homework was already submitted; a missing question
            // template counts as not submitted.
            HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework ?? false);
            HideSubmitGuide();
            // Homework moves on to the next task; any other lesson simply exits the IDE.
            QuitIDE(_isHomework ? ScratchExitAction.NextTask : ScratchExitAction.Exit);
        }

        /// <summary>
        /// Pushes the editable-region data into the IDE page, but only when default extend JSON
        /// exists, so lessons without it never call SetEditableData.
        /// </summary>
        private void SetEditableData()
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                string setEditableStr = "SetEditableData";
                // EscapeUriString turns double quotes into %22, so the JSON can sit inside the
                // double-quoted JS arguments built below.
                string editableData = Uri.EscapeUriString(_cppCodeCommonInfo.projectDefaultExtendJson);
                string projectEditableData = "";
                // Without saved project data, the second argument is an empty string and the page
                // gets only the defaults.
                if(!string.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
                {
                    projectEditableData = Uri.EscapeUriString(_cppCodeCommonInfo.projectExtendJson);                    
                }
                string setJsStr = $"{setEditableStr}(\"{editableData}\",\"{projectEditableData}\")";
                _ideBrowser?.EvaluateJavaScript(setJsStr, data=> {}, false);
                IL2Log.LogOnline("SetEditableData->" + _cppCodeCommonInfo.projectExtendJson, TAG);
            }
        }

        /// <summary>
        /// Same call as SetEditableData, but the second argument is always empty, so the page
        /// resets to the default editable data and ignores any saved project data.
        /// </summary>
        private void SetDefaultEditableData()
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                string setEditableStr = "SetEditableData";
                string editableData = Uri.EscapeUriString(_cppCodeCommonInfo.projectDefaultExtendJson);
                string projectEditableData = "";
                string setJsStr = $"{setEditableStr}(\"{editableData}\",\"{projectEditableData}\")";
                _ideBrowser?.EvaluateJavaScript(setJsStr, data=> {}, false);
                IL2Log.LogOnline("SetEditableData->" + _cppCodeCommonInfo.projectExtendJson, TAG);
            }
        }

        

        /// <summary>
        /// Returns the text after the last '/'; "a/b/c.zip" gives "c.zip", a name without '/' comes
        /// back whole, and a trailing '/' gives an empty string.
        /// </summary>
        private string GetZipName(string fullName)
        {
            string[] names = fullName.Split("/");
            return names[names.Length - 1];
        }

        /// <summary>
        /// Both paths are made absolute and ".." is resolved, so an entry such as "../x" lands
        /// outside baseDir and is rejected.
        /// </summary>
        private static bool IsPathInsideDir(string baseDir, string filePath)
        {
            // A single separator is appended after trimming, so base "/p/abc" does not match
            // "/p/abcd/f"; the comparison is ordinal and case-sensitive.
            var basePath = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        

        /// <summary>
        /// Downloads the homework draft zip and unpacks it into a folder named after the last URL
        /// segment; a null or empty download returns false without touching disk.
        /// </summary>
        private async FSTask<bool> GetProjectDraft()
        {
            var byteData = await _courseProxy.LearningProxy.GetProjectDraftByUrl(_cppCodeCommonInfo.workDraftUrl,(s) => { },(f)=>{});
            if (byteData == null || byteData.Length == 0) 
            {
                return false;
            }
            var nameSplit = _cppCodeCommonInfo.workDraftUrl.Split("/");
            string jsName = nameSplit[nameSplit.Length - 1];
            var result =  await UnzipFileToDir(byteData, jsName);
            return result;
        }

        /// <summary>
        /// Unpacks a zip into ProjectPath + last name segment, replacing any existing folder of
        /// that name. Both branches first run ZInflate on the bytes, so the input is a compressed
        /// zip, not a raw one. Both branches return true; failures surface as exceptions to the
        /// caller.
        /// </summary>
        private async FSTask<bool> UnzipFileToDir(byte[] data,  string fileName)
        {
            var zipName = GetZipName(fileName);
            
            // Self-hosted H5 uses System.IO.Compression with UTF-8 entry names; the other branch
            // uses SharpZipLib with GB2312 name handling.
            if (_courseProxy.IsSelfHostH5())
            {
                var decodeByte = ThridPartyAPI.ZInflate(data);
                var finName = ProjectPath + zipName;
                IL2Log.LogOnline($"IDE资源zip文件{zipName}解析{finName}");
                // The old folder is deleted so that files missing from the new zip do not survive.
                if (Directory.Exists(finName))
                {
                    Directory.Delete(finName, true);
                }
                Directory.CreateDirectory(finName);
                using (MemoryStream ms  = new MemoryStream(decodeByte))
                {
                    // One buffer is reused for every entry and emptied after each write, so
                    // contents do not carry over between entries.
                    var entryBuffer = new MemoryStream();
                    using (ZipArchive archive = new ZipArchive(ms,  System.IO.Compression.ZipArchiveMode.Read, true, new System.Text.UTF8Encoding(false)))
                    {
                        foreach (ZipArchiveEntry entry  in archive.Entries)
                        {
                            var filePath = ProjectPath + zipName + "/" + entry.FullName;
                            // Entries whose path resolves outside the target folder are logged and
                            // skipped, not written.
                            if (!IsPathInsideDir(finName, filePath))
                            {
                                IL2Log.LogOnline($"跳过IDE资源文件{entry.FullName}");
                                continue;
                            }
                            entry.Open().CopyTo(entryBuffer);
                            var fileContent = entryBuffer.ToArray();
                            IL2Log.LogOnline($"解压出IDE资源文件{filePath}");
                            UnzipFileUtility.DirectFileWriteWithDirCreate(filePath, fileContent);
                            // Rewind and truncate together; SetLength(0) alone would leave the
                            // position past the end and the next copy would be zero-padded.
                            entryBuffer.Seek(0, SeekOrigin.Begin);
                            entryBuffer.SetLength(0);
                        } 
                    }
                }

                return true;
            }
            else
            {
                // SharpZipLib branch: the target folder is removed first but not created here;
                // DirectFileWriteWithDirCreate makes folders as files are written.
                var targetDir = ProjectPath + zipName;
                if (Directory.Exists(targetDir))
                {
                    Directory.Delete(targetDir, true);
                }
                var decodeByte = ThridPartyAPI.ZInflate(data);
                var memoryStream = new MemoryStream(decodeByte);
                IL2Log.LogOnline($"Skulpt资源zip文件{zipName}解析{ProjectPath + zipName}");
                var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(memoryStream);
                ZipEntry zipEntry;
                Stream zipStream;

                // Entry names are converted back to their GB2312 bytes and those bytes are read as
                // UTF-8 before the output path is built.
                System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("GB2312");
                zipFile.NameTransform = new ICSharpCode.SharpZipLib.Zip.ZipNameTransform();
                zipFile.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;//解决文件带有4个字节数据问题
                foreach (ZipEntry item in zipFile)
                {
                    zipEntry = item;
                    if (zipEntry == null)
                    {
                        continue;
                    }
                    // Entries with an empty name are skipped.
                    if (zipEntry.Name == "")
                    {
                        continue;
                    }
                    
                    zipStream = zipFile.GetInputStream(zipEntry);
                    // The buffer is sized from the entry header's Size, and the loop keeps reading
                    // because Stream.Read may return fewer bytes than asked.
                    byte[] decompressedData = new byte[zipEntry.Size];
                    int totalRead = 0;
                    while (totalRead < zipEntry.Size)
                    {
                        int read = zipStream.Read(decompressedData, totalRead, (int)zipEntry.Size - totalRead);
                        if (read == 0) break;
                        totalRead += read;
                    }
                    // A short read only logs a warning; the buffer is still written below.
                    if (totalRead != zipEntry.Size) Debug.LogWarning($"Failed to read expected bytes for {zipEntry.Name}");
                    string entryFileName = new System.Text.UTF8Encoding(false).GetString(gb2312.GetBytes(zipEntry.Name));
                    string entryFilePath = $"{ProjectPath}{zipName}/{entryFileName}";
                    // The check uses the re-decoded name, so it covers the path actually written.
                    if (!IsPathInsideDir(targetDir, entryFilePath))
                    {
                        Debug.LogWarning($"Skipped zip entry {zipEntry.Name}");
                        continue;
                    }
                    UnzipFileUtility.DirectFileWriteWithDirCreate(entryFilePath, decompressedData);
                }
                memoryStream.Close();

                return true;
            }
        }

        /// <summary>
        /// Downloads the main JS for localJsCodeVersion straight from the source server and hands
        /// the text to JSCodeManager, which may reject it. Exceptions are shown as a toast only
        /// when online logging is enabled and are otherwise swallowed.
        /// </summary>
        private async FSTask ForceDownloadJsCode()
        {
            try
            {
                IL2Log.LogOnline("准备强制更新");
                var downLoadByte = 
                    await WebUtility.RequestHttpByte($"{World.Get<ScratchIDEConfig>().sourceServerUrl}{localJsCodeVersion}/{mainJsName}");

                if (downLoadByte == null || downLoadByte.Length < 0)
                {
                    // With no data, a toast tells the user the local copy stays in use.
                    ShowToast(World.Get<StringTable>()["CheckNetUseLocal"]);
                    return;
                }
                if (!World.Get<JSCodeManager>().SaveRemoteJsCode(System.Text.Encoding.UTF8.GetString(downLoadByte)))
                {

                    IL2Log.LogOnline("下载js不匹配");
                    return;
                }
                else
                {
                    IL2Log.LogOnline("下载js完成");
                }
            }
            catch(Exception ex)
            {
                if (IL2Log.EnableHCOnlineLog)
                    ShowToast("ForceDownloadJsCode_EXP:" + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the local IDE template in step with the server, then always finishes with
        /// CheckWorkSpace(false), whether the update succeeds, gives up or throws. The exception
        /// path saves the current version.txt text for inspection.
        /// </summary>
        private async FSTask CheckJsCode()
        {
            var getFilePath = World.Get<JSCodeManager>().SkulptIdePath + "/version.txt";
            try
            {
                // The server version is fetched fresh on every retry, so a server that catches up
                // ends the loop.
                var updateVersion = await _courseProxy.GetJsVersion();
                var filePath = getFilePath;

                var fileData = PythonSoftUtil.ReadStringFile( filePath);
                var localVersion = fileData;
                if (IL2Log.EnableHCOnlineLog)
                    ShowToast("updateVersion" + updateVersion + "===localVersion:" + localVersion);
                if (string.IsNullOrEmpty(localVersion))
                {
                    localVersion = localJsCodeVersion;
                }
                //如果服务器版本不同，需要从服务器更新
                if (updateVersion != localVersion)
                {
                    updateNum++;
                    //允许最大22次(3分钟)的尝试连接
                    if (updateNum >= 22)
                    {
                        CheckWorkSpace(false);
                        return;
                    }
                    ShowWaitText($"IDE模版更新中，请于3分钟后重新尝试");
                    Debug.LogWarning("updateVersion" + updateVersion + "===localVersion:" + localVersion);
                    await VeryFS.Utilities.Async.FSTask.Delay(8000); //中间休息
                    // The retry is started without waiting for it, and this call ends here; the
                    // download below waits for a matching version.
                    CheckJsCode().FireAndForget();
                    return;
                }

                //C++仍然需要下载
                ShowWaitText("IDE模版更新中，请于3分钟后重新尝试");

                // The version being downloaded is the one just confirmed equal to the local
                // version.
                var updateByte = await World.Get<JSCodeManager>().RequestCodeZoomFile("", updateVersion);
                //下载ide资源成功
                if (updateByte != null && updateByte.Length > 0)
                {
                    // "sample6.0.0.zip" fixes the unpack folder to ProjectPath +
                    // "sample6.0.0.zip", whatever the version.
                    var decodeByte = await UnzipFileToDir(updateByte, "sample6.0.0.zip");
                    //解压失败则重试
                    if (!decodeByte)
                    {
                        // A failed unpack or a null or empty download schedules a new check
                        // after 500 ms. Failures of these kinds do not count toward updateNum.
                        await VeryFS.Utilities.Async.FSTask.Delay(500); //中间休息
                        CheckJsCode().FireAndForget();
                        return;
                    }
                } else
                {
                    await VeryFS.Utilities.Async.FSTask.Delay(500); //中间休息
                    CheckJsCode().FireAndForget();
                    return;
                }
            
                CheckWorkSpace(false);
                
            }
            catch (Exception ex)
            {
                // From ".../version.txt" this gives "version", so the copy is written to
                // ErrorFileFolder + "/version.js".
                var fileName = Path.GetFileNameWithoutExtension(getFilePath);
                IL2Log.LogOnline($"{fileName}更新失败: {ex}", TAG);

                if (!Directory.Exists(ErrorFileFolder))
                {
                    Directory.CreateDirectory(ErrorFileFolder);
                }
                var failFilePath = ErrorFileFolder + $"/{fileName}.js";
                var data = PythonSoftUtil.ReadStringFile(getFilePath);
                // An empty version file is reported as an error, but it is still written and the
                // workspace still opens.
                if (string.IsNullOrEmpty(data))
                {
                    string error = "JS皆为空" + ex.ToString();
                    ShowError(error);
                }
                    

                PythonSoftUtil.WriteStringFile(failFilePath, data);  //save first
                CheckWorkSpace(false);//用备份文件
            }
        }
        
        /// <summary>
        /// Sets both the page title and the Unity object name; null browser or empty title does
        /// nothing.
        /// </summary>
        private void SetBrowserTitle(EmbeddedBrowser browser, string title)
        {
            if (browser == null || string.IsNullOrEmpty(title))
            {
                return;
            }

            // The title is inserted as is inside a double-quoted JS literal, so it must not
            // contain unescaped double quotes or backslashes.
            browser.EvaluateJavaScript($"document.title=\"{title}\"", null, true);
            browser.name = title;
        }
        
        /// <summary>
        /// Defines window.SetIframeDomInfo in the page; it wraps its argument as
        /// {key:'SetIframeDomInfo', value} and passes it to __OnH5Msg, which must exist when the
        /// function is called.
        /// </summary>
        private void InitAirTestJavaScript(EmbeddedBrowser browser)
        {
            string js = @"window.SetIframeDomInfo=function(domInfo) {
                var jsonData = {
                    key : 'SetIframeDomInfo',
                    value : domInfo
                };
                __OnH5Msg(jsonData);
            };";
            
            if (browser == null) return;

            browser.EvaluateJavaScript(js, null, true);
        }
        
        private void SetClientOS()
        {
            // The reported client OS is always "windows".
            CallJsCode("SetClientOS", "windows", true);
        }




        /// <summary>
        /// Creates a new H5 browser on every call and reports the outcome to PostCheckServerByUrl;
        /// the first argument is true on failure and false on success.
        /// </summary>
        private async FSTask<bool> CheckWebH5()
        {
            //C++每次都需要重新加载
            _webH5Browser = await CreateWebIdeCom(_webH5ViewCom, GetNewPortHttpURL(CreateWebBroswrState.H5,_courseProxy._UrlStorage.cppH5Url),CreateWebBroswrState.H5);
            if (_webH5Browser == null)
            {
                await _courseProxy.PostCheckServerByUrl(true, "H5", CodeWebViewServer,null);
                return false;
            }
            // Sets localStorage "model" to "short" in the new page.
            CallWebJsWithCallBack("SetLocalStorage", "model", "short");
            await _courseProxy.PostCheckServerByUrl(false,"H5",CodeWebViewServer,null);
                return true;
        }


        /// <summary>
        /// Every call also sets PythonWebServer.ServerPath. NewIDE and IDE both map to
        /// CodeIDEServer and H5 to CodeWebViewServer; only other states get defaultUrl.
        /// </summary>
        public string GetNewPortHttpURL(CreateWebBroswrState createWebComType, string defaultUrl)
        {
            PythonWebServer.ServerPath = CppNewConstDefine.WebCodeType;
            switch (createWebComType)
            {
                case CreateWebBroswrState.NewIDE:
                    return CppNewCodeViewController.CodeIDEServer;
                case CreateWebBroswrState.IDE:
                    return CppNewCodeViewController.CodeIDEServer;
                case CreateWebBroswrState.H5:
                    return CodeWebViewServer;
            }
            return defaultUrl;
        }

        //创建webide  
        public async FSTask<EmbeddedBrowser> CreateWebIdeCom(GImage webViewCom, string webUrl, CreateWebBroswrState createWebBroswrState)
        {
            EmbeddedBrowser ideBrowser;

            // Loading is tried up to three times. H5 always loads into _codeContentWebBrowserView
            // and ignores webViewCom. Trace: failures leave tryTime at 1, then 2, then 3; 3 > 2
            // returns null after about 3 s of waits.
            bool createSuccess = false;
            int tryTime = 0;
            //由于不稳定，所以需要检测
            while (!createSuccess)
            {
                ideBrowser = await LoadBrowser(createWebBroswrState == CreateWebBroswrState.H5 ? _codeContentWebBrowserView : webViewCom, webUrl);
                // A ping follows every load attempt, successful or not.
                await _courseProxy.LearningProxy.ping();
                if (ideBrowser != null)
                {
                    createSuccess = true;
                    // lockEnglishInput is cleared on both success and final failure.
                    _cppCodeCommonInfo.lockEnglishInput = false;
                    return ideBrowser;
                }

                await Task.Delay(1000);
                tryTime++;
                if (tryTime > 2)
                {
                    _cppCodeCommonInfo.lockEnglishInput = false;
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Launch order matters: the browser must exist before any JS call, the editor text is
        /// saved to disk first, then LaunchInfo is sent before LoadWorkspace. The method returns
        /// true without waiting for either JS callback, which only log.
        /// </summary>
        private async FSTask<bool> InitWebIde()
        {
            if (!await CreateWebBrowser())
            {
                return false;
            }
            await SaveCodeToFile();

            //启动ide服务器
            var projectInfo = await _courseProxy.LearningProxy.HttpSentGetProject("", _cppCodeCommonInfo.projectHomeworkId + "");

            ConfigInfo configInfo = new ConfigInfo();

            // Appending "" turns a null field into an empty string instead of null.
            configInfo.projectUrl = _cppCodeCommonInfo.projectUrl + "";
            configInfo.deviceFlag = (_cppCodeCommonInfo.deviceFlag + "");
            configInfo.appVersion = (_cppCodeCommonInfo.appVersion + "");
            configInfo.chainId = (_cppCodeCommonInfo.chainId + "");
            configInfo.studentKey = (_cppCodeCommonInfo.studentKey + "");
            configInfo.apiEnv = (_cppCodeCommonInfo.apiEnv + "");
            configInfo.srcProjectCode = (_cppCodeCommonInfo.srcProjectCode + "");
            configInfo.programType = (_cppCodeCommonInfo.programType + "");
            configInfo.appChannel = (_cppCodeCommonInfo.appChannel + "");
            configInfo.token = (_cppCodeCommonInfo.token + "");
            // The homework id, type and studentId carry their own double quotes, while a missing
            // homework id becomes the unquoted text null.
            if (_cppCodeCommonInfo.projectHomeworkId == null)
            {
                configInfo.projectHomeworkId = "null";
            }
            else
            {
                configInfo.projectHomeworkId = $"\"{_cppCodeCommonInfo.projectHomeworkId}\"";
            }
            configInfo.type = $"\"{_cppCodeCommonInfo.type}\"";
            configInfo.studentId = $"\"{(_cppCodeCommonInfo.studentId + "")}\"";
            configInfo.extendJson = (_cppCodeCommonInfo.extendJson + "");
            // The current time comes from TimeSyncManager.
            configInfo.currentTime = (await TimeSyncManager.GetCurrentTimeAsync()) + "";

            var launchInfo = configInfo.ConvertToString();

            // The trailing '/' marks the workspace as a folder when passed to LoadWorkspace.
            var workspace = ProjectPath + this.workspace + "/";
            CallIDEJsWithCallBack("LaunchInfo", launchInfo, (string content) =>
            {
                IL2Log.LogOnline("LaunchInfo===>" + launchInfo + "==result==>" + content, "Python IDE");
            });

            IL2Log.LogOnline("IDE位置:" + workspace, TAG);
            IL2Log.LogOnlineTag($"IDE发送的数据=====>>>>  {launchInfo}");
            CallIDEJsWithCallBack("LoadWorkspace", workspace, (string content) =>
            {
                IL2Log.LogOnline("LoadWorkspace===>" + workspace + "==result==>" + content, "Python IDE");
            });
            IL2Log.LogOnline("IDE加载完成", TAG);
            return true;

        }


        protected override void OnClickBack()
        {

            // Back is ignored until CheckIdeIsReady(true) passes.
            if (!CheckIdeIsReady(true))
            {
                return;
            }
            base.OnClickBack();
        }


        /// <summary>
        /// Returns the cached code for a file; null when the cache is missing, empty or lacks the
        /// key.
        /// </summary>
        private string GetCodeFromMemByFileName(string fileName)
        {
            if (nameAndCodeDic == null || nameAndCodeDic.Count == 0)
            {
                return null;
            }
            if (nameAndCodeDic.ContainsKey(fileName))
            {
                return nameAndCodeDic[fileName];
            }
            return null;
        }

        /// <summary>
        /// Stores or overwrites the cached code for a file. The dictionary is created even when the
        /// name is then rejected, and null or empty names are never stored.
        /// </summary>
        private void AddCodeToMemByName(string fileName, string codes)
        {
            if (nameAndCodeDic == null)
            {
                nameAndCodeDic = new Dictionary<string, string>();
            }
            if (string.IsNullOrEmpty(fileName)) {
                return;
            }
            if (nameAndCodeDic.ContainsKey(fileName))
            {
                nameAndCodeDic[fileName] = codes;
            }
            else
            {
                nameAndCodeDic.Add(fileName, codes);
            }
        }


        /// <summary>
        /// Reads the default open file from an unpacked folder under ProjectPath; returns null if
        /// the file is not there.
        /// </summary>
        private string GetSkulptCode(string zipName)
        {
            var fileName = _cppCodeCommonInfo.defaultOpenFile;
            var filePath = ProjectPath + zipName + "/" + fileName;
            if (!File.Exists(filePath))
                return null;
            var code = File.ReadAllText(filePath);
            return code;
        }

        private void StopRunInTurtle()
        {
        }



        /// <summary>
        /// Waits until the popup's open animation is settled before handling it. Over the
        /// full-screen monkey view it waits frame by frame until animation stops; otherwise it
        /// waits exactly two frames.
        /// </summary>
        private async FSTask CacheHandlePopupShow()
        {
            if (GetTopViewName() == FullScreenMonkeyViewController.s_viewName && Animating())
            {
                while (Animating())
                {
                    await FSTask.NextFrame();
                }

            }
            else
            {
                await FSTask.NextFrame();
                await FSTask.NextFrame();
            }
            // The popup on top of the stack is treated as the one just shown.
            PopupViewController popupViewController = ViewRoot.WindowPopupStack.Peek();
            await CheckPopupView(popupViewController.Popup, true);
        }

        /// <summary>
        /// For tracked popups, showing one takes keyboard focus from the IDE and hiding it gives
        /// focus back. Hiding also calls CallSetWebGLFocus.
        /// </summary>
        protected virtual async FSTask CheckPopupView(UIPopup popup, bool show)
        {
            if (PopViewNames.Contains(popup.ViewName))
            {
                if(_ideBrowser != null)
                {
                    if (show)
                    {
                        SetIdeFocused(false);
                    }
                    else
                    {
                        {
                            SetIdeFocused(true);
                            CallSetWebGLFocus();
                        }
                    }
                }

            }
            if (popup.ViewName == BasePopupViewController.s_view_source_request && "source_request" == (popup as BasePopupViewController)._jType)
            {
                // The 500 ms wait lets the source-request popup close before its answer is read.
                await FSTask.Delay(500);  //等源码选择弹窗关闭

                string questionId = ViewPopupQuery.QuerySingle<PopupSourceRequestController>(BasePopupViewController.s_view_source_request).questionId;
                var selected = ViewPopupQuery.QuerySingle<PopupSourceRequestController>(BasePopupViewController.s_view_source_request).IsCheckChoiceState;

                // Navigation happens only with a question id and the choice checked.
                if(!string.IsNullOrEmpty(questionId) && selected)
                {
                    await _courseProxy.NewNavigation("tutorial", questionId.ToInt());
                }
            }
            // Closing the AI dog popup always stops the run. A run still in progress is first
            // reported as unfinished with the elapsed seconds truncated, e.g. start 10.2 s, close
            // 15.9 s gives 5.
            if (popup.ViewName == "PopupDogRunning.AIDog")
            {
                if (!show)
                {
                    if (_isRunning)
                    {
                        _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", false, OssHelper.LastOssURL,
                            (int)(Time.realtimeSinceStartup - LastRunStartTime), _cppCodeCommonInfo.controlBoardType?? "none", 
                            HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                    }
                    StopRun(false);
                }
            }
        }

        private void CheckNativeViewVisible()
        {
        }

        /// <summary>
        /// Like CheckPopupView, but it only removes IDE focus on show and never restores it. A
        /// blank or whitespace board type is also reported as "none".
        /// </summary>
        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            if (PopViewNames.Contains(popup.ViewName))
            {
                if (_ideBrowser != null)
                {
                    if (show)
                    {
                        SetIdeFocused(false);
                    }
                }
            }
            if (popup.ViewName == "PopupDogRunning.AIDog")
            {
                if (!show)
                {
                    if (_isRunning)
                    {
                        _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, "", false, OssHelper.LastOssURL,
                            (int)(Time.realtimeSinceStartup - LastRunStartTime),
                            string.IsNullOrWhiteSpace(_cppCodeCommonInfo.controlBoardType) ? "none" : _cppCodeCommonInfo.controlBoardType,
                            VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                    }
                    StopRun(false);
                }
            }
        }

        /// <summary>
        /// _ideBrowser must be a PCEmbeddedBrowser here; its FairyGUI pointer component receives
        /// the keyboard flag.
        /// </summary>
        public void SetIdeFocused(bool flag)
        {
            if(_ideBrowser == null) return;
            var nativeBrowser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            var eventTarget  = nativeBrowser.GetComponent<ZenFulcrum.EmbeddedBrowser.PointerFairyGUI>();
            eventTarget.SetKeyboardEnable(flag);
            // enableInput is read before it is updated below, so this tests the previous state;
            // IME goes off only if no FairyGUI text field holds the touch.
            if (eventTarget.enableInput && !flag && !(Stage.inst.touchTarget is InputTextField))
            {
                 UnityEngine.Input.imeCompositionMode = IMECompositionMode.Off;
                
            }
            else if (flag)
            {
                // When focus returns, lockEnglishInput forces IME On; otherwise it is left on
                // Auto.
                if (_cppCodeCommonInfo.lockEnglishInput)
                {
                    UnityEngine.Input.imeCompositionMode = IMECompositionMode.On;
                }
                else
                    UnityEngine.Input.imeCompositionMode = IMECompositionMode.Auto;
            }
            eventTarget.enableInput = flag;  
            // A visible H5 view whose width is not exactly 1 always forces IME back to Auto,
            // overriding the choices above.
            if(_webH5Browser != null && _webH5ViewCom_View.width != 1 && _webH5ViewCom.visible)
            {
                UnityEngine.Input.imeCompositionMode = IMECompositionMode.Auto;
            }
         
        }

        /// <summary>
        /// Text typed for the running program; cleared on "run" and "requestInput", and set to
        /// "__ERROR_NOT_INPUT__" when the input panel returns nothing.
        /// </summary>
        public string UserStdIn { get; set; }

        protected void SetBrowserShowAlpha(bool isShow)
        {
            // Alpha is 1 or 0 only, applied to the IDE, H5 and mission browsers, whichever exist.
            float alpha = isShow ? 1 : 0;
            if(_ideBrowser != null)
            {
                _ideBrowser.SetVisibleAlpha(alpha);
            }
            if(_webH5Browser != null)
            {
                _webH5Browser.SetVisibleAlpha(alpha);
            }
            if(CodeCommonMission.missionContentWebBrowser != null)
            {
                CodeCommonMission.missionContentWebBrowser.SetVisibleAlpha(alpha);
            }
            SetMobileBrowserVisiable(isShow);
        }

        private void SetMobileBrowserVisiable(bool isVisiable)
        {
        }

        /// <summary>
        /// Normally only hides the browsers with alpha 0 and keeps the references; only low-memory
        /// devices release them.
        /// </summary>
        private void DestroyBrowser()
        {
            IL2Log.LogOnlineTag("DestroyBrowser", TAG);
            if (_ideBrowser != null)
            {
                _ideBrowser.SetVisibleAlpha(0);
            }
            if (_webH5Browser != null)
            {
                _webH5Browser.SetVisibleAlpha(0);
            }

            if (DeviceInfo.LowMemoryDevice)
            {
                ReallyDestroyBrowser();
            }
        }

        /// <summary>
        /// Hides the browsers and nulls their references, so later null checks treat them as gone;
        /// the mission browser is released through CodeCommonMission.
        /// </summary>
        public void ReallyDestroyBrowser()
        {
            IL2Log.LogOnlineTag("ReallyDestroyBrowser", TAG);
            _mobileBrowserVirturalRun?.Hide();

            _ideBrowser?.Hide();
            _ideBrowser = null;

            _webH5Browser?.Hide();
            _webH5Browser = null;
            CodeCommonMission.ReallyDestroyBroswer(CodeCommonMission.missionContentWebBrowser);
        }


        private async void SaveHomeworkByType(Dravilix.Morton3D.Player.EventBuilder.EventType eType, bool force = false)
        {
            // Start_SW and Stop_SW bracket the whole save.
            CourseProxy.Start_SW(false);
            var typeStr = string.Empty;
            string codes = string.Empty;
            byte[] byteArray;
            switch (_cppCodeCommonInfo.ideType)
            {
                // Skulpt saves the editor to the default file and uploads the zipped workspace;
                // other IDEs upload the raw editor text as UTF-8.
                case PythonSoftIdeType.Skulpt:
                    await SaveCodeToFile("");
                    byteArray = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                    typeStr = ".zip";
                    break;
                default:
                    var codeStr = await GetEditorString();
                    // codes is only filled on the non-Skulpt path, so a Skulpt save passes an
                    // empty string to SetCodeBlockCount.
                    codes = codeStr;
                    byteArray = Encoding.UTF8.GetBytes(codes);
                    typeStr = CppNewConstDefine.CodeSuffix;
                    break;
            }
            // Uses _lastCapture, so CaptureScreen must have run first, as OnSubmit does.
            var uploadFileStr = await _courseProxy.LearningProxy.UploadFile(".jpg", _lastCapture.EncodeToJPG());
            var captureUrl = uploadFileStr;
            var editableDataStr = await GetEditableData();
            var editableData = editableDataStr;
            _courseProxy.SubmitCustomHomeworkOnlyOSS(typeStr, byteArray, (url) =>
            {
                AnswerBuildParam.Builder answerParamBuilder = AnswerBuildParam.Builder.NewBuilder();
                // An unset result (-1) is recorded as 2.
                if (answerParamBuilder.IsRight == -1)
                    answerParamBuilder.SetIsRight(2);

                answerParamBuilder.SetProjectUrl(url)
                   .SetCaptureUrl(captureUrl)
                   .SetSaveType(4)
                   .SetRunTimes(runClickTimes)
                   .SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot)
                   .SetEditableData(editableData, _cppCodeCommonInfo.projectExtendJsonMD5, _cppCodeCommonInfo)
                   .SetCodeBlockCount(codes);
                
                AnswerBuildParam answerParam = answerParamBuilder.Build(_cppCodeCommonInfo);
                var answer = BuildAnswer(answerParam);
                
                answer.IsCompleted = true;

                // The draft URL and editable data are stored locally before the answer is
                // committed.
                _cppCodeCommonInfo.draftUrl = url;
                _cppCodeCommonInfo.projectExtendJson = editableData;
                CommitAnswer(answer, answerParam);
                return answer;
            }, null);
            CourseProxy.Stop_SW(false);
        }

        protected override async void OnSubmit(bool force)
        {
            // The capture must come first because SaveHomeworkByType uploads _lastCapture.
            await CaptureScreen();
            EnsureSetSubmitBtnSaving(true);
            bool isGold = IsGoldRewardUnit();
            // 刻意去掉强制提交传入的判断 + 产品先求同
            Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGold }, !isGold);
            
            SendPassSensor();
            
            // SaveHomeworkByType is async void, so OnSubmit returns without waiting for the
            // upload.
            SaveHomeworkByType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot, force);
        }

        /// <summary>
        /// The editor text is always fetched, but it is written to disk only while editing
        /// homework; an empty name saves to the default open file.
        /// </summary>
        private async FSTask SaveCodeToFile(string fileName = "")
        {
            string codeContent = await GetEditorString();
            string saveFileName =  string.IsNullOrEmpty(fileName) ? _cppCodeCommonInfo.defaultOpenFile : fileName;
            if(_cppCodeCommonInfo.isEditHomework)
                PythonSoftUtil.SaveTextFileToLocal(ProjectPath + workspace + "/" + saveFileName, codeContent);
        }

        protected async override FSTask FinishQuestion(ScratchViewController.FinishType finishType)
        {
            IL2Log.LogOnline("CppNewScatch：FinishQuestion");
            // Cancel does nothing: no save and no backup.
            if (finishType == ScratchViewController.FinishType.Cancel)
            {
                return;
            }
            // The editor text is saved as index.html and backed up to cacheFile, one frame apart.
            await SaveCodeToFile("index.html");
            await FSTask.NextFrame();
            BackUpDataToLocal(_cppCodeCommonInfo.cacheFile);

            // Auto-commit happens only for non-homework, editable lessons with FinishAutoCommit
            // not 0 and either a KTBJ course or a browse mode other than None; every other case
            // takes the base finish.
            if (_isHomework || !CheckEditable() || (ScratchIDEGame.CurrentCourseType != CourseType.KTBJ && World.Get<CourseInfo>().IsBrowseMode == BrowseMode.None) || _cppCodeCommonInfo.FinishAutoCommit == 0)
            {
                await base.FinishQuestion(finishType);
                return;
            }

            await directFinish(isalert:false);
            IL2Log.LogOnline(GetType().Name + " SubmitHomework done", "ScratchViewController");
        }

        protected override void OnClickSave()
        {
            if (_closing) return;
            // Saves are throttled to one per 2 s of real time: clicks at 10.0, 11.5 and 12.1 s
            // save at 10.0 and 12.1 only.
            if (Time.realtimeSinceStartup - lastClickSaveTime > 2f)
            {
                lastClickSaveTime = Time.realtimeSinceStartup;
                // The cached builder is cleared and rebuilt, so no settings from an earlier save
                // carry over.
                ClearCachedAnswerParamBuilder();
                AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
                builder.SetSaveType(2);
                builder.SetIsRight(2); //1 does not pass 2 pass
                builder.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.SnapShot);
                SaveAsync(true, null, true, "");
            }
        }

        /// <summary>
        /// Tears the view down: hides it, waits 100 ms, hides the global IDELoader object, then
        /// shuts down the course and jumps scenes as flagged.
        /// </summary>
        protected override async void OnLeave()
        {
            if (msgbox != null)
                msgbox.visible = false;
            DestroySpine();
            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE", null, null);
            Window.Hide();

            await FSTask.Delay(100);

            string ideLoaderName = "IDELoader";
            GObject ideChild = GRoot.inst.GetChild(ideLoaderName);
            if (ideChild != null)
            {
                ideChild.visible = false;
            }

            if (_leaveCourse && !_isEditHomework)
            {
                // Course shutdown only happens when leaving the course outside homework editing.
                await _courseProxy.Shutdown(false);
            }
            // Only a positive scene id triggers the jump.
            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false, true);
            }
        }

        private async FSTask ShowPass()
        {

            // Shows the "right" result popup and schedules OnClickNextTask 1200 ms later, whether
            // or not the popup is still open.
            var showWindow = Facade.ShowWindowAsync(BasePopupViewController.s_view_answer_result, new object[] { SubmitResult.Right });
            await Tool.ExecuteLenovoBackItemResponsiveness(() =>
            {
                FSTask.Delay(1200).ContinueWith(() => OnClickNextTask());
                return showWindow;
            });

            await FSTask.NextFrame();
        }

        void SendPassSensor()
        {
            // Only lessons with editable regions ask the IDE for fill-in statistics.
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                CallIDEJsWithCallBack("GetEditableStatisticsData", "", async (string GetEditableStatisticsJsonStr) => 
                {
                     if(!string.IsNullOrEmpty(GetEditableStatisticsJsonStr))
                     {
                    LitJson.JsonData editableStatisticsJsonData = LitJson.JsonMapper.ToObject(GetEditableStatisticsJsonStr);
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    // Each statistic is copied only if present in the reply, under a "context_"
                    // key; missing keys are left out, not zeroed.
                    if(editableStatisticsJsonData.ContainsKey("BlankNumber"))
                    {
                        properties["context_BlankNumber"] = (int)editableStatisticsJsonData["BlankNumber"];
                    }
                    if(editableStatisticsJsonData.ContainsKey("InputTimes_string"))
                    {
                        properties["context_InputTimes_string"] = (string)editableStatisticsJsonData["InputTimes_string"];

                    }
                    if(editableStatisticsJsonData.ContainsKey("AverageInputTimes"))
                    {
                        properties["context_AverageInputTimes"] = (int)editableStatisticsJsonData["AverageInputTimes"];

                    }
                    
                    // Quick input counts as used when its use count is above 0.
                    properties["context_Quickinput"] = _commonQuickInput.QuickInputUseTimes >0;
                    properties["context_Homework"]= _isHomework;
                    _commonQuickInput.AddPythonQuickInputSensor("learning_class_IDEblanks_input",properties);
                     }
                    
                   
                });

            }
        }

        /// <summary>
        /// Dispatches status messages sent by the IDE page. Run-end cases update _isRunning,
        /// runClickTimes and isCorrectFinish and send tracking. "requestInput" collects stdin from
        /// the user and streams it back to the page in batches.
        /// </summary>
        private async FSTask HandleMagicPythonNotice(string statusStr, string msgStr)
        {
            var status = "";
            switch (statusStr)
            {
                case "run":
                    UserStdIn = null;
                    break;
                case "commit":
                    {
                        _courseProxy.NoviceCourseForceGoHome(LoginInfoManager.LastLaunchInfo.Launch.CourseId, LoginInfoManager.LastLaunchInfo.Launch.UnitId);
                        // The click sound is skipped only when editing homework in an XZB course.
                        if (!_isEditHomework || CourseProxy.CurrentCourseType() != CourseType.XZB)
                        {
                            _courseProxy.LearningProxy.PlayButtonClickSoundEffect(3);
                        }
                    }
                    return;
                case "firstresult":
                    status = "";
                    break;
                case "success":
                    LastLearningData last = new LastLearningData();
                    // For CaK modules outside XZB, the final code and its block count go into the
                    // tracking record.
                    if (IsCaKModule && CourseProxy.CurrentCourseType() != CourseType.XZB)
                    {
                        var CodeFromMemory = await GetEditorString();
                        last.LastProgram = CodeFromMemory;
                        last.BlockCount = PythonSoftUtil.GetTrueBlockCount(CodeFromMemory);
                        _commonQuickInput.OnClickEnter(null, null);
                    }
                    // _isRunning is cleared before tracking here, so a success reports false; the
                    // error cases below track first and report the running flag as it was.
                    _isRunning = false;
                    runClickTimes++;
                    isCorrectFinish = true;
                    _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, msgStr ?? "123", _isRunning, OssHelper.LastOssURL,
                        (int)(Time.realtimeSinceStartup - LastRunStartTime), _cppCodeCommonInfo.controlBoardType?? "none",
                        HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected, last);
                                        SensorDataReporter.TrackClassRunCodeFinishSensorNLearn_success(_isRunning, _courseProxy, _isHomework, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected, _cppCodeCommonInfo);
                    await ShowPass();
                    ShowOrHidePythonCheckTrial(isShow : false);
                    break;
                case "stderr":                
                    isCorrectFinish = false;
                    // Any missing message is tracked as "123".
                    _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, msgStr ?? "123", _isRunning, OssHelper.LastOssURL,
                        (int)(Time.realtimeSinceStartup - LastRunStartTime), _cppCodeCommonInfo.controlBoardType?? "none",
                        HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                    _isRunning = false;
                    runClickTimes++;
                                        SensorDataReporter.TrackClassRunCodeFinishSensorNLearn_success(_isRunning, _courseProxy, _isHomework, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected, _cppCodeCommonInfo);
                    ShowOrHidePythonCheckTrial(isShow : false);
                    break;
                case "typeerror":                
                    isCorrectFinish = false;
                    _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, msgStr ?? "123", _isRunning, OssHelper.LastOssURL,
                        (int)(Time.realtimeSinceStartup - LastRunStartTime), _cppCodeCommonInfo.controlBoardType?? "none",
                        HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                    _isRunning = false;
                    _commonQuickInput.OnClickEnter(null,null);
                    runClickTimes++;
                                        SensorDataReporter.TrackClassRunCodeFinishSensorNLearn_success(_isRunning, _courseProxy, _isHomework, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected, _cppCodeCommonInfo);
                    ShowOrHidePythonCheckTrial(isShow : false);
                    break;
                case "error":
                    if (IsCaKModule)
                    {
                        if (IsMuted)
                            ShowToast(World.Get<StringTable>()["StringCommon", "OperationFailed"]);
                        else
                            _commonQuickInput.OnClickEnter(null, null);
                    }
                    isCorrectFinish = false;
                    _courseProxy.LearningProxy.TrackClassRunCodeFinish(_isHomework, msgStr ?? "123", _isRunning, OssHelper.LastOssURL,
                        (int)(Time.realtimeSinceStartup - LastRunStartTime), _cppCodeCommonInfo.controlBoardType?? "none",
                        HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected);
                    _isRunning = false;
                    if(msgStr.Contains("EOF when reading a line") && _isRunning)
                    {
                        SensorDataReporter.TrackIdePythonEvent(true);
                    }
                    runClickTimes++;
                    
                                        SensorDataReporter.TrackClassRunCodeFinishSensorNLearn_success(_isRunning, _courseProxy, _isHomework, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected, _cppCodeCommonInfo);
                    ShowOrHidePythonCheckTrial(false);
                    break;
                case "requestInput":
                    UserStdIn = null;
                    // In homework playback no input panel is shown, so nothing is sent to the
                    // page.
                    if (_isHomework)
                    {
                        return;
                    }
                    status = World.Get<StringTable>()[StringCommon, "RequestInput"];
                    var result = await Facade.ShowWindowAsync(BasePopupViewController.s_view_input_panel, World.Get<StringTable>()[StringCommon, "RequestInput"]);
                    // An empty or cancelled panel sends the "__ERROR_NOT_INPUT__" marker instead
                    // of empty input.
                    if (((object)result as string)?.Length > 0)
                    {
                        UserStdIn = (object)result as string;
                    }
                    else
                    {
                        UserStdIn = $"__ERROR_NOT_INPUT__";
                    }
                    // An empty InputAnalyze call first clears input left in the page from an
                    // earlier prompt.
                    CallIDEJsWithCallBack("InputAnalyze", "");  //第二次输入时避免FlutterWebView还保留着上一次的输入
                    // Sending starts 300 ms later and is not awaited, so this case returns at
                    // once.
                    VeryFS.Utilities.Async.FSTask sendTask = VeryFS.Utilities.Async.FSTask.Delay(300).ContinueWith(
                        async () =>
                        {
                            var preZipStr = UserStdIn;
                            string[] inputItems = string.IsNullOrEmpty(preZipStr) ? new string[] { } : preZipStr.Split(PythonInputParam.InputSplitStr);
                            int dataArrayLength = 200;
                            // Items go in batches of 200 with 200 ms between them: 450 items send
                            // [0..200), [200..400) and [400..450), then the end marker.
                            for (var i = 0; i < inputItems.Length; i = i + dataArrayLength)
                            {
                                string[] datas;
                                if (inputItems.Length - i < dataArrayLength)
                                {
                                    datas = inputItems[i..];
                                }
                                else
                                {
                                    datas = inputItems[i..(i + dataArrayLength)];
                                }
                                string sendStr = datas != null ? string.Join(PythonInputParam.InputSplitStr, datas) : "";
                                IL2Log.LogOnline($"参数={sendStr}\n datas_length={datas?.Length}");


                                CallIDEJsWithCallBack($"InputAnalyze", sendStr, (string getParaJsonStr) =>
                                {
                                    IL2Log.LogOnline($"回调信息===>>{getParaJsonStr}");
                                });
                                await FSTask.Delay(200);
                            }
                            // The end marker is always sent, even when there are no items.
                            CallIDEJsWithCallBack($"InputAnalyze", $"{PythonInputParam.InputEndStr}", (string getParaJsonStr) =>
                            {
                                IL2Log.LogOnline($"PythonInputParam.InputEndStr===>>{getParaJsonStr}");

                            }); //参数传输全部完成的标识
                        });

                    break;
                case "requestTurlteInput":
                    //回放界面不要显示了避免看成在作答一样
                    if (!_isHomework)
                    {
                        TurtleDraw();
                    }
                    break;
                case "requestTurlteInputNotice":
                    TurtleDrawNotice(msgStr);
                    break;
                case "channelClosed":
                    break;
                case "standardOther":
                    _courseProxy.LearningProxy.PlayButtonClickSoundEffect(3);

                    status = World.Get<StringTable>()[StringCommon, "RunSuccess"];
                    break;
                case "changeMonkey":
                    {
                        // The editor text is refreshed into CodeFromMemory before the gesture
                        // parameters are parsed.
                        CodeFromMemory = await GetEditorString();
                        dynamic gestureParam = ThridPartyAPI.DeserializeObject(msgStr, PythonSoftUtil.Default_ConvertToSimpleObject_settings);
                        if (gestureParam != null)
                        {
                            // The parameters are reset first so the direction flags don't carry
                            // over from the last gesture.
                            _changeMonkeyCodeParm.Reset();
                            _changeMonkeyCodeParm.GestureName = (string)gestureParam["GestureName"];
                            _changeMonkeyCodeParm.GestureSpeed = (float)gestureParam["GestureSpeed"];
                            _changeMonkeyCodeParm.GestureType = (int)gestureParam["GestureType"];
                            _changeMonkeyCodeParm.GestureStyle = (int)gestureParam["GestureStyle"];
                            // Each true flag is ORed in, so left and jump both true give Left |
                            // Jump.
                            if ((bool)gestureParam["IsBodyLeft"])
                                _changeMonkeyCodeParm.CodeBodyDirect |= CodeBodyDirect.Left;
                            if ((bool)gestureParam["IsBodyRight"])
                                _changeMonkeyCodeParm.CodeBodyDirect |= CodeBodyDirect.Right;
                            if ((bool)gestureParam["IsBodyJump"])
                                _changeMonkeyCodeParm.CodeBodyDirect |= CodeBodyDirect.Jump;
                        }
                    }
                    break;
                default:
                    status = statusStr;
                    break;
            }
        }

        /// <summary>
        /// Caches the editor text under fileName, then writes it to LocalCachePath/fileName.py.
        /// </summary>
        private async FSTask SaveEditingStrToMem(string fileName, Action callBack = null)
        {
            string code = await GetEditorString();
            AddCodeToMemByName(fileName, code);

            #region func
            // After Task.Yield this returns to the caller, so callBack runs before the file is
            // written and before _newCacheCodeFileName changes.
            async void saveExcuteFile(string code, string fileName)
            {
                await Task.Yield();
                // ".py" is always appended, so "main.cpp" is written as "main.cpp.py".
                var cacheFilePath = LocalCachePath + "/" + fileName + ".py";
                PythonSoftUtil.WriteStringFile(cacheFilePath, code);
           
                _newCacheCodeFileName = fileName;
            }
            #endregion
            saveExcuteFile(code, fileName);
            callBack?.Invoke();
        }

        /// <summary>
        /// Returns the text after the first workspace folder name plus '/' or '\', e.g.
        /// "C:/p/ws/src/a.cpp" with workspace "ws" gives "src/a.cpp". The path must contain that
        /// folder, or names[1] is out of range.
        /// </summary>
        private string GetFileName(string fullName)
        {
            string[] names = fullName.Split(workspace + "/");
            if (names.Length < 2)
            {
                names = fullName.Split(workspace + "\\");
            }
            return names[1];
        }

        private async FSTask OpenFile(string fileFullName)
        {
            // Opening needs the common info with default extend JSON; otherwise it returns
            // silently.
            if (_cppCodeCommonInfo == null || _cppCodeCommonInfo.projectDefaultExtendJson == null) return;

            var LoadingTip = this.LocalizeString(StringPiano, "StringLoading");
            ShowWaitText(LoadingTip);
            string fileName = GetFileName(fileFullName);
            // The cache key drops the first five characters of the bare file name and adds
            // CodeSuffix: "12345main.cpp" gives "main" + CodeSuffix. Names shorter than five
            // characters throw.
            string getSaveCodefilePath = Path.GetFileNameWithoutExtension(fileFullName).Substring(5) + CppNewConstDefine.CodeSuffix;
            var code = GetCodeFromMemByFileName(getSaveCodefilePath);
            // A cached copy is sent straight to the page as a successful ReadFile, so edits kept
            // in memory win over the file on disk.
            if (!string.IsNullOrEmpty(code))
            {
                CallIDEJsWithCallBack("ReadFile", PythonSoftUtil.JsonDataToStr(new JsonData() { ["code"] = code, ["success"] = true }), (str) =>
                {
                    if (ViewHelper.IsTopView(ViewRoot.ViewPrefabName()))
                        HideWaitText(LoadingTip);
                });
                return;
            }


            LitJson.JsonData queryData = new LitJson.JsonData();
            IL2Log.LogOnline($"Open FilePath {fileFullName}");
            queryData["filePath"] = fileFullName;
            string queryStr = PythonSoftUtil.JsonDataToStr(queryData);
            // Otherwise the page reads the file itself. A successful non-empty reply is cached, so
            // the next open of the file is served from memory.
            CallIDEJsWithCallBack<IL2JsonData>("ReadFile", queryStr, async (getDataJsonData) =>
            {
                string readCode = null;
                if (getDataJsonData != null && (bool)getDataJsonData["success"])
                    readCode = getDataJsonData["code"].ToString();
                // The wait text is hidden only while this view is on top.
                if (ViewHelper.IsTopView(ViewRoot.ViewPrefabName()))
                    HideWaitText(LoadingTip);
                if (string.IsNullOrEmpty(readCode))
                    ShowError(this.World.Get<StringTable>()[StringCommon, "ReadFileFail"]);
                else
                    AddCodeToMemByName(getSaveCodefilePath, readCode);
            });
        }

        private async FSTask HandleEvtDoubleClickFileTreeItem(INotification notification)
        { //打开的文件适配全量【从外部文件夹打开程序】
            
            // Only the NewIde type reacts; a double-click on the already open path is ignored.
            if (PythonSoftIdeType.NewIde == _cppCodeCommonInfo.ideType)
            {
                string openFilePath = (string)notification.Body;
                IL2Log.LogOnline($"HandleEvtDoubleClickFileTreeItem curopenPath {_cppCodeCommonInfo.openFilePath}, open path {openFilePath}", "IDE");
                if (_cppCodeCommonInfo.openFilePath == openFilePath)
                    return;
                _cppCodeCommonInfo.openFilePath = openFilePath;
                await _courseProxy.ModelPupupLearningProxy.SaveCachedAnswerCppIde();
                // The stash is not awaited, so SaveCacheFile can start before the editor text has
                // been read.
                SaveEditingStrToMem(_currentSaveFileName).FireAndForget();

                //上一次答案代码保存  C++通过缓存的path直接加载
                await SaveCacheFile(openFilePath);
            }
        }

        public override string[] ListNotificationInterests()
        {
            // Returns the shared notificationInterests array itself, not a copy.
            return notificationInterests;
        }
    }
}
