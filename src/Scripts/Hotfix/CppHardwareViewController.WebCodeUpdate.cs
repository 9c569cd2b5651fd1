/*
 * Prepares the code view when it opens and keeps a local copy of the web code package current.
 * ViewProcess hooks the per-frame update and marks the current code question as loaded. It reads
 * the editor text, then shows the browser and quick-input bar. Next it opens the mission popup,
 * offers a saved draft or checks the board, and only then announces that the IDE is ready.
 * CheckJsCodeUpdate reads a version timestamp from a bundled asset or the server and compares it
 * with the one stored beside the unpacked code. When an update is needed, DownloadJsCode fetches
 * the zip through GetDataFromServer, unpacks it and records the new timestamp last.
 */
namespace Scripts.Hotfix
{
    using FairyGUI;
    using LitJson;
    using ScratchIDE;
    using System;
    using System.IO;
    using System.Text;
    using UnityEngine;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;
    using VeryFS.Utilities.Async;

    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        public async FSTask ViewProcess()
        {
            // Every call to ViewProcess adds another handler to this shared update event.
            VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;
            _appProxy.CodeIdeType = CodeIDEType.Python;
            _appProxy.Status = AppStatus.InIDE;
            _rootView.scale = Vector2.one;
            var cQuestion = _courseProxy.CurQuestion?.template;
            if (cQuestion is ICodeQuestionTemplate iQuestion)
            {
                iQuestion.LoadFinish = true;
                iQuestion.EnterTime = Time.realtimeSinceStartup;
            }
            // Awaited before the browser, popup or draft steps run, so the starting editor text is
            // captured first.
            _originCodes = await GetEditorString();
            SetAssociateParam();
            _ideBrowser?.SetVisible(true);
            HandleBrowserState(false);
			SetBrowserShowAlpha(true);
            _quickInput.InitOnRegister(_courseStartInfo.CodeTemplates, _isDarkTheme, false, false);
            _quickInput.ReplaceSymbolOrder(CodeCommonQuickInput.cppSymbolChars);

            if (!_isFreeCreation)
            {
                // The mission popup appears when there is no draft to restore, or when editing
                // homework; otherwise the saved draft is offered.
                if(string.IsNullOrEmpty(_courseStartInfo.draftUrl) || _isEditHomework)
                {
                    var miexedTypes = GetMissionData(false);
                    if (miexedTypes != null)
                        Facade.SendNotification("CMD_IMG_TXT_MIXED_POPUP", miexedTypes, I18NEx.Str("TargetTitle2"));
                }
                else
                {
                    ShowLoadDraft();
                }
            }
            else
            {
                CheckBoard();
            }
            VeryFacade.Instance.SendNotification("CMD_IDE_READY");
            // For custom questions, a scene jump first marks the examination finished and reports
            // its end event, then switches scene.
            if (_questionTemplate is Dravilix.Morton3D.Player.CustomQuestionTemplate qtem)
            {
                _courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sid) =>
                 {
                     _courseProxy.CurQuestion.examination.IsFinish = true;
                     _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
                     Jump2Scene(sid);
                 };
                qtem.OnQuestionViewAppear();
            }
        }

        public async FSTask CheckJsCodeUpdate()
        {
            // The unpacked code and its timestamp file both live under persistentDataPath.
            // DownloadJsCode rebuilds the same two paths, so the names must stay in step.
            var webCodeDir = System.IO.Path.Combine(Application.persistentDataPath, CppConstDefine.WebCodeType);
            var jsTimePath = System.IO.Path.Combine(webCodeDir, localTimeFileName);

            //客户端最新的时间文件
            string timeStr = string.Empty;
            byte[] localPyTimeBytes = null;
            // In bundle mode the version text comes from a packaged asset and localPyTimeBytes
            // stays null; otherwise the text is fetched from the server.
            if (AppDefines.IsUseBundleWeb)
            {
                var loader = AssetLoader.StartLoad(CppConstDefine.CodeBundleVersionpath);
                var text = await loader.WaitForCompletion() as TextAsset;
                if (text == null)
                {
                    Debug.LogError(CppConstDefine.CodeBundleVersionpath ?? "");
                    return;
                }
                timeStr = Encoding.UTF8.GetString(text.bytes);
                loader = null;
                text = null;
            }
            else
            {
                //拉最新的版本信息文件
                var JsCodeTimestampTxtUrl = CppConstDefine.JsCodeTimestampTxt + "?timestamp=" + Time.realtimeSinceStartup;
                // The running time in the query gives each request a distinct URL. A null result
                // means the user chose to quit in GetDataFromServer, so no update is tried.
                localPyTimeBytes = await GetDataFromServer(JsCodeTimestampTxtUrl);
                if (localPyTimeBytes == null)
                    return;
                timeStr = Encoding.UTF8.GetString(localPyTimeBytes);
            }
            try
            {
                //服务器最新的时间戳
                long localPyTimeValue = 0;
                // Text that is not a number leaves the server value at 0.
                long.TryParse(timeStr, out localPyTimeValue);
                Debug.LogFormat("CppHardwareViewController try to parse the data jsTime:{0}, serverTime:{1}", timeStr, localPyTimeValue);

                // A missing code directory, or a missing timestamp file below, forces a full
                // download because there is nothing to compare against.
                if (!Directory.Exists(webCodeDir))//客户端没有web代码的情况：
                {
                    Debug.Log("CppHardwareViewController本地没有web代码，所以下载");
                    IL2CppUtility.WriteFileToUnity(localPyTimeBytes, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));
                    await DownloadJsCode(timeStr);
                    Debug.Log("CppHardwareViewController下载web完成");
                    return;
                }
                else
                {
                    if (!File.Exists(jsTimePath))//客户端没有web时间对比文件
                    {
                        Debug.Log("CppHardwareViewController本地没有web的时间对比文件，所以下载" + webCodeDir);
                        IL2CppUtility.WriteFileToUnity(localPyTimeBytes, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));
                        await DownloadJsCode(timeStr);
                        Debug.Log("CppHardwareViewController下载web完成");
                        return;
                    }
                    else//客户端有web时间对比文件
                    {
                        //本地最新的时间戳
                        var localText = File.ReadAllText(jsTimePath);
                        // TryParse overwrites this default and writes 0 when the stored text is
                        // not a number.
                        var localJsTimeValue = -1L;
                        long.TryParse(localText, out localJsTimeValue);
                        Debug.LogFormat("CppHardwareViewController try to read local time from the file {0},{1}", localText, localJsTimeValue);
                        // Only a strictly newer server value downloads. For example, server 120
                        // against local 100 downloads, while 100 against 100 keeps the current
                        // copy.
                        if (localPyTimeValue > localJsTimeValue)
                        {
                            Debug.Log("CppHardwareViewController本地的时间对比文件没有服务器新，所以下载");
                            IL2CppUtility.WriteFileToUnity(localPyTimeBytes, Path.Combine("BundleResources", CppConstDefine.CodeBundleVersionpath));
                            await DownloadJsCode(timeStr);
                            Debug.Log("CppHardwareViewController下载web完成");
                            return;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception here is logged and not rethrown, so the caller goes on with
                // whatever code is already on disk.
                Debug.LogErrorFormat(" CheckJsCodeUpdate exception {0}", e.ToString());
            }

        }

        async FSTask DownloadJsCode(string timeStr)
        {
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "下载IDE文件...", null);
            var webCodeDir = System.IO.Path.Combine(Application.persistentDataPath, CppConstDefine.WebCodeType);
            var jsTimePath = System.IO.Path.Combine(webCodeDir, localTimeFileName);
            byte[] webByte = null;
            if (AppDefines.IsUseBundleWeb)
            {
                var bundleWebLoader = AssetLoader.StartLoad(CppConstDefine.CodeBundlePath);
                var bundleWebText = await bundleWebLoader.WaitForCompletion() as TextAsset;
                if (bundleWebText == null)
                {
                    Debug.LogError(CppConstDefine.CodeBundlePath ?? "");
                    return;
                }
                webByte = bundleWebText.bytes;
                bundleWebLoader = null;
                bundleWebText = null;
            }
            else
            {
                // The timestamp in the query ties the zip request to the version being installed.
                var seraPyZipUrl = CppConstDefine.JsCodeZipUrl + "?time=" + timeStr;
                webByte = await GetDataFromServer(seraPyZipUrl);
                IL2CppUtility.WriteFileToUnity(webByte, Path.Combine("BundleResources", CppConstDefine.CodeBundlePath));
            }
            // On unzip failure the timestamp file is not rewritten, so the next check sees the old
            // or missing value and downloads again.
            if (!IL2CppUtility.UnZipProject(webByte, webCodeDir, false))
            {
                Debug.LogError("DownloadJsCode unzip failed");
                return;
            }
            try
            {
                // Written only after a successful unpack; CheckJsCodeUpdate compares against this
                // file next time.
                System.IO.File.WriteAllText(jsTimePath, timeStr);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat(" write text to local file exception {0}", e.ToString());
            }
        }

        async FSTask<byte[]> GetDataFromServer(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    Debug.Log("CppHardwareViewController GetDataFromServer url is null");
                    return null;
                }
                // Retries until data arrives. After each failure a message box is shown: a result
                // of 0 sends the quit notification and returns null, and any other result tries
                // again.
                while (true)
                {
                    var data = await PythonSoftUtil.DownloadProject(url);
                    if (data != null)
                        return data;
                    Debug.Log(" GetDataFromServer IDE退出 " + url);
                    var r = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.OkOnly, "ideLoadErr");
                    if (r == 0)
                    {
                        Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        Debug.Log("CppHardwareViewController 下载工程包失败 IDE退出");
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", e.Message);
                return null;
            }

        }


    }
}
