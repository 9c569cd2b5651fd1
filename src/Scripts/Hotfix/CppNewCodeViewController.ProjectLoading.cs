/*
 * Loads a C++ project into the IDE and tears it down again. It fills the editor from the user's
 * draft or the server default, loads the grammar-checking configuration, and moves the running
 * stage in and out of a floating window. InitProject fills the editor. AnalyzeGrammarEx tries a
 * server grammar config first and falls back to InitProjectData if that fails. Both loading paths
 * branch on GlobalDefine.IsUseNewLoading, which decides whether editor and grammar setup are
 * awaited or left to finish on their own. The methods share controller fields such as
 * userDraftCode, defaultCodeFromServer, frontCode, endCode and isSyntaxCheckReady, and OnRemove
 * resets these so the next open starts from empty values.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using SkiaSharp;
using System;
using System.IO.Compression;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Cpp帧同步版IDE(专门处理Cpp问题)
    /// 右侧SCRATCH帧同步页面部分的相关逻辑
    /// </summary>
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        #region 基类属性扩写

        /// <summary>
        /// Polls condition every 0.3 s for up to time seconds. It returns false as soon as the
        /// condition holds and true on timeout, and callBack runs in both cases. Example: with time
        /// = 1.0 the condition is checked at roughly 0, 0.3, 0.6 and 0.9 s; after the fourth delay
        /// changeTime reaches 1.2, the loop ends, and the timeout branch runs.
        /// </summary>
        async FSTask<bool> DelayCancel(Func<bool> condition, float time, Action callBack, string funcName)
        {
            var changeTime = 0.0f;
            var delayTime = 0.3f;
            while (changeTime < time)
            {
                if (condition())
                {
                    callBack?.Invoke();
                    return false;
                }

                // The elapsed time is counted from the fixed step, not measured, so slow frames
                // make the real wait longer than time.
                await FSTask.Delay((int)(delayTime * 1000));
                changeTime += delayTime;
            }

            // The log shows whether the class-exit token was cancelled, which helps tell a timeout
            // during an intentional exit from a real hang.
            IL2Log.LogError($"方法执行超时->是否主动取消-{exitClassTokenSource?.Token.IsCancellationRequested}-" + funcName, TAG);
            callBack?.Invoke();
            return true;
        }

        /// <summary>
        /// This is async void, so callers cannot await the teardown and exceptions escape to the
        /// synchronization context. Everything here runs synchronously, though, so the whole reset
        /// finishes before the first await point would matter.
        /// </summary>
        public override async void OnRemove()
        {
            IL2Log.LogOnline("OnRemove", TAG);
            StopCodeDataPolling();
            SetSubmitBtnSaving(false);
            _courseProxy.UseWebView = false;
            Input.imeCompositionMode = IMECompositionMode.Auto;
            SetBrowserShowAlpha(false);
            errorTranslateCancelToken?.Cancel();
            errorExplainCancelToken?.Cancel();

            // Low-memory iPhones get their render resolution set to 0.75 on leaving the IDE.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(0.75f);
            }
            // Resets the per-session fields to empty or default values so the next InitProject
            // starts without leftover draft, file or timing state.
            webH5WebCaptureCount = 0;
            createWebBroswrState = CreateWebBroswrState.None;
            CommonWebIdeUtil.LastServerPath = CppNewConstDefine.WebCodeType;
            _cppCodeCommonInfo.grammarJsonData = null;
            errorExitMessage = String.Empty;
            isMobilePause = false;
            isNot404DraftUrl = false;
            _jsFileStatus = false;
            _jsValueContent = null;
            isWaitingInput = false;
            isOJCompileIng = false;
            skulptZipName = String.Empty;
            userDraftCode = String.Empty;
            curOpenFileName = String.Empty;
            lastClickRunCodeTime = 0f;
            lastClockStopRunTime = 0f;
            frontCode = String.Empty;
            endCode = String.Empty;
            studentCodeRetract = String.Empty;
            defaultCodeFromServer = "";
            defaultskulptZipName = String.Empty;
            openCodePages.Clear();
            nameAndCodeDic.Clear();
            isSetCoding = false;//PTOS没有运行名词，所以需要加上这段进行重复判断；
            if (gContentCom != null)
            {
                gContentCom.visible = false;
            }
            // These JS calls and StopRun happen before DestroyBrowser further down, while the
            // browser still exists to receive them.
            CallJsCode("ClearErrorLine");
            StopRun(false);
            CallJsCode("ResetIDE");
            // A failure in OnCCExit is caught and logged so the remaining teardown (stage,
            // handlers, browser) still runs.
            if (_cppCodeCommonInfo.ptoSUseCCMode)
            {
                try
                {
                    OnCCExit();
                }
                catch (Exception e)
                {
                    Exception exception = e;
                    IL2Log.LogError("OnCCExit->" + exception.Message, TAG);
                }
            }

            // StageView is nulled after disposal; ShowWindowedMode returns early when StageView is
            // null.
            StageView?.Dispose();
            StageView = null;
            if (CPPNewErrorInfo != null)
            {
                CPPNewErrorInfo.isTranslateIng = false;
            }

            _appProxy.CodeIdeType = CodeIDEType.None;
            _appProxy.Status = AppStatus.InClass;
            _commonQuickInput?.OnRemove();
            // Removes the popup and update handlers so this removed controller no longer receives
            // callbacks.
            UIPopup.OnPopupShow -= HandlePopupShow;
            AppModule.onUpdate -= OnUpdate;
            if (GlobalDefine.isRemoveLoading)
            {
                CommonWebIdeUtil.Instance.RemoveParentUnDestroy(CommonWebIdeUtil.newCppBroswerImg);
            }

            DestroyBrowser();
            CodeCommonErrorInfo = null;
            //异常退出后影响后续上课；
            AirTestEntry airTestEntry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            // Unhooks the AirTestEntry browser-creation handler and closes its browsers; according
            // to the comment above, leftover state here affects later classes after an abnormal
            // exit.
            if (airTestEntry != null)
            {
                Browser.onAnyBrowserCreated -= airTestEntry.OnAnyBrowserCreated;
                airTestEntry?.CloseBrowsers();
            }

            UIUtil.isNewCppIDE = false;
        }

        #endregion

        /// <summary>
        /// The window state is recorded only when a stage exists. The stage moves into the windowed
        /// container only when opening while code is running; any other call docks it back into
        /// gContentCom.
        /// </summary>
        async FSTask ShowWindowedMode(bool isOpen)
        {
            if (StageView != null)
            {
                // RunInWindowState is written before attaching, so it reflects the request even if
                // attaching below throws.
                _cppCodeCommonInfo.RunInWindowState = isOpen ? CodeCommonInfo.runInWindowState.Open : CodeCommonInfo.runInWindowState.None;
            }
            else
            {
                return;
            }

            try
            {
                if (isOpen && _isRunning)
                {
                    // Attaching to the windowed container, then enabling its "mask" child as the
                    // clip mask, keeps the stage inside the window's bounds.
                    StageView.AttachTo(gWindowedContentCom, true);
                    gWindowedContentCom.sortingOrder = 100;
                    var mask = gWindowedContentCom.GetChild("mask");
                    gWindowedContentCom.mask = mask.displayObject;
                    mask.visible = true;
                    // Web-view capture is started under the key "WindowedScratch", and the close
                    // branch ends it with the same key.
                    await UIUtil.BeginCaptureWebView("WindowedScratch", true, true);
                    _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_stage_window_show");
                }
                else
                {
                    // EndCaptureWebView is called even when no capture was started (for example,
                    // when opening while not running).
                    UIUtil.EndCaptureWebView("WindowedScratch");
                    var mask = gWindowedContentCom.GetChild("mask");
                    gWindowedContentCom.mask = null;
                    mask.visible = false;
                    StageView.AttachTo(gContentCom, true);
                    gContentCom.sortingOrder = 100;
                    _courseProxy.LearningProxy
                        .TrackIdeStageCommonNoParams("learning_class_stage_window_close");
                }
            }
            catch (Exception e)
            {
                Exception exception = e;
                Debug.LogError(exception);
            }
            finally
            {
                // Visibility follows isOpen while running, even when attaching threw, so the window
                // can be visible with the stage still docked elsewhere.
                windowedStage.visible = isOpen && _isRunning;
                gWindowedContentCom.visible = isOpen && _isRunning;
            }
        }

        /// <summary>
        /// 加载 JS的功能文件
        /// </summary>
        async FSTask InitProject(byte[] bytesData)
        {
            // 获取老师的js的语法校验的规则文件
            CodeTimer.Start("Cpp GetProjectData");
            // Project data is loaded first. The draft and editable-region steps below read fields
            // it fills, such as defaultCodeFromServer and projectDefaultExtendJson.
            await GetProjectData(bytesData);
            CodeTimer.Stop("Cpp GetProjectData");
            // 判断是否为老师判断，如果为老师判断需要针对数据进行判断
            if (!_cppCodeCommonInfo.isTeacherMode)
            {
                // 获取用户草稿
                CodeTimer.Start("Cpp GetProjectDraft");
                // Drafts are loaded only outside teacher mode; in teacher mode userDraftCode keeps
                // whatever value it already had.
                await LoadDraftCode();
                if (!string.IsNullOrEmpty(userDraftCode))
                {
                    // _lastSaveCodes is set only from a real draft, before the fallback below, so
                    // the server default never counts as the last saved code.
                    _lastSaveCodes = userDraftCode;
                    Debug.Log("在普通模式下，_lastSaveCodes设置为:" + userDraftCode);
                }

                if (string.IsNullOrEmpty(userDraftCode) || string.IsNullOrWhiteSpace(userDraftCode))
                {
                    // A blank or whitespace-only draft is replaced by the server's default code.
                    userDraftCode = defaultCodeFromServer;
                }
                CodeTimer.Stop("Cpp GetProjectDraft");
            }

            //判断是否存在 _cppCodeCommonInfo.projectDefaultExtendJson，
            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                // The editable-region setup runs only when the project carries extend JSON, and
                // short delays come before and after it.
                await FSTask.Delay(10);
                IL2Log.LogOnline("SetEditableData->"+_cppCodeCommonInfo.projectDefaultExtendJson,TAG);
                // 设置可编辑区域
                if (isNot404DraftUrl)
                {
                    // With isNot404DraftUrl set, non-homework sessions get the default editable
                    // data and homework sessions keep SetEditableData. Otherwise SetEditableData
                    // always runs.
                    if (!this._isEditHomework)
                    {
                        //精简模式下，无草稿的数据下
                        SetDefaultEditableData();
                    }
                    else
                    {
                        //作业模式下，无草稿的数据下, 不需要处理，而是保持原样，到时候只提交原始数据
                        //1.编辑框不变化
                        //2. 后台提交代码数据不变化
                        SetEditableData();
                    }
                    IL2Log.LogOnline("未拉取到用户的草稿数据->" + _cppCodeCommonInfo.draftUrl, TAG);
                }
                else
                {
                    SetEditableData();
                }
                await FSTask.Delay(20);
            }

            //申请编辑框数据，如果为空设置默认的主文件的js

            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt &&
                string.IsNullOrEmpty(userDraftCode))
            {
                // Skulpt projects with no draft hide the group buttons and open defaultOpenFile
                // from the workspace instead of filling the editor with a string.
                groupBtns.visible = false;
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.defaultOpenFile))
                {
                    await OpenFile($"{ProjectPath}{workspace}/{_cppCodeCommonInfo.defaultOpenFile}");
                }
            }
            else
            {
                CodeTimer.Start("Cpp SetEditorString");
                // Under the new loading flow SetEditorString is started without being awaited, so
                // the timer below measures only the call, not the editor update.
                if (GlobalDefine.IsUseNewLoading)
                {
                    if (!string.IsNullOrEmpty(userDraftCode) &&
                        !string.IsNullOrWhiteSpace(userDraftCode))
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
                    if (!string.IsNullOrEmpty(userDraftCode) &&
                        !string.IsNullOrWhiteSpace(userDraftCode))
                    {
                        await SetEditorString(userDraftCode);
                    }
                    else
                    {
                        await SetEditorString(defaultCodeFromServer);
                    }
                }
                CodeTimer.Stop("Cpp SetEditorString");

            }
        }

        /// <summary>
        /// Returns true at once when there is no grammar URL. Otherwise it tries the server grammar
        /// config, and on failure returns the result of the older InitProjectData path.
        /// </summary>
        async FSTask<bool> AnalyzeGrammarEx()
        {
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl))
            {
                return true;
            }

            // isSyntaxCheckReady is cleared first and set true only when the server config loads;
            // on the fallback path it stays false here.
            isSyntaxCheckReady = false;
            bool isSuccess = false;
            CodeTimer.Start("新判题逻辑时间");
            isSuccess = await InitGrammarConfigByServer();
            CodeTimer.Stop("新判题逻辑时间");
            if (!isSuccess)
            {
                UnityEngine.Debug.Log("下载判题的json失败，此处开始走老的逻辑来解析");
                CodeTimer.Start("老判题逻辑时间");
                // InitProjectData is called with no bytes, so outside teacher mode it downloads
                // the grammar file from grammarJudgementUrl.
                var result = await InitProjectData();
                CodeTimer.Stop("老判题逻辑时间");
                return result;
            }
            else
            {
                UnityEngine.Debug.Log("成功读取判题的json并解析");
                //将服务器下载到的判题的文件通知给前台使用；
                isSyntaxCheckReady = true;
            }

            return true;
        }

        /// <summary>
        /// 此处设置解析数据
        /// </summary>
        /// <param name="bytesData"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async FSTask<bool> InitProjectData(byte[] bytesData = null, string filePath = "")
        {
            byte[] json = null;
            // Returns true when no grammar URL is set and no teacher bytes are given. It returns
            // false when the download yields null, on any exception, and when the awaited
            // InitGrammarConfig fails.
            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl))
                IL2Log.LogOnline("语法判定文件路径->" + _cppCodeCommonInfo.grammarJudgementUrl, TAG);
            //处理老师清空后存储的数据
            if (bytesData != null && _cppCodeCommonInfo.isTeacherMode)
            {
                // Teacher mode uses the supplied bytes directly and skips the download, even
                // without a grammar URL.
                json = bytesData;
            }
            else
            {
                if (string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl))
                {
                    return true;
                }
                //1. 处理语法分析的json文件专用
                CodeTimer.Start("Cpp GetDataFromServer grammarJudgement file");
                json = await GetDataFromServer(_cppCodeCommonInfo.grammarJudgementUrl);
                CodeTimer.Stop("Cpp GetDataFromServer grammarJudgement file");
                bytesData = json;
            }

            if (json == null)
            {
                return false;
            }

            // H5 support is first inferred from the grammar file's text containing
            // "walnut_webview.createIframe(", after BOM-aware decoding.
            _cppCodeCommonInfo.isSupportH5 = IL2CppUtility
                .IsContaintsTargetStr(IL2CppUtility.GetEncodingBOMStr(json), "walnut_webview.createIframe(");

            bool isModalWaitShown = false;
            try
            {
                //2. webView逻辑
                _cppCodeCommonInfo.InitRegConfigFromJSFile();
                // In teacher mode the grammar URL is replaced by filePath, and a modal wait is
                // shown; isModalWaitShown ensures only a shown wait is closed on the error paths.
                if (_cppCodeCommonInfo.isTeacherMode)
                {
                    _cppCodeCommonInfo.grammarJudgementUrl = filePath;
                    UIModule.ShowModalWait();
                    isModalWaitShown = true;
                }

                if (GlobalDefine.IsUseNewLoading)
                {
                    // The new loading flow starts grammar init with the OnGrammarConfigInited
                    // callback and returns true without waiting, so success here does not mean the
                    // config is ready.
                    isSyntaxCheckReady = false;
                    InitGrammarConfig(_ideBrowser, _cppCodeCommonInfo.grammarJudgementUrl, bytesData, OnGrammarConfigInited);
                    if (_cppCodeCommonInfo.isTeacherMode)
                    {
                        UIModule.CloseModalWait();
                    }
                    return true;
                }
                else
                {
                    #region ----语法配置表存储和初始化

                    CodeTimer.Start("Cpp InitGrammarConfig");
                    var bRet = await InitGrammarConfig(_ideBrowser, _cppCodeCommonInfo.grammarJudgementUrl, bytesData);
                    CodeTimer.Stop("Cpp InitGrammarConfig");
                    // A failed awaited init closes any modal wait before returning false.
                    if (!bRet)
                    {
                        if (isModalWaitShown)
                        {
                            UIModule.CloseModalWait();
                        }
                        return false;
                    }

                    #endregion

                    // Null or empty front and end code become "", so strCode is just their
                    // concatenation, and is empty when both are missing.
                    string strPos = string.IsNullOrEmpty(frontCode) ? "" : frontCode;
                    string endPos = string.IsNullOrEmpty(endCode) ? "" : endCode;
                    string strCode = strPos + endPos;
                    if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt ||
                        _cppCodeCommonInfo.ideType == PythonSoftIdeType.PtoS)
                    {
                        if (!string.IsNullOrEmpty(strCode))
                        {
                            // For Skulpt and PtoS projects with front or end code, that code's
                            // content overrides the H5 flag derived from the grammar file.
                            _cppCodeCommonInfo.isSupportH5 =
                                IL2CppUtility.IsContaintsTargetStr(strCode, "walnut_webview.createIframe(");
                            // Only teacher mode acts on the flag here: it checks the web H5 view
                            // when supported and hides _webH5ViewCom_View otherwise.
                            if (_cppCodeCommonInfo.isTeacherMode)
                            {
                                if (_cppCodeCommonInfo.isSupportH5)
                                {
                                    bool isFind = await CheckWebH5();
                                    await FSTask.Delay(20);
                                }
                                else
                                {
                                    _webH5ViewCom_View.visible = false;
                                }
                            }
                        }
                    }

                    //清空临时变量
                    strPos = null;
                    endPos = null;
                    strCode = null;
                    if (_cppCodeCommonInfo.isTeacherMode)
                    {
                        UIModule.CloseModalWait();
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and any modal wait is closed, then execution falls
                // through to the final return false.
                Exception exception = e;
                Debug.LogErrorFormat("CppCodeView->InitProjectData->Exception  {0}",
                    exception);
                if (isModalWaitShown)
                {
                    UIModule.CloseModalWait();
                }
            }

            json = null;
            return false;
        }
    }
}
