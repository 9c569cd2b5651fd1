/*
 * Loads a Python coding project into the IDE view and provides helpers for screenshots, tutorials,
 * empty-submit tracking and the embedded H5 browser. LoadProjectAsync fetches the project data
 * and, outside teacher mode, the user's draft through GetProjectDraft, which either extracts a
 * Skulpt zip into the workspace via UnzipFileToDir or reads the bytes as source text. It then
 * picks the editable data and either opens the Skulpt default file or puts the draft, or the
 * server's default code, into the editor. The load path shares userDraftCode, isNot404DraftUrl,
 * skulptZipName, _lastSaveCodes and _lastSaveZipBytes across these methods, so GetProjectDraft
 * must finish before they are read.
 */
using System;
using System.Text;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        //超时处理
        async FSTask<bool> WaitForConditionOrTimeout(Func<bool> condition, float time, Action callBack)
        {
            // Polls the condition, then waits 300 ms and adds 0.3 to elapsed, so time is in
            // seconds. It returns false as soon as the condition holds and true on timeout, and
            // invokes the callback in both cases. For time 1, checks run at 0, 0.3, 0.6 and 0.9;
            // elapsed then reaches 1.2 and it times out.
            float elapsed = 0;
            float interval = 0.3f;
            while (elapsed < time)
            {
                if (condition())
                {
                    callBack?.Invoke();
                    return false;
                }
                await FSTask.Delay(300);
                elapsed += interval;
            }

            IL2Log.LogError($"方法执行超时->{condition.Method.Name}", TAG);
            callBack?.Invoke();
            return true;
        }

        async FSTask SetOpenState(bool open)
        {
            return;
        }

        async FSTask CheckTutorialAfterModeSwitch()
        {
            // AirTest and offline builds skip the tutorial check.
            if (AppDefines.IsAirTest || AppDefines.IsOfflineVersion)
            {
                return;
            }

            #region 授课模式切换到自学模式，切换的新素材上了新手教程

            UnitItemMoton unitItemMoton = _appProxy.GetLearningUnit();
            // Anything other than a normal unit with tutorialIndex 0 outside a live course falls
            // to the else branch, which resets the index to 0.
            if (unitItemMoton != null
                && unitItemMoton.unitType == UnitTypeDefine.Normal
                && tutorialIndex == 0 && !AppModule.IsInLiveCourse)
            {
                // A positive stored index is reset to 0 with no tutorial shown. Only a stored 0
                // sets the index to 1 and sets the tutorial up.
                tutorialIndex = PlayerPrefs.GetInt(
                    "PythonTutorialIndex", 0);
                if (tutorialIndex > 0)
                {
                    //说明是历史数据
                    tutorialIndex = 0;
                    ShowNeedRestart(false);
                    return;
                }
                else
                {
                    //新数据，需要重新计算
                    tutorialIndex = 1;
                    await CheckTutorialState(true);

                    InitTutorial();
                    UpdateRectSizeAndPos();

                    // Sets the tutorial's step controller to index 0, so it opens on the first
                    // step.
                    Controller stepController = tutorialView.GetChild("tutorial").asCom.GetController("step");
                    stepController.SetSelectedIndex(0);
                    stepController = null;
                }
            }
            else
            {
                //旧数据，不需要检查
                tutorialIndex = 0;

                ShowNeedRestart(false);
            }

            #endregion
        }


        async FSTask TrackEmptySubmitIfUnchanged()
        {
            // An empty submit is reported only when neither the code nor the files changed since
            // loading.
            StopRunAvatar();
            bool isModify = await IsCodeOrFileChanged();
            if (!isModify)
            {
                string draft = "";
                // A missing question, or a template that is not a Python template, leaves draft
                // empty, so the report is labelled "original".
                Dravilix.Morton3D.Player.PythonQuestionTemplate curTemplate = _courseProxy.CurQuestion?.template as Dravilix.Morton3D.Player.PythonQuestionTemplate;
                if (curTemplate != null)
                {
                    draft = curTemplate.DraftUrl;
                }
                _courseProxy.LearningProxy.TrackSubmitEmptyHomework(string.IsNullOrEmpty(draft) ? "original" : "draft", _isHomework ? "homework" : "challenge");
            }
        }

        async FSTask CaptureScreenAsync()
        {
            try
            {
                // Guards against overlapping captures; the flag is cleared on both the success
                // and the failure path.
                if (_captureScreening)
                {
                    return;
                }

                // The flag is set before the end-of-frame wait, so a second call made during that
                // wait returns at once.
                _captureScreening = true;
                //这里切换到下一帧的结尾，处理regular也可以设置摄像机的功能
                await new WaitForEndOfFrame().AsTask();

                Proxies.CourseProxy proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
                // On iOS with a web view, Unity's screenshot is used. Elsewhere, low-memory
                // devices use TextureUtil.ScreenCapture(false) instead.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && proxy.UseWebView)
                {
                    _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else
                {
                    //关掉解释区域后，提升清晰度
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        _lastCapture = TextureUtil.ScreenCapture(false);
                    }
                    else
                    {
                        _lastCapture = ScreenCapture.CaptureScreenshotAsTexture();
                    }
                }

                if (AppModule.IsInLiveCourse && UIModule.IsSubWindowMode)
                {
                    // In a live course in sub-window mode, the captured texture is replaced by one
                    // built from it and the student flag.
                    _lastCapture = MortonMultiWindowUtils.GetMortonScreenCaptureTexture(_lastCapture, _appProxy.isStudent);
                }
                _captureScreening = false;
            }
            catch (Exception e)
            {
                Exception exc = e;
                // On failure, the error is reported against the current question, and any partly
                // assigned texture is destroyed before the field is cleared.
                _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, (int)ErrorCodeType.NotSummary, exc.ToString(), true);
                Debug.LogErrorFormat(
                    "{0} exception : {1}",
                    nameof(CaptureScreenAsync), exc);

                if (_lastCapture != null)
                {
                    UnityEngine.Object.Destroy(_lastCapture);
                }

                _lastCapture = null;
                _captureScreening = false;
            }
        }

        async FSTask LoadProjectAsync(byte[] bytesData)
        {
            CodeTimer.Start("GetProjectData");
            await GetProjectData(bytesData);
            CodeTimer.Stop("GetProjectData");
            // Only non-teacher mode loads a draft. Teacher mode just points the JS environment at
            // the workspace directory.
            if (!_pythonComminInfo.isTeacherMode)
            {
                CodeTimer.Start("GetProjectDraft");
                await GetProjectDraft();
                // A non-empty draft becomes the saved baseline even if it is only whitespace. For
                // a draft of "  ", _lastSaveCodes is "  " while the editor gets
                // defaultCodeFromServer.
                if (!string.IsNullOrEmpty(userDraftCode))
                {
                    _lastSaveCodes = userDraftCode;
                    Debug.Log("在普通模式下，_lastSaveCodes设置为:" + userDraftCode);
                }
                if (string.IsNullOrEmpty(userDraftCode) || string.IsNullOrWhiteSpace(userDraftCode))
                {
                    userDraftCode = defaultCodeFromServer;
                }
                CodeTimer.Stop("GetProjectDraft");
            }
            else
            {
                CallJsCode("SetResourceDir", $"{workspace}/", true);
            }

            // isNot404DraftUrl is true when the draft download returned no data. In that case,
            // edit-homework mode still uses SetEditableData, while other modes fall back to the
            // default editable data.
            if (!string.IsNullOrEmpty(_pythonComminInfo.projectDefaultExtendJson))
            {
                if (isNot404DraftUrl)
                {
                    if (!_isEditHomework)
                    {
                        SetDefaultEditableData();
                    }
                    else
                    {
                        SetEditableData();
                    }
                    IL2Log.LogOnline(
                        $"未拉取到用户的草稿数据->{_pythonComminInfo.draftUrl}", TAG);
                }
                else
                {
                    SetEditableData();
                }
            }

            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // Skulpt IDEs hide the group buttons and open the default file only when one is
                // set.
                groupBtns.visible = false;
                if (_pythonComminInfo.defaultOpenFile != null)
                {
                    await OpenDefaultFile();
                }
            }
            else
            {
                //老素材编程带草稿数据，进来后直接运行
                if (GlobalDefine.IsUseNewLoading)
                {
                    // Under the new loading path the editor update is started without awaiting it;
                    // the old path awaits it before continuing.
                    if (!string.IsNullOrEmpty(userDraftCode) && !string.IsNullOrWhiteSpace(userDraftCode))
                    {
                        SetEditorString(userDraftCode);
                    }
                    else
                    {
                        SetEditorString(defaultCodeFromServer);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(userDraftCode) && !string.IsNullOrWhiteSpace(userDraftCode))
                    {
                        await SetEditorString(userDraftCode);
                    }
                    else
                    {
                        await SetEditorString(defaultCodeFromServer);
                    }
                }

            }


            if (_pythonComminInfo.isTeacherMode)
            {
                // Teacher mode broadcasts the full workspace path so listeners can refresh the
                // directory view.
                Facade.SendNotification("EVT_PYTHON_SOFT_UPDATE_DIR", $"{ProjectPath}{workspace}");
            }
        }

        /// <summary>
        /// Returns true when a draft was loaded, either as an extracted zip or as text. It returns
        /// false when no data came back or unzipping failed.
        /// </summary>
        async FSTask<bool> GetProjectDraft()
        {
            byte[] data = null;

            //使用新的壳子，本地下载
            if (GlobalDefine.IsUseNewLoading)
            {
                // The new loading path downloads through GetDataFromServer; otherwise
                // GetContentFromServer is used.
                data = await GetDataFromServer(_pythonComminInfo.draftUrl, false, true);
            }
            else
            {
                data = await GetContentFromServer(_pythonComminInfo.draftUrl);
            }

            if (data == null)
            {
                isNot404DraftUrl = true;
            }

            if (data != null)
            {
                // Only Skulpt IDEs treat a ".zip" draft URL as an archive; for other IDEs, the
                // same bytes are read as UTF-8 source text.
                if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt && _pythonComminInfo.draftUrl.EndsWith(".zip"))
                {
                    // The raw zip bytes are kept in _lastSaveZipBytes. The extracted folder is
                    // copied into the workspace, and the JS resource directory is set afterwards.
                    _lastSaveZipBytes = data;
                    bool unzipSucc = await UnzipFileToDir(data, _pythonComminInfo.draftUrl);
                    if (!unzipSucc)
                    {
                        //UnzipError
                        UnityEngine.Debug.LogError("解压草稿zip出现错误，用默认的zip覆盖");
                        // On a failed unzip, the default Skulpt folder is copied into the
                        // workspace instead.
                        PythonSoftUtil.CopyDirectory($"{ProjectPath}{defaultskulptZipName}", $"{ProjectPath}{workspace}");
                        CallJsCode("SetResourceDir", $"{workspace}/", true);
                        return false;
                    }
                    PythonSoftUtil.CopyDirectory($"{ProjectPath}{skulptZipName}", $"{ProjectPath}{workspace}");
                    //设置js环境的工作目录
                    CallJsCode("SetResourceDir", $"{workspace}/", true);

                    return true;
                }
                else
                {
                    //当作草稿内容处理
                    userDraftCode = Encoding.UTF8.GetString(data);
                    return true;
                }
            }
            else
            {
                // With no draft data, Skulpt IDEs start from a copy of the default Skulpt folder.
                if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
                {
                    PythonSoftUtil.CopyDirectory($"{ProjectPath}{defaultskulptZipName}", $"{ProjectPath}{workspace}");
                    CallJsCode("SetResourceDir", $"{workspace}/", true);
                }
                return false;
            }
        }

        async FSTask<bool> UnzipFileToDir(byte[] data, string fileName)
        {
            // The folder name is GetZipName's result with every ".zip" removed. Free-creation
            // projects always extract into "empty".
            skulptZipName = GetZipName(fileName).Replace(".zip", "");
            if (_pythonComminInfo.isFreeCreation)
            {
                skulptZipName = "empty";
            }
            while (true)
            {
                // The loop body returns on its first pass, so UnZipProject runs once and its
                // result is returned.
                var res = PythonSoftUtil.UnZipProject(data, $"{ProjectPath}{skulptZipName}", _pythonComminInfo.isFreeCreation);
                return res;
            }
        }

        async FSTask<bool> CreateH5BrowserIfNeeded()
        {
            // The browser is created once; later calls return true without rebuilding it.
            if (_webH5Browser != null)
            {
                return true;
            }

            // _webH5ViewCom is hidden and the view container shown. Without H5 support, the
            // container is hidden again and the call still returns true.
            _webH5ViewCom.visible = false;
            _webH5ViewCom_View.visible = true;

            if (_pythonComminInfo.isSupportH5)
            {
                PythonWebServer.ServerPath = "PythonWeb";
                string url = $"{PythonWebServer.GetHttpUrl()}webview.html";
                // The state stays H5 only while CreateWebIdeCom is awaited and returns to None
                // afterwards.
                createWebBroswrState = CreateWebBroswrState.H5; // 网页inappview环境加载
                EmbeddedBrowser browser = await CreateWebIdeCom(_webH5ViewCom, url);
                _webH5Browser = browser;
                createWebBroswrState = CreateWebBroswrState.None;
                CodeCommonH5DevInfo.ReportDeviceInfo(_webH5Browser);
                SetBrowserTitle(_webH5Browser, "popupH5");
                _webH5Browser?.SetVisible(true);
                // The browser and its container are shrunk to 1×1 after being made visible. The
                // call returns false only if creation produced no browser.
                _webH5Browser?.ReSize(1, 1);
                _webH5ViewCom_View.width = 1;
                _webH5ViewCom_View.height = 1;
                return _webH5Browser != null;
            }
            else
            {
                _webH5ViewCom_View.visible = false;
                return true;
            }
        }
    }
}
