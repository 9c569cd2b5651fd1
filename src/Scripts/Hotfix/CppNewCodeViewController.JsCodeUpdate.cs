/*
 * Handles the C++ code view's screenshot capture, loading of the learner's draft, and upkeep of
 * the unpacked web IDE files kept under persistentDataPath. CheckJsCodeUpdate reads a version
 * timestamp, from an asset bundle or the server, and calls DownloadJsCode when the web folder is
 * missing, its timestamp file is missing, or the online number is larger than the local one.
 * DownloadJsCode unzips the package into that same folder and writes the timestamp file last.
 * GetJsCodeZipAndUnity deletes the folder and reinstalls it unconditionally, then hands off to the
 * mission's own update check. LoadDraftCode fills userDraftCode or, for Skulpt zip drafts, fills
 * the workspace directory and tells the page where its resources are.
 */
using System;
using System.IO;
using System.Text;
using static Scripts.Hotfix.Model;
using Scripts.Hotfix.Proxies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    /// <summary>
    /// C++展示界面
    /// </summary>
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Stores the screenshot in _lastCapture for later use. _captureScreening stops a second
        /// click from starting an overlapping capture while the first is still waiting for the
        /// frame to end.
        /// </summary>
        private async FSTask OnClickCaptureScreen()
        {
            try
            {
                // A repeated click during a capture returns here without touching _lastCapture or
                // the flag.
                if (_captureScreening)
                {
                    return;
                }

                _captureScreening = true;
                // Unity's CaptureScreenshotAsTexture needs rendering of the frame to be finished,
                // which is why the capture waits for end of frame.
                await VeryFS.Framework.Runtime.UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // iOS with the web view always uses Unity's capture, even on low-memory devices.
                // Other low-memory devices use TextureUtil, and everything else uses Unity's
                // capture.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && courseProxy.UseWebView)
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else if (DeviceInfo.LowMemoryDevice)
                {
                    _lastCapture = TextureUtil.ScreenCapture(false);
                }
                else
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }

                if (AppModule.IsInLiveCourse && UIModule.IsSubWindowMode)
                {
                    // In a live course shown in sub-window mode, _lastCapture is replaced by the
                    // texture the multi-window helper returns for the student or teacher role.
                    this._lastCapture = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(this._lastCapture, this._appProxy.isStudent);
                }

                _captureScreening = false;
                courseProxy = null;
            }
            catch (Exception exception)
            {
                // On failure the error is tracked against the current question id and template
                // name with code 2005. The partial texture is destroyed and the flag is cleared so
                // that later clicks can capture again.
                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                    _courseProxy.CurQuestion.template.name, 2005, exception.ToString(), true);
                Debug.LogErrorFormat("OnClickCaptureScreen exception : {0}", exception.ToString());
                if (_lastCapture != null)
                {
                    UnityEngine.Object.Destroy(_lastCapture);
                }

                _lastCapture = null;
                _captureScreening = false;
            }
        }

        #region 获取草稿

        private async FSTask<bool> LoadDraftCode()
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
            {
                if (!_cppCodeCommonInfo.draftUrl.StartsWith("http"))
                {
                    _cppCodeCommonInfo.draftUrl = "https:" + _cppCodeCommonInfo.draftUrl;
                }
            }

            // A null result means the draft fetch failed. The code then falls back to projectUrl,
            // and failing that to an empty byte array, so draftdata is never null after this
            // block.
            var draftdata = await GetContentFromServer(_cppCodeCommonInfo.draftUrl, null, true, false);
            if (draftdata == null)
            {
                isNot404DraftUrl = true;
                // draftUrl is overwritten with projectUrl here, so the Skulpt ".zip" test below
                // looks at the project URL's extension rather than the draft's.
                _cppCodeCommonInfo.draftUrl = _cppCodeCommonInfo.projectUrl;
                if (string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                {
                    draftdata = Array.Empty<byte>();
                }
                else
                {
                    draftdata = await GetContentFromServer(_cppCodeCommonInfo.projectUrl, null, true, false);
                    if (draftdata == null)
                        draftdata = Array.Empty<byte>();
                }
            }

            // The zip path applies only to Skulpt drafts whose URL ends in ".zip". Both outcomes
            // copy a directory into the workspace and point the page at it. The return value
            // reports only whether the unzip worked, and userDraftCode stays empty on this path.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt && _cppCodeCommonInfo.draftUrl != null && _cppCodeCommonInfo.draftUrl.EndsWith(".zip"))
            {
                var isSucess = await UnzipFileToDir(draftdata, _cppCodeCommonInfo.draftUrl);

                if (isSucess)
                {
                    PythonSoftUtil.CopyDirectory(ProjectPath + skulptZipName, ProjectPath + workspace);

                    CallJsCode("SetResourceDir", workspace + "/", true);
                    return true;
                }
                else
                {
                    PythonSoftUtil.CopyDirectory(ProjectPath + defaultskulptZipName, ProjectPath + workspace);

                    CallJsCode("SetResourceDir", workspace + "/", true);
                    return false;
                }
            }
            else
            {
                // On every other path the bytes are decoded as UTF-8 source text. An empty array
                // gives an empty draft.
                userDraftCode = System.Text.Encoding.UTF8.GetString(draftdata);
            }

            return true;
        }

        #endregion

        #region jscode相关

        /// <summary>
        /// 检测jscode是否有更新
        /// </summary>
        private async FSTask CheckJsCodeUpdate()
        {
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, CppNewConstDefine.WebCodeType); //要检查的web文件夹
            string localTimeStampPath = Path.Combine(path, localTimeFileName); //要检查的时间文件
            string onlineTimeStamp = string.Empty;
            byte[] data = null;

            // In bundle mode the timestamp comes from a TextAsset. A missing asset is logged and
            // the method returns with no update at all.
            if (AppDefines.IsUseBundleWeb)
            {
                IL2Log.LogOnline(string.Concat("从AssetBundle加载->", CppNewConstDefine.CodeBundleVersionpath), null);
                var loader = AssetLoader.StartLoad(CppNewConstDefine.CodeBundleVersionpath);
                var textAsset = await loader.WaitForCompletion() as TextAsset;
                if (textAsset == null)
                {
                    Debug.LogError(CppNewConstDefine.CodeBundleVersionpath ?? "");
                    return;
                }

                onlineTimeStamp = System.Text.Encoding.UTF8.GetString(textAsset.bytes);
                loader = null;
                textAsset = null;
            }
            else
            {
                // Appending realtimeSinceStartup makes each request URL different, so a cached
                // timestamp is not reused.
                data = await GetDataFromServer(CppNewConstDefine.JsCodeTimestampTxt + "?timestamp=" + Time.realtimeSinceStartup, null, false);
                onlineTimeStamp = System.Text.Encoding.UTF8.GetString(data);
            }

            long onlineTimeLong;
            try
            {
                // Int64.TryParse leaves 0 when the text is unparseable, so a bad online value can
                // only trigger an update if the local value also parses to something smaller.
                onlineTimeLong = 0;
                Int64.TryParse(onlineTimeStamp, out onlineTimeLong);
                IL2Log.LogOnline(string.Concat("从OSS或者本地加载->", CppNewConstDefine.CodeBundleVersionpath), null);
                //是否是首次安装
                if (!Directory.Exists(path))
                {
                    Debug.Log("CppNewCodeViewController本地没有web代码，所以下载");
                    // The same timestamp bytes are also written to the Unity BundleResources path
                    // before the package is downloaded. The identical step repeats in each
                    // download branch below.
                    IL2CppUtility.WriteFileToUnity(data, Path.Combine("BundleResources", CppNewConstDefine.CodeBundleVersionpath));
                    await DownloadJsCode(onlineTimeStamp);
                    Debug.Log("CppNewCodeViewController下载web完成");
                    return;
                }

                //是否要更新
                if (!File.Exists(localTimeStampPath))
                {
                    Debug.Log($"CppNewCodeViewController本地没有web的时间对比文件，所以下载{path}");
                    IL2CppUtility.WriteFileToUnity(data, Path.Combine("BundleResources", CppNewConstDefine.CodeBundleVersionpath));
                    await DownloadJsCode(onlineTimeStamp);
                    Debug.Log("CppNewCodeViewController下载web完成");
                    return;
                }

                //读取本地时间戳文件
                string localTimeString = File.ReadAllText(localTimeStampPath);
                // TryParse always overwrites the -1 default, setting 0 on failure. For example,
                // local "19" against online "20" downloads, equal values do nothing, and an
                // unreadable local file counts as 0.
                long localTimeLong = -1;
                Int64.TryParse(localTimeString, out localTimeLong);
                Debug.LogFormat("CppNewCodeViewController try to read local time from the file {0}^{1}", localTimeString,
                    localTimeLong);
                //比较时间戳
                if (onlineTimeLong > localTimeLong)
                {
                    Debug.Log("CppNewCodeViewController本地的时间对比文件没有服务器新，所以下载");
                    IL2CppUtility.WriteFileToUnity(data, Path.Combine("BundleResources", CppNewConstDefine.CodeBundleVersionpath));
                    await DownloadJsCode(onlineTimeStamp);
                    Debug.Log("CppNewCodeViewController下载web完成");
                    return;
                }
                //不需要更新就忽略该操作
            }
            catch (Exception exception)
            {
                // Errors from reading the local file or from the download are only logged. The
                // page then runs with whatever files are already on disk.
                Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", exception.ToString());
                return;
            }
        }

        /// <summary>
        /// 下载jscode
        /// </summary>
        /// <returns></returns>
        private async FSTask DownloadJsCode(string timeStr)
        {
            // These paths must match those in CheckJsCodeUpdate, so that the timestamp written
            // here is the one the next check reads.
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, CppNewConstDefine.WebCodeType);
            string localTimeStampPath = Path.Combine(path, localTimeFileName);
            byte[] data = null;
            if (AppDefines.IsUseBundleWeb)
            {
                AssetLoader loader = AssetLoader.StartLoad(CppNewConstDefine.CodeBundlePath);
                var textAsset = await loader.WaitForCompletion() as TextAsset;
                if (textAsset == null)
                {
                    Debug.LogError(CppNewConstDefine.CodeBundlePath ?? "");
                    return;
                }

                data = textAsset.bytes;
                loader = null;
                textAsset = null;
            }
            else
            {
                // The online timestamp is used as the query value, so each new version gets its
                // own URL.
                var jsCodeZipUrl = CppNewConstDefine.JsCodeZipUrl + "?time=" + timeStr;
                data = await GetDataFromServer(jsCodeZipUrl, null, false);
                IL2CppUtility.WriteFileToUnity(data, Path.Combine("BundleResources", CppNewConstDefine.CodeBundlePath));
            }

            // If the unzip fails, the method returns before the timestamp is written, so the next
            // CheckJsCodeUpdate sees no timestamp file and downloads again.
            if (!IL2CppUtility.UnZipProject(data, path, false))
            {
                Debug.LogError("DownloadJsCode unzip failed");
                return;
            }
            try
            {
                // The timestamp is written only after a successful unzip. If this write fails, it
                // is logged and the next check simply downloads again.
                File.WriteAllText(localTimeStampPath, timeStr);
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat(" write text to local file exception {0}", exception.ToString());
            }
        }

        /// <summary>
        /// Forces a full reinstall. A failed delete is logged and the unzip still proceeds over
        /// whatever remains in the folder.
        /// </summary>
        private async FSTask GetJsCodeZipAndUnity()
        {
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, CppNewConstDefine.WebCodeType); //要检查的web文件夹

            byte[] data = null;
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }

            try
            {
                if (AppDefines.IsUseBundleWeb)
                {
                    AssetLoader loader = AssetLoader.StartLoad(CppNewConstDefine.CodeBundlePath);
                    var textAsset = await loader.WaitForCompletion() as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(CppNewConstDefine.CodeBundlePath ?? "");
                        return;
                    }

                    data = textAsset.bytes;
                    loader = null;
                    textAsset = null;
                }
                else
                {
                    // DateTime.Now.ToString() changes between calls, which gives each download a
                    // distinct URL.
                    var jsCodeZipUrl = CppNewConstDefine.JsCodeZipUrl + "?time=" + DateTime.Now.ToString();
                    data = await GetDataFromServer(jsCodeZipUrl, null, false);
                    //下载文件后写入Unity目录下bundleResources+缓存相对路径
                    IL2CppUtility.WriteFileToUnity(data, Path.Combine("BundleResources", CppNewConstDefine.CodeBundlePath));
                }

                // The unzip result is not checked here, and this method writes no timestamp file
                // of its own, unlike DownloadJsCode.
                IL2CppUtility.UnZipProject(data, path, false);
                if (CodeCommonMission != null)
                {
                    // The mission's update check runs only if the unzip step did not throw.
                    await CodeCommonMission.CheckJsCodeUpdate(CppNewConstDefine.WebCodeType);
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
        }

        #endregion
    }
}
