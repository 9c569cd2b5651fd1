/*
 * Captures the screen before the web IDE is shown, loads the learner's draft code, and keeps a
 * locally unzipped copy of the web IDE code current. CheckJsCodeUpdate reads a version timestamp
 * from a bundled text asset or from the server and compares it with a timestamp file in persistent
 * storage. It calls DownloadJsCode when the folder or that file is missing or older, and
 * DownloadJsCode unzips the package, writing the timestamp only after the unzip succeeds.
 * GetUserDraftCode either decodes the fetched bytes into userDraftCode or, for zipped Skulpt
 * projects, unzips them through UnzipFileToDir and copies them into the workspace.
 * CleanLoaclIdeCode wipes the local copy and reinstalls it.
 */
using FairyGUI;
using Spine.Unity;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 基于Mortan的h5代码编辑器
    /// </summary>
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        public async FSTask EnterScratchIDE()
        {
            try
            {
                // _captureScreening makes a call that arrives while a capture is still pending
                // return at once instead of capturing twice.
                if (_captureScreening)
                    return;
                _captureScreening = true;

                // why wait until EndOfFrame
                // because of some slow animation
                // when we capture when the IDE is shown, it will capture the class animation all the same
                await new WaitForEndOfFrame().AsTask();

                // The capture path depends on the device. On iPhone with a web view, and on
                // devices that are not low-memory, ScreenCapture is called directly. On low-memory
                // devices TextureUtil.ScreenCapture(false) is used.
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // iOS低端机器白屏问题的临时解决办法
                // 目前已知max6 iOS13 总是可以复现
                // 在新的方案完成后这个问题应该会自动消失
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer
                    && courseProxy.UseWebView)
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else
                {
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        _lastCapture = TextureUtil.ScreenCapture(false);
                    }
                    else
                    {
                        _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                    }
                }

                // 动捕课是画中画模式，截屏需要特殊处理
                if (AppModule.IsInLiveCourse && UIModule.IsSubWindowMode)
                {
                    // In sub-window mode the full-screen texture and the student flag go to
                    // MortonMultiWindowUtils, and the texture it returns replaces _lastCapture.
                    _lastCapture = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(_lastCapture, _appProxy.isStudent);
                }

                _captureScreening = false;
            }
            catch (Exception e)
            {
                // On failure the error is tracked with code 2005 against the current question. The
                // partial texture is destroyed and the flag is cleared, so the guard never stays
                // set after an exception.
                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, 2005, e.ToString(), true);
                Debug.LogErrorFormat("OnClickCaptureScreen exception : {0}", e.ToString());
                if (_lastCapture != null)
                {
                    UnityEngine.Object.Destroy(_lastCapture);
                }
                _lastCapture = null;
                _captureScreening = false;
            }
        }

        #region  网络交互相关

        /// <summary>
        /// 网络交互相关
        /// </summary>
        async FSTask<bool> GetUserDraftCode()
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl))
            {
                if (!_cppCodeCommonInfo.draftUrl.StartsWith("http"))
                {
                    _cppCodeCommonInfo.draftUrl = "https:" + _cppCodeCommonInfo.draftUrl;
                }

            }

            // A null result is treated as "no draft", which switches to the project URL.
            var data = await GetContentFromServer(_cppCodeCommonInfo.draftUrl);
            if (data == null)
            {
                // draftUrl is overwritten with projectUrl, so the later ".zip" test checks the
                // project URL. When there is no project URL, or its fetch also returns null, data
                // becomes an empty array, so decoding yields an empty string rather than failing.
                isNot404DraftUrl = true;
                _cppCodeCommonInfo.draftUrl = _cppCodeCommonInfo.projectUrl;
                if (string.IsNullOrEmpty(_cppCodeCommonInfo.projectUrl))
                {
                    data = Array.Empty<byte>();

                }
                else
                {
                    data = await GetContentFromServer(_cppCodeCommonInfo.projectUrl);
                    if (data == null)
                        data = Array.Empty<byte>();
                }
            }
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt && _cppCodeCommonInfo.draftUrl != null && _cppCodeCommonInfo.draftUrl.EndsWith(".zip"))
            {
                var result = await UnzipFileToDir(data, _cppCodeCommonInfo.draftUrl);
                if (result)
                {
                    // The folder that UnzipFileToDir named from the zip is copied into the
                    // workspace. The page is then given the workspace path with a trailing slash.
                    PythonSoftUtil.CopyDirectory($"{ProjectPath}{skulptZipName}", $"{ProjectPath}{workspace}");


                    CallJsCode("SetResourceDir", workspace + "/");
                    return true;

                }
                else
                {
                    // If the unzip fails, the default Skulpt folder fills the workspace instead.
                    // The method still returns false so the caller knows the user's project was
                    // not used.
                    PythonSoftUtil.CopyDirectory($"{ProjectPath}{defaultskulptZipName}", $"{ProjectPath}{workspace}");
                    CallJsCode("SetResourceDir", workspace + "/");
                    return false;
                }

            }
            else
            {
                userDraftCode = Encoding.UTF8.GetString(data);
                return true;
            }
         }
        public async FSTask<bool> UnzipFileToDir(byte[] data, string fileName)
        {
            // skulptZipName is the zip's name without ".zip", so "proj.zip" becomes "proj". It
            // names the target folder under ProjectPath and is read back by GetUserDraftCode.
            skulptZipName = GetZipName(fileName).Replace(".zip", "");


            // There is no retry limit: the loop repeats for as long as the user chooses retry. A
            // dialog answer of 0 sends IDE_QUIT_FROM_ERR and returns false.
            while (true)
            {
                var isSuccess = global::IL2CppUtility.UnZipProject(data, $"{ProjectPath}{skulptZipName}", false);
                if (!isSuccess)
                {
                    
                    Debug.Log("CppCodeViewController UnzipFileToDir IDE退出 ");
                    var result = await UIModule.MsgBox("解压工程包出错", "项目工程解压失败，是否重试", MsgBoxType.YesNo, "ideLoadErr", null);
                    if (result==0)
                    {
                        this.Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        Debug.Log("CppCodeViewController UnzipFileToDir IDE退出 完成");
                        return false;
                    }
                    else
                    {
                       continue;
                    }
                }
                else
                {
                    return true;
                }


            }


        }


        async FSTask CheckJsCodeUpdate()
        {
            string jsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, CppConstDefine.WebCodeType);
            // This file inside the IDE code folder holds the timestamp of the last installed
            // package.
            string localTimeFilePath = Path.Combine(jsFilePath, localTimeFileName);
            string jsCodeTimestamp = string.Empty;


            byte[] codeData = null;

            // In bundle mode the timestamp comes from a text asset and codeData stays null. A
            // missing asset ends the check with no update.
            if (AppDefines.IsUseBundleWeb)
            {
                global::IL2Log.LogOnline($"从AssetBundle加载->{CppConstDefine.CodeBundleVersionpath}");

                var assetLoader = AssetLoader.StartLoad(CppConstDefine.CodeBundleVersionpath);
                var asset = await assetLoader.WaitForCompletion() as TextAsset;
                if (asset == null)
                {
                    Debug.LogError(CppConstDefine.CodeBundleVersionpath ?? "");
                    return;
                }
                jsCodeTimestamp = Encoding.UTF8.GetString(asset.bytes);
                assetLoader = null;


            }
            else
            {
                // Appending realtimeSinceStartup makes each request URL distinct. The raw bytes
                // are kept so they can be written under BundleResources when an update happens.
                var timeStrData = await GetDataFromServer(
                   CppConstDefine.JsCodeTimestampTxt + "?timestamp=" + Time.realtimeSinceStartup);
                codeData = timeStrData;
                jsCodeTimestamp = Encoding.UTF8.GetString(timeStrData);
            }

            try
            {
                long jsCodeTimeMsec = 0;
                // TryParse leaves 0 when the text is not a number. Since 0 is not greater than any
                // local value of zero or more, an unreadable server timestamp does not trigger the
                // third branch.
                long.TryParse(jsCodeTimestamp, out jsCodeTimeMsec);

                global::IL2Log.LogOnline($"从OSS或者本地加载->{CppConstDefine.CodeBundleVersionpath}");

                //web_6 A文件夹(persistenDataPath下的web_6)不存在
                //需要更新
                if (!Directory.Exists(jsFilePath))
                {
                    Debug.Log($"CppCodeViewController本地没有web代码，所以下载");
                    // Each update branch first writes the fetched timestamp bytes under
                    // BundleResources and then downloads the package stamped with the same
                    // timestamp.
                    global::IL2CppUtility.WriteFileToUnity(codeData, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));

                    await DownloadJsCode(jsCodeTimestamp);
                    Debug.Log($"CppCodeViewController下载web完成");

                }
                //A文件夹(persistenDataPath下的web_6，下同)存在，但是没有对比时间记录文件
                //需要更新
                else if (!File.Exists(localTimeFilePath))
                {
                    Debug.Log($"CppCodeViewController本地没有web的时间对比文件，所以下载{jsFilePath}");

                    global::IL2CppUtility.WriteFileToUnity(codeData, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));
                    await DownloadJsCode(jsCodeTimestamp);
                    Debug.Log($"CppCodeViewController下载web完成");

                }
                else
                {
                    string localTimestamp = File.ReadAllText(localTimeFilePath);
                    long localTimeMsec = -1;
                    // An unreadable local file also parses to 0, because TryParse overwrites the
                    // -1.
                    long.TryParse(localTimestamp, out localTimeMsec);
                    Debug.LogFormat("CppCodeViewController try to read local time from the file {0}{1}", localTimestamp, localTimeMsec);

                    //A文件夹存在，并且有对比时间记录文件
                    //下载服务器端的对比时间记录文件
                    if (jsCodeTimeMsec > localTimeMsec)
                    {
                        Debug.Log("CppCodeViewController本地的时间对比文件没有服务器新，所以下载");
                        global::IL2CppUtility.WriteFileToUnity(codeData, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));
                        await DownloadJsCode(jsCodeTimestamp);
                        Debug.Log($"CppCodeViewController下载web完成");
                    }

                }
            }
            catch (Exception e)
            {
                // Any I/O or download exception is only logged, so the existing local copy stays
                // in use.
                Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", e.ToString());
            }
        }

        async FSTask DownloadJsCode(string timeStr)
        {
            // DownloadJsCode works out the same folder and timestamp file as CheckJsCodeUpdate, so
            // the timestamp it writes is the one the next check reads.
            string jsFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, CppConstDefine.WebCodeType);
            string localTimeFilePath = Path.Combine(jsFilePath, localTimeFileName);

            byte[] codeData = null;


            if (AppDefines.IsUseBundleWeb)
            {
                var assetLoader = AssetLoader.StartLoad(CppConstDefine.CodeBundlePath);
                var asset = await assetLoader.WaitForCompletion() as TextAsset;
                if (asset == null)
                {
                    Debug.LogError(CppConstDefine.CodeBundlePath ?? "");
                    return;
                }
                codeData = asset.bytes;
                assetLoader = null;


            }
            else
            {
                // The timestamp in the query makes the URL change with each package version.
                string downloadUrl = CppConstDefine.JsCodeZipUrl + "?time=" + timeStr;

                codeData = await GetDataFromServer(downloadUrl);
                global::IL2CppUtility.WriteFileToUnity(codeData, Path.Combine("BundleResources", CppConstDefine.CodeBundlePath));
            }

            // On a failed unzip the method returns before the timestamp is written, so the next
            // check still sees the copy as outdated and downloads again.
            if (!global::IL2CppUtility.UnZipProject(codeData, jsFilePath, false))
            {
                Debug.LogError("DownloadJsCode unzip failed");
                return;
            }
            try
            {
                // A failed write is only logged. The missing or old file then causes another
                // download on the next check.
                File.WriteAllText(localTimeFilePath, timeStr);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat(" write text to local file exception {0}", e.ToString());
            }
        }

        async FSTask CleanLoaclIdeCode()
        {
            // CleanLoaclIdeCode deletes the IDE code folder, refetches the package and unzips it,
            // then asks CodeCommonMission to run its own update check when one is set.
            string savedFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, CppConstDefine.WebCodeType);
            byte[] codeData = null;

            try
            {
                if (Directory.Exists(savedFilePath))
                    Directory.Delete(savedFilePath, true);
            }
            catch (Exception e)
            {
                // A failed delete is logged, and the reinstall below still runs.
                global::IL2Log.LogError(e.Message, TAG);
            }

            try
            {
                if (AppDefines.IsUseBundleWeb)
                {
                    var assetLoader = AssetLoader.StartLoad(CppConstDefine.CodeBundlePath);
                    var asset = await assetLoader.WaitForCompletion() as TextAsset;
                    if (asset == null)
                    {
                        Debug.LogError(CppConstDefine.CodeBundlePath ?? "");
                        return;
                    }
                    codeData = asset.bytes;
                    assetLoader = null;


                }
                else
                {
                    // DateTime.Now in the query gives each request a different URL.
                    string url = CppConstDefine.JsCodeZipUrl + "?time=" + System.DateTime.Now.ToString();
                    codeData = await GetDataFromServer(url, null, false);
                    global::IL2CppUtility.WriteFileToUnity(codeData, Path.Combine("BundleResources", CppConstDefine.CodeBundlePath));
                }

                // The unzip result is not checked here; the update check that follows runs either
                // way.
                global::IL2CppUtility.UnZipProject(codeData, savedFilePath, false);

                if (CodeCommonMission != null)
                    await CodeCommonMission.CheckJsCodeUpdate(CppConstDefine.WebCodeType);
            }
            catch (Exception e)
            {
                global::IL2Log.LogError(e.Message, TAG);
            }
        }
        #endregion
    }
}
