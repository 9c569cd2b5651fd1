/*
 * Builds the C++ hardware coding view from a project package and an embedded browser editor.
 * InitProjectData gets the package bytes, either from a local TextAsset in free creation or from a
 * download, and retries through a dialog until bytes arrive or the user gives up. It then unzips
 * them to ProjectPath, applies the package config to the course start info, and mirrors the
 * project into the cache directory. InitWidgets prepares the title bar, connect widget and
 * buttons, waits for the browser page, and loads reg.json and the cached main.cpp that
 * InitProjectData wrote. SetEditorString, GetCodes and SetFontSize talk to the page through
 * EvaluateJavaScript callbacks that set a flag, which the methods poll with FSTask.Delay.
 */
using System;
using System.IO;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using Scripts.Application;
using Dravilix.Morton3D.Player;
using LitJson;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController : ScratchMortonViewController
    {
        /// <summary>
        /// Returns true when the project is ready, or early when a local free-creation course has
        /// no project URL and nothing is loaded. Returns false when the user cancels a retry dialog
        /// or the cache copy throws. Any earlier ProjectPath is deleted first so files from a
        /// previous project never mix with the new unzip.
        /// </summary>
        private async FSTask<bool> InitProjectData()
        {
            if (Directory.Exists(ProjectPath))
            {
                Directory.Delete(ProjectPath, true);
            }

            byte[] projectBytes = null;
            while (true)
            {
                // Only a TextAsset result yields bytes here; any other asset type leaves
                // projectBytes null and leads to the retry dialog below.
                if (_isFreeCreation && _courseStartInfo.isLocal)
                {
                    if (_courseStartInfo.projectUrl != null)
                    {
                        var loader = AssetLoader.StartLoad(_courseStartInfo.projectUrl);
                        var res = await loader.WaitForCompletion();

                        if (res is TextAsset textAsset)
                        {
                            if (textAsset is TextAsset ta)
                                projectBytes = ta.bytes;
                        }

                        loader = null;
                        res = null;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    projectBytes = await DownloadProject(_courseStartInfo.projectUrl);
                }

                if (projectBytes != null)
                {
                    break;
                }
                else
                {
                    // A result of 0 means giving up; any other result loops back and loads again.
                    // Outside free creation the IDE is told to quit, while free creation hides the
                    // window and navigates back.
                    int ret = await UIModule.MsgBox("下载工程包失败...", "文件下载失败，请检查网络正常后重试", MsgBoxType.OkCancel, "ideLoadErr");
                    if (ret == 0)
                    {
                        if (!_isFreeCreation)
                            Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        else
                        {
                            Window.Hide();                            
                            Facade.NavigateBack();
                        }
                        return false;
                    }
                }
            }

            bool unzipResult = false;
            while (true)
            {
                // Each retry unzips the same bytes again, and a cancel here always sends the quit
                // notification whatever the mode.
                unzipResult = UnZipProject(projectBytes, ProjectPath);

                if (unzipResult == false)
                {
                    int ret = await UIModule.MsgBox("解压工程包出错", "项目工程解压失败，是否重试", MsgBoxType.OkCancel, "ideLoadErr");
                    if (ret == 0)
                    {
                        Facade.SendNotification("IDE_QUIT_FROM_ERR");
                        return false;
                    }
                }
                else
                    break;
            }

            if (File.Exists(CachePath + "/isTeacher.txt"))
            {
                int ret = await UIModule.MsgBox("", "是否替换完？");
            }

            // A null config is only logged, and the course start info keeps its previous values,
            // including prefabCode.
            JsonData projectCfg = GetProjectCfg();
            if (projectCfg == null)
            {
                Debug.LogError("Error: projectCfg is null");
            }
            else
            {
                _courseStartInfo.UpdateValue(projectCfg);
                _prefabCode = _courseStartInfo.prefabCode;
            }

            try
            {
                // The cache is created from the project when absent, and rebuilt when a draft URL
                // is set or in free creation. Otherwise an existing cache is kept as it is, so
                // code saved there earlier survives.
                string cachePath = GetCacheDirectoryPath();
                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                    CopyDirectory(ProjectPath, cachePath);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_courseStartInfo.draftUrl) || _isFreeCreation)
                    {
                        Directory.Delete(cachePath, true);
                        CopyDirectory(ProjectPath, cachePath);
                    }
                }

                if (!_isFreeCreation)
                {
                    // Outside free creation, a file at the cache path plus CodeSuffix holds code
                    // that replaces scripts/main.cpp. It is deleted afterwards so the replacement
                    // is applied only once.
                    string fpath = cachePath + CppConstDefine.CodeSuffix;
                    if (File.Exists(fpath))
                    {
                        string codes = File.ReadAllText(fpath);

                        File.WriteAllText(cachePath + "/scripts/main.cpp", codes);
                        File.Delete(fpath);
                        codes = null;
                    }
                    fpath = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any IO failure while copying or moving code ends initialisation with false.
                Debug.LogErrorFormat("InitProjectData CopyDirectory exception {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses the cache and ProjectPath contents prepared by InitProjectData. Readiness is
        /// checked in two stages: the browser's IsLoaded, then the page answering "loaded" to
        /// pageStatus.
        /// </summary>
        private async FSTask InitWidgets()
        {
            _connectWidget = new HardwareConnectWidgetNormal(this, _rootView.GetChild("connectWidget").asCom, 
                _courseStartInfo.matchBoard, _courseStartInfo.minVersion, OnConnectStateChanged, true, true, "cppDownload");

            _openingFile = "";
            _openingFileContent = "";
            _fileTabListData.Clear();

            _titleBar.GetController("freeCreation").SetSelectedPage(_isFreeCreation ? "true" : "false");
            _titleBar.GetController("editHomework").SetSelectedPage(_isEditHomework ? "true" : "false");
            _terminalOutputList.numItems = 0;
            _courseName.text = _isFreeCreation ? "自由创作" : _courseStartInfo.courseName;
            // Free creation or homework shows a submit label, or a resubmit label when the
            // template is a CustomQuestionTemplate that already has a submitted homework. Every
            // other case shows the complete label.
            _btnComplete.title = (_isFreeCreation || _isHomework) ? (_questionTemplate is CustomQuestionTemplate ct && ct.HasAlreadySubmitHomework) ? "再次提交" : "提交" : "完成";
            inputTitle.text = _courseStartInfo.courseName;
            _originFreeCreationTitle = _courseStartInfo.courseName;
            _btnExport.visible = _courseStartInfo.saveFileVisible;
            _btnImport.visible = _courseStartInfo.openFileVisible;
            _titleBar.GetController("keyboardtipsPos").selectedIndex = (_courseStartInfo.openFileVisible ? 1 : 0);
            DownloadButtonEnabled = false;
            // Enabled only for homework, except that free creation and air tests always turn it
            // on.
            CompleteButtonEnabled = _courseStartInfo.isHomework;
            if(_isFreeCreation || AppDefines.IsAirTest)
            {
                CompleteButtonEnabled = true;
            }

            _ideWebviewCom.displayObject.gameObject.SetActive(false);
            float x_cache = _ideWebviewCom.x;
            // The browser is created only once; later calls reuse it. The webview object stays
            // inactive during creation and is reactivated afterwards.
            if (_ideBrowser == null)
            {
                _ideBrowser = EmbeddedBrowser.Create(CodeIDEServer, _ideWebviewCom);

                var launchArgument = AppModule.LaunchArgument as PrepareCourseArgument;
                if (launchArgument != null)
                {
                    _ideBrowser?.OpenBackScrollWheel();
                }
            }

            _ideWebviewCom.displayObject.gameObject.SetActive(true);

            while (_ideBrowser != null && _ideBrowser.IsLoaded == false)
            {
                await FSTask.Delay(100);
            }

            bool loaded = false;
            int loop = 0;
            while (!loaded)
            {
                // The answer arrives through a callback, so a "loaded" reply is usually seen on a
                // later pass of the loop.
                _ideBrowser?.EvaluateJavaScript("pageStatus", (ret) => { if (ret == "loaded") loaded = true; });
                UnityEngine.Debug.Log("EmbeddedBrowser loaded " + loaded + " with loop " + loop);
                if (loaded)
                    break;
                await FSTask.Delay(100);
                loop++;
                // At passes 100 and 150 the IDE URL is reloaded. At pass 200 the Python server is
                // also restarted first if it is not running. With 100 ms per pass, the first
                // reload comes after about 10 s.
                if (loop == 100 || loop == 150 || loop == 200)
                {
                    if (loop == 200)
                    {
                        await FSTask.Delay(200);
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }
                        
                        IL2Log.LogError("强制清除IDE缓存->EmbeddedBrowser loaded", TAG);
                    }                    
                    await FSTask.Delay(100);
                    _ideBrowser?.LoadURL(CodeIDEServer);
                    await FSTask.Delay(200);
                }

                // After the third reload only one more check runs (pass 201), and setup then
                // continues even if the page never confirmed it was loaded.
                if (loop > 200)
                    break;
            }

            RegisterWebFunctions();
            SetBrowserTitle(_ideBrowser, "ide");
            InitBrowserEx(_ideBrowser);

            // The enum is mapped to the radio controller's page names; any value other than Big or
            // Mid maps to "small".
            string fontSize = _fontSize == FontSize.Big ? "big" : _fontSize == FontSize.Mid ? "mid" : "small";
            _fontSizeRadioCtl.SetSelectedPage(fontSize);

            var unit = _appProxy.GetLearningUnit();
            if (unit != null)
            {
                // Heartbeats and the class id are set only when a learning unit exists.
                IMHelper.Instance.SendHeartBeat = true;
                IMHelper.Instance.ClassId = unit.classId;
                await _appProxy.GetOnlineStatus(unit.classId);
            }

            // 读取编程平台API设置
            {
                try
                {
                    // reg.json is read from ProjectPath, the unzipped package, not from the cache.
                    // On failure the error is logged and _regConfig keeps its previous value.
                    string text = File.ReadAllText(ProjectPath + "/reg.json");
                    _regConfig = RegConfig.FromJson(JsonMapper.ToObject(text));
                    text = null;
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("construct regConfig exception {0}", ex.ToString());
                }
            }

            await SetFontSize(_fontSize);
            // main.cpp comes from the cache, which may hold earlier edits. Its content becomes
            // both the last saved code and the default code that SetEditorString later sends as
            // the original value.
            string filePath = GetCacheDirectoryPath() + "/scripts/main.cpp";
            if (File.Exists(filePath))
            {
                FileInfo file = new FileInfo(filePath);
                _lastSaveCodes = await OpenFile(file.FullName);
                defaultCodeFromServer = _lastSaveCodes;
            }
            else
            {
                Debug.LogError("Default main.cpp doesn't exist.");
            }

            await SetTheme(_isDarkTheme, false);

            if (AppDefines.IsTesting && AppDefines.IsAirTest)
            {
                InitAirTestJavaScript(_ideBrowser);
                _ideBrowser?.RegisterFunctionEx("__OnH5Msg", OnH5Msg);
            }
        }

        /// <summary>
        /// The code is Base64 encoded before it is placed inside the JavaScript string literal, so
        /// quotes and line breaks in it cannot break the call. Any exception is logged rather than
        /// thrown.
        /// </summary>
        public async FSTask SetEditorString(string code)
        {
            try
            {
                if (_ideBrowser != null)
                {
                    HotLog.LogTrack(TAG, "SetEditorString codes is : " + code);
                    code = Base64Decoder.Base64Encode(code);
                    bool finish = false;
                    int count = 0;
                    float time = 0;
                    // The default code is sent only until its callback has run once, and only when
                    // the draft cursor option is on and a default exists.
                    if (_courseStartInfo.inputCursorEnableInDraft && !hasSetCursorDefault
                        && !string.IsNullOrEmpty(defaultCodeFromServer))
                    {
                        var encodedDefaultCode = Base64Decoder.Base64Encode(defaultCodeFromServer);
                        _ideBrowser?.EvaluateJavaScript($"SetOriginalValue(\"{encodedDefaultCode}\")", (data) =>
                        {
                            finish = true;
                            hasSetCursorDefault = true;
                        });

                        // time grows by 1 on each 200 ms pass, so this wait ends after at most
                        // five passes, about one second.
                        while (!finish && time < 5f)
                        {
                            await FSTask.Delay(200);
                            time++;
                        }

                        // The flag is reset so the next wait is not satisfied by this earlier
                        // callback.
                        finish = false;
                        encodedDefaultCode = null;
                    }

                    string scriptFuncName = "SetMobileEditorValue";
                    // The break after the wait means the value is sent once per call. The wait
                    // ends on the callback or after about five seconds of 100 ms steps.
                    while (count < 5)
                    {
                        _ideBrowser?.EvaluateJavaScript($"{scriptFuncName}(\"{code}\")", (data) =>
                        {
                            finish = true;
                        });
                        time = 0;
                        count++;
                        while (!finish && time < 5f)
                        {
                            await FSTask.Delay(100);
                            time += 0.1f;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Calls the callback overload of GetCodes and polls every 30 ms. count reaches 5000 after
        /// about 167 passes (about five seconds). Without an answer by then, an empty string is
        /// returned.
        /// </summary>
        public async FSTask<string> GetCodes()
        {
            string ret = "";
            bool received = false;
            GetCodes(x =>
            {
                ret = x;
                received = true;
            });

            int count = 0;
            while (!received && count < 5000)
            {
                count += 30;
                await FSTask.Delay(30);
            }

            return ret;
        }

        /// <summary>
        /// Waits for IsLoaded, sends the matching SetFontSize command, and waits without a limit
        /// for its callback before syncing the radio controller. When the browser is null, or the
        /// value matches no case so cmd stays empty, nothing is sent and the radio is left as it
        /// is.
        /// </summary>
        public async FSTask SetFontSize(FontSize fntSize)
        {
            while (_ideBrowser != null && _ideBrowser.IsLoaded == false)
            {
                await FSTask.Delay(100);
            }

            if(_ideBrowser != null)
            {
                bool applied = false;
                string cmd = "";
                switch (fntSize)
                {
                    case FontSize.Small:
                        cmd = "SetFontSize(\"small\")";
                        break;

                    case FontSize.Mid:
                        cmd = "SetFontSize(\"mid\")";
                        break;

                    case FontSize.Big:
                        cmd = "SetFontSize(\"big\")";
                        break;
                }

                if(!string.IsNullOrEmpty(cmd))
                {
                    _ideBrowser?.EvaluateJavaScript(cmd, (data) => {
                        applied = true;
                    });

                    while (!applied)
                        await FSTask.Delay(50);

                    // The "G" format gives the enum member name, which lowercased must match the
                    // radio controller's page name.
                    _fontSizeRadioCtl.SetSelectedPage(fntSize.ToString("G").ToLowerInvariant());

                }
            }

            return;
        }
    }
}
