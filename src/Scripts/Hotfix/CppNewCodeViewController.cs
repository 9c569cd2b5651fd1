using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Best.WebSockets;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using LitJson;
using Newtonsoft.Json;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;


namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private const string logTag = "[WSClient] [CPP CC] ";

        /// <summary>The string table's section of the common texts.</summary>
        private const string StringCommon = "StringCommon";

        /// <summary>Shows a short message to the pupil (a toast).</summary>
        private void ShowToast(string text)
        {
            ToastUtil.Info(text);
        }

        private bool _isCCDebugMode = false;
        private bool _isInCCDebugBreak = false;

        #region debug主逻辑

        public Controller ccTaskAreaDebugModeController;
        public Controller ccVarAreaDebugModeController;
        public CCDebugVarsContent ccDebugVarsContent;
        private ScratchViewState lastState;
        private CppCloudCompilationDef.DebuggerData currentDebuggerData = null;

        public static bool _jsFileStatus = false;

        public const float JS_FILE_SET_TIMEOUT = 60f;
        public const float JS_VALUE_READ_TIMEOUT = 8f;
        private CppJsCCExJudging cppExJudging;
        public const string splitChar = "[^|^]";
        public const char translateSplitChar = '§';
        public const int MAX_ERROR_COUNT = 3;
        public const string TRANSLATE_ING = "\n <marker color='#FFD8D8'>翻译中... </marker>";
        public const string TRANSLATE_ING_NOENTER = " <marker color='#FFD8D8'>翻译中... </marker>";
        public const string TRANSLATE_ING_COMPLETE = " <marker color='#FFD8D8'>翻译已生成</marker>";
        public const string TRANSLATE_TIMEOUT = "<marker color='#FFD8D8'>翻译获取失败，请检查网络...</marker>";
        public const string ERROR_EXPLAIN_ING = "<marker color='#FFD8D8'>错误解释生成中... </marker>";
        public const string IDE_WEB_ERROR = "Cannot read property 'editor' of null";
        private const float runCodeDelayTime = 0.15f;
        private GComponent gWindowedContentCom;
        private GComponent windowedStage;
        public CancellationTokenSource errorTranslateCancelToken;
        public CancellationTokenSource errorExplainCancelToken;
        private const string TAG = "CppNewCodeViewController";
        // Save and commit state of the current attempt.
        private int _preStartSaveCodeTaskId;
        private bool isCommitStarting;
        private bool isAutoSaveRunLoopStart;
        // The last error reported by the IDE page, tracked once when the question is left.
        private string lastErrorData;
        private string lastErr_Message;
        private string lastErr_ExceptionMessage;
        private bool activelyTrackError;
        private const string BrowserDisplayName = "#browser#";
        private const string WEBVIEW_CHANGEFONT_CONTEXT = "WEBVIEW_CHANGEFONT_CONTEXT";
        private const string WEBVIEW_SHOWHINT_CONTEXT = "WEBVIEW_SHOWHINT_CONTEXT";
        private const string WEBVIEW_UPLOAD_CONTEXT = "WEBVIEW_UPLOAD_CONTEXT";
        protected ICodeIdeMediator _codeCommonMediator;
        protected GComponent _rootView;
        public EmbeddedBrowser _ideBrowser;
        protected EmbeddedBrowser _webH5Browser;
        protected EmbeddedBrowser _mobileBrowserVirturalRun;
        protected Action<string> setIframeDomInfoDelegate;
        private GImage _ideWebviewCom;
        private GImage _ideViewComSource;
        private GImage _webH5ViewCom;
        protected GComponent _webH5ViewCom_View;
        public bool _isVirtualCarUIShow;
        public GComponent gContentCom;
        private GComponent tutorialView;
        private GGraph _mask;
        protected CppNewCodeCommonQuickInput _commonQuickInput;
        private float m_check_keyoard_hight_time;
        private Dictionary<UIPopup, bool> popupCaches;
        private TouchScreenKeyboard _keyboard;
        public GComponent taskArea;
        public GComponent taskTitleBar;
        public GComponent taskMissionWebView;
        public GComponent taskImitationWebView;
        public GComponent taskScratch;
        public GComponent taskAddMonitorBox;
        public GTextInput MonitorInput;
        public Controller AddMonitorQuickCtrl;
        public GComponent taskVarView;
        protected GButton tipsBtn;
        public GTextField courseTitleTxt;
        public GComponent diffculty;
        protected GTextInput inputMonitor;
        public GComponent codeArea;
        public GComponent codeEditor;
        public GComponent codeTerminal;
        public GComponent codeTitleBar;
        public GButton headBarBtn;
        public GButton scratchFoldBtn;
        public CPPNewCommonInfo _cppCodeCommonInfo;
        private float nextWheelTime;
        private string _lastSaveCodes;
        private string _originCodes;
        private string skulptZipName;
        public string defaultCodeFromServer;
        protected bool hasSetCursorDefault;
        private string defaultskulptZipName;
        private string userDraftCode;
        protected string curRunAllCodeStr;
        protected string curRunStudentCodeStr;
        private string curOpenFileName;
        public float ideCreateWebScaleWidth;
        private CppNewCodeCommonTerminal _cppNewCodeCommonTerminal;
        private bool _isRetryingSnapshotAnswer;
        public CancellationTokenSource exitClassTokenSource;

        protected void TryCommitCurrentQuestionAnswer(AnswerBuildParam.Builder builder, bool consumeBuilder = true,
            bool force = false)
        {
            if (builder == null)
            {
                IL2Log.Log("<color=#ff0000>[46013] Builder为空，不提交！</color>", TAG);
                return;
            }
            if (!force && (builder.IsRight == -1 || builder.SaveType == -1 || !builder.EventTypeUpdated))
            {
                return;
            }

            // 如果Url未知，不提交
            if (!force && string.IsNullOrEmpty(builder.ProjectUrl) && string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                return;
            }

            try
            {
                if (consumeBuilder && !string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    ConsumeAnswerParamBuilder(builder);
                }
                builder.SetRunTimes(this.runClickTimes);

                var asbParam = builder.Build(_cppCodeCommonInfo);
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    asbParam.ProjectUrl = OssHelper.LastOssURL + "?uploading=true";
                }

                var answer = BuildAnswer(asbParam);

                answer.IsCompleted = string.IsNullOrEmpty(builder.ProjectUrl) == false;

                CommitAnswer(answer, asbParam);
            }
            catch (Exception e)
            {
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name,
                        2007, e.ToString(), true);
                }

                SendLiveCourseSavingStatus(LiveCourseMorton.LiveCourseIDESaveStatus.Failed);

                IL2Log.LogError("<color=#ff0000>[46013] 提交当前问题答案时发生错误：" + e.Message + "</color>", TAG);
            }
        }

        private IQuestionAnswer BuildAnswer(
            string projectUrl,
            string captureUrl,
            int saveType,
            int runTimes,
            int isRight,
            string errorInfo,
            string projectExtendJson,
            string projectExtendJsonMD5,
            int blockCnt,
            CPPNewCommonInfo cppNewCommonInfo)
        {
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                new JsonData()
                {
                    ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                    ["url"] = projectUrl,
                    ["save_type"] = saveType,
                    ["challange"] = GetChallengeName(),
                    ["errorInfo"] = errorInfo,
                    ["projectExtendJson"] = projectExtendJson,
                    ["projectExtendJsonMD5"] = projectExtendJsonMD5
                }, 0));

            return new CppNewQuestionAnswer(
                _isHomework,
                projectUrl,
                webH5SnapshotUrl,
                captureUrl,
                runTimes,
                _cppCodeCommonInfo.courseName,
                _cppCodeCommonInfo.ideType,
                isRight,
                errorInfo,
                projectExtendJson,
                projectExtendJsonMD5,
                blockCnt,
                cppNewCommonInfo);
        }

        private IQuestionAnswer BuildAnswer(AnswerBuildParam param)
        {
            var answer = this.AnswerBuider(param.ProjectUrl
                , param.CaptureUrl
                , param.SaveType
                , param.RunTimes
                , param.IsRight
                , param.ErrorInfo
                , param.projectExtendJson
                , param.projectExtendJsonMD5
                , param.BlockCnt
                , param.codeCommonInfo as CPPNewCommonInfo
            );
            return answer;
        }

        private void CommitAnswer(IQuestionAnswer answer, AnswerBuildParam asbParam)
        {
            _courseProxy.CurQuestion?.CommitAnswer( answer, asbParam.CommitEventType);
        }

        private void ConsumeAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Contains(builder))
            {
                _answerParamBuilders.Remove(builder);
            }
        }

        private void TryFillLastSavedDraftUrl()
        {
            var builder = QueryCachedCommitAnswerParamBuilder(false);
            if (builder != null && string.IsNullOrWhiteSpace(builder?.ProjectUrl))
            {
                builder?.SetProjectUrl(!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl) ?
                    _cppCodeCommonInfo.draftUrl : OssHelper.LastOssURL);
            }
        }

        public AnswerBuildParam.Builder QueryCachedCommitAnswerParamBuilder(bool autoNew = true)
        {
            if (_answerParamBuilders.Count > 0)
            {
                Debug.Log($"[46013] 查询当前缓存Builder数量：[{_answerParamBuilders.Count}]");

                var builder = _answerParamBuilders[0];
                return builder;
            }

            if (autoNew)
            {
                var builder = AnswerBuildParam.Builder.NewBuilder();
                CacheCommitAnswerParamBuilder(builder);
                return builder;
            }

            return null;
        }

        private void CacheCommitAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            _answerParamBuilders.Insert(0, builder);
        }

        protected void ClearCachedAnswerParamBuilder()
        {
            _answerParamBuilders.Clear();
        }

        private int GetIsRightStatus(bool isPass)
        {
            // 通过调试模式编写代码，通过后u3d测评中isright传值2
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                return isPass ? 1 : 0;
            }

            if (isDebugMode)
            {
                return isPass ? 2 : 0;
            }

            return isPass ? 1 : 0;
        }

        public override async FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            IsInCloud = _cppCodeCommonInfo.isInCloudCode;

            IL2Log.Log($"<color=#007431><b>[46013] 进入错误提交答案逻辑！</b></color>", TAG);

            if (captureData == null)
            {
                isCommitStarting = false;
                SetCommitBtnLight();
                IL2Log.Log("<color=#ff0000> [46013]  截图数据为空提交失败！ </color>", TAG);
                return;
            }

            var builder = QueryCachedCommitAnswerParamBuilder(false);
            if (string.IsNullOrEmpty(builder?.ProjectUrl))
            {
                const string pngFileName = "savedtoOss-draft.png";
                var filePath = Path.Combine(WSFileDir, pngFileName);
                if (!File.Exists(filePath))
                {
                    try
                    {
                        File.WriteAllBytes(filePath, captureData);
                        Log(
                            $"<color=#007431><b>[46013] AutoSave draftplay截图写入成功, path: {filePath}!</b></color>");
                    }
                    catch (Exception e)
                    {
                        Log(
                            $"<color=#ff0000>[46013] AutoSave draftplay截图写入失败, Exception: {e.ToString()} </color>");
                    }
                }
            }

            #region 错误提交

            var captureUrl = "";
            if (retryTimes >= 3)
            {
                IL2Log.Log("<color=#ff0000> [46013]  重试次数已达到上限不再重试，继续提交！ </color>", TAG);
            }
            else
            {
                try
                {
#if UNITY_WEBGL
                    captureUrl = await HttpHelper.PostRequest(
                        "https://uploads.example/file/uploadAppimg/",
                        captureData);
#else
                    // The picture goes up through the app's OSS helper, which fetches its own
                    // upload token for the user.
                    captureUrl = await OssAPI.Instance.UploadToOss(_appProxy.UserId, captureData, "png",
                        null, null);
#endif
                }
                catch (Exception e)
                {
                    IL2Log.Log($"<color=#ff0000>[46013] 截图上传错误，Exception{e.ToString()}</color>", TAG);
                    retryTimes++;
                    await TryBuildAnswer(captureData, retryTimes);
                    return;
                }
            }

            if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null && !string.IsNullOrEmpty(lastErrorData))
            {
                var data = new JsonData
                {
                    ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                    ["questionId"] = _courseProxy.CurQuestion.id,
                };

                data["questionType"] = _courseProxy.CurQuestion.TrackQuestionType;
                data["url"] = captureUrl;
                if (_appProxy.GetLearningSubjectId() == SubjectsDefine.CPP && !_isHomework)
                {
                    data.Merge(JsonConvert.DeserializeObject<JsonData>(lastErrorData));
                }

                if (_appProxy.GetLearningSubjectId() != SubjectsDefine.CPP || _isHomework)
                {
                    data.Merge(new JsonData
                    {
                        ["messages"] = $"{lastErr_Message}",
                        ["query"] = $"{lastErr_ExceptionMessage}",
                        ["cpu"] = $"{SystemInfo.processorType}",
                        ["memory"] = $"{SystemInfo.systemMemorySize}",
                        ["type"] = $"{SystemInfo.deviceType}",
                        ["deviceName"] = SystemInfo.deviceName,
                        ["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier,
                        ["platform"] = "WSPlayServer",
                        ["errorKind"] = activelyTrackError ? 1 : 0
                    });
                }

                IL2Log.Log($"<color=#ff0000>[46013] </color>当前保存的最近一次error/debug数据: errorData" + data.ToJson());

                activelyTrackError = false;

                VeryFS.Framework.App.AppContext.Get<TrackManager>().Track(TrackType.Error, data, true);
            }

            #endregion
        }

        public async FSTask<AnswerBuildParam.Builder> ForcePrepareSnapshotAnswer(
            EventBuilder.EventType eventType = EventBuilder.EventType.AutoSave)
        {
            // ideBrowser == null 兜底，防止上下课状态为开始时IDE未被初始化导致的非主动提交错误答案
            if (IdeBrowser == null)
            {
                IL2Log.Log($"<color=#ff0000>[46013] 阿福没有准备好提交错误答案  ！！IdeBrowser == null  </color>", TAG);
                return null;
            }

            InAutoCaptureModel = _courseProxy.CurQuestion != null;

            Log($"<color=#007431><b>[46013] ” 自动提交 “准备提交答案...  </b></color>" +
                        $"Is Quiz Mode[{InAutoCaptureModel}] eventType[{eventType}]");

            if ((_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ ||
                 _cppCodeCommonInfo.ideType == PythonSoftIdeType.TASK) && errorTranslateCancelToken != null &&
                !errorTranslateCancelToken.IsCancellationRequested)
                errorTranslateCancelToken.Cancel();
            TryFillLastSavedDraftUrl();
            var builder = QueryCachedCommitAnswerParamBuilder();
            // 保存类型处理
            var saveType = builder.SaveType;
            if (saveType == -1)
            {
                builder.SetSaveType(eventType == EventBuilder.EventType.AutoSave
                    ? AnswerSaveType.AutoSaved
                    : AnswerSaveType.UserSaved);
                saveType = builder.SaveType;
            }

            // 代码保存
            try
            {
                Log(
                    $"<color=#007431><b>[46013] “ " + (eventType == EventBuilder.EventType.AutoSave ? "自动" : "主动") +
                            "提交 ” 正在保存Codes...</b></color>");
                CorrectionCode();
                if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.TASK)
                {
                    _currentCodes = await GenBlockCode();
                    _originCodes = curRunStudentCodeStr;
                    _lastSaveCodes = GetRunModelCode(_currentCodes);
                }
                else
                {
                    _lastSaveCodes = GetRunModelCode(_currentCodes);
                    _originCodes = GetFinalCodes();
                    if (_cppCodeCommonInfo.isTemplateCode && !string.IsNullOrWhiteSpace(_cppCodeCommonInfo.templateCode))
                    {
                        _originCodes = _cppCodeCommonInfo.templateCode + "\r\n" +
                                               _originCodes.Replace("\r\n", "\n").Replace("\n", "\r\n");
                    }
                }

                if (eventType == EventBuilder.EventType.UserSave)
                {
                    TutorialUtility.SaveCodeToServer(_draftKey, _originCodes);
                }
            }
            catch (Exception e)
            {
                _lastSaveCodes = "未知异常";
                _originCodes = "未知异常";
                Log(
                    $"<color=#ff0000>[46013] 保存Codes时发生错误！Exception:{e.ToString()} </color>");
            }

            var ideBrowserCaptureData = await GetIDEWebTexture();
            await TryBuildAnswer(ideBrowserCaptureData);
            var saveTaskId = _preStartSaveCodeTaskId;

            isAutoSaveRunLoopStart = false;

            // 提交记录
            try
            {
                if (!string.IsNullOrEmpty(webH5SnapshotUrl))
                {
                    Log($"<color=#007431><b>[46013] 正在上传Web浏览器截图: isQuiz: true ，webH5SnapshotUrl: {webH5SnapshotUrl}. Url: {builder.ProjectUrl}</b></color>");
                    builder.SetCaptureUrl(webH5SnapshotUrl);
                }

                var codeStr = await GetPackageCodes(saveType, _lastSaveCodes);
                if (string.IsNullOrEmpty(codeStr))
                {
                    IL2Log.LogError("unexpect error, codeStr is empty.");
                    codeStr = "";
                }
                var curBlockCount = GetCurBlockCount(_cppCodeCommonInfo.ideType);
                var url = builder.ProjectUrl;
                var md5 = builder.ProjectMD5;

                RunCodes rs = new RunCodes();
                if (curRunAllCodeStr == null)
                {
                    Log("curRunAllCodeStr is null", true);
                    Log("curRunStudentCodeStr is" + curRunStudentCodeStr, true);
                    Log("curOpenFileName is" + curOpenFileName, true);
                    rs.srcstr = curRunStudentCodeStr;
                    rs.outstr = curOpenFileName;
                }
                else
                {
                    rs.srcstr = curRunAllCodeStr;
                    rs.outstr = curOpenFileName;
                }

                if (rs.srcstr == "" || rs.srcstr == null)
                {
                    IL2Log.LogError("rs.srcstr is empty:" + curOpenFileName);
                    rs.srcstr = GetCodeFromMemByFileName(curOpenFileName);
                    Debug.Log("after rs get rs.srcstr" + rs.srcstr);
                }

                var jsonStr = JsonConvert.SerializeObject(rs, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
#if UNITY_EDITOR
                GUIUtility.systemCopyBuffer = jsonStr;
#endif
                Log($"cpp_360 json is" + jsonStr, true);
                string cppJsonString = "";

                IsInCloud = _cppCodeCommonInfo.isInCloudCode;

                if (_cppCodeCommonInfo.isRemoteCCSDKCheck)
                {
                    cppJsonString = CalclRemoteCode();
                    IL2Log.Log("isRemoteCCSDKCheck, cppJsonString is:" + cppJsonString);
                }
                else if (IsInCloud && _cppCodeCommonInfo.isInCloudCode)
                {
                    cppJsonString = await CallJsCodeForResult("window.character_checker", jsonStr);
                    IL2Log.Log("CallJsCode, cppJsonString is:" + cppJsonString);
                }
                else
                {
                    if (cppExJudging == null)
                    {
                        cppExJudging = new CppJsCCExJudging(isLocalMode, this._appProxy, PrintToTerminal, StopRunJudging, CppNewExJudgingPassAciton, PrintError2TerminalAfterJudgingFaild);
                    }
                    cppExJudging.InitJsCCExJudging();
                    cppExJudging.WaitFinish(false);
                    cppExJudging.DoChecking(rs.outstr, rs.srcstr, CppCheckerCombinePackage.NewEXCppInputPackages,
                        logFun: (s) => { Debug.Log("cppjsjudging 本地判断系统内部数据日志 logFun:" + s); });
                    cppJsonString = cppExJudging.GetJsonResult(false);
                }

                CppCheckerCombinePackage cppJsJudgeResult =
                    CppCheckerCombinePackage.NewFromJsonDataString(cppJsonString);
                int cppJsJudgeValue = -2;
                if (cppJsJudgeResult != null)
                {
                    cppJsJudgeValue = cppJsJudgeResult.TotalResult;
                }

                Log("cppJsJudgeResult is:" + JsonConvert.SerializeObject(cppJsJudgeResult));
                Log($"curRunAllCodeStr:{curRunAllCodeStr} ****curRunStudentCodeStr:{curRunStudentCodeStr} ****curOpenFileName:{curOpenFileName}" +
                    $"**** jsonStr{jsonStr} ****cppJsJudgeValue:{cppJsJudgeValue}");
                LogToWebPage($"drag system do check  .. ...drag system do check  .. ");
                // 构造答题信息
                var asbParam = AnswerBuildParam.NewBuilderFrom(builder)
                    .SetProjectUrl(url)
                    .SetProjectMd5(md5)
                    .SetExtendJson(cppJsonString)
                    .SetExMD5(HttpHelper.CalculateMD5Hash(cppJsonString))
                    .SetIsRight(GetIsRightStatus(cppJsJudgeValue == 1))
                    .SetBlockCount(curBlockCount)
                    .Build(_cppCodeCommonInfo);
                var answer = BuildAnswer(asbParam);
                answer.IsCompleted = true;
                CommitAnswer(answer, asbParam);
                Log($"提交JS错误答案！ CppJsJudgeValue = {cppJsJudgeValue}, " +
                            $"url = {url}, savetype = {saveType}, isright = {cppJsJudgeValue == 1}, " +
                            $"EX = {cppJsJudgeValue}");

                // 提交成功后通知老师端跳转到下一个答案
                if (InAutoCaptureModel)
                {
                    Facade.SendNotification("EVT_TEACHER_DISPLAY_STUDENT_CODE", answer);
                }
            }
            catch (Exception e)
            {
                bool netConnect = CheckNetworkConnect();
                LogToWebPage("当前网线联通状态：" + netConnect);

                if (netConnect)
                {
                    StackTrace st = new StackTrace(true);
                    var layer = st.FrameCount;
                    var msg = "layer:" + layer + "," + e.ToString();

                    printEmergencySnapshotLog("CodeCheckerIDE", "exception", msg);
                    LogToWebPage("CodeCheckerIDE 异常捕获0：" + e.ToString());
                    LogToWebPage("CodeCheckerIDE 异常捕获1：" + e.Message);
                    LogToWebPage("CodeCheckerIDE 异常捕获2：" + e.Source);
                    LogToWebPage("CodeCheckerIDE 异常捕获3：" + e.TargetSite);
                    LogToWebPage("CodeCheckerIDE 异常捕获4：" + e.InnerException);
                }

                builder.CommitForcely(AnswerSaveType.UserSaved);

                if (saveTaskId == _preStartSaveCodeTaskId && !_isRetryingSnapshotAnswer)
                {
                    Log($"提交执行错误答案, codes:{_lastSaveCodes}");
                    _isRetryingSnapshotAnswer = true;
                    try
                    {
                        await ForcePrepareSnapshotAnswer();
                    }
                    finally
                    {
                        _isRetryingSnapshotAnswer = false;
                    }
                }
                else
                {
                    Log($"执行代码错误，但代码已修改（{saveTaskId}!={_preStartSaveCodeTaskId}），结束。");
                }
            }

            isCommitStarting = false;
            SetCommitBtnLight();

            return builder;
        }

        #endregion

        public static WSClient wsClient { get; private set; }

        private string _sessionKey;

        private string sessionKey
        {
            get => _sessionKey;
            set
            {
                if (_sessionKey == value) return;
                CustomLogCC("刷新 sessionKey: ", (_sessionKey ?? "null") + " -> " + (value ?? "null"));
                _sessionKey = value;
            }
        }

        private string lastRunMsgKey;
        private bool isGbdMode;
        private string ccCode;
        private FSTimer wsReconectedTimer;
        private FSTimer wsTaskWaitTimer;
        private JsonData wsReconnectCachedMsg;

        private bool isInTask => isInCCQuiz && (sessionKey != null || lastRunMsgKey != null);

        private bool isLocalMode
        {
            get => AppDefines.IsTesting && (string.IsNullOrEmpty(_appProxy.AccessToken) || _appProxy.UserId == 0);
        }

        private bool enableLocalCC
        {
            get => CppCloudCompilationDef.useLocalWs && !_cppCodeCommonInfo.isEnableDebugMode; // 调试模式暂不支持本地化
        }

        private string wsServerUrl
        {
            get => (enableLocalCC && LocalCCManager.Instance.isLocalCCReady)
                ? CppCloudCompilationDef.wsCppLocalUrl
                : CppCloudCompilationDef.wsCppCloudUrl;
        }

        private bool isLoaclWsConnected => wsClient != null && wsClient.serverUrl == CppCloudCompilationDef.wsCppLocalUrl;

        public async FSTask ChangeCCWsServer(bool isLocal, bool showHint = true, bool isAutoSwitch = false,int errCode = -1)
        {
            if (!isLocalMode)
            {
                DestroyCCWsClient();
                return;
            }

            var context = isLocal ? "本地编译" : "云编译";
            if (!showHint && isAutoSwitch)
            {
                CCWsTrackServerChange(isLocal, isAutoSwitch, errCode);
            }
            else
            {
                if (isLocal && !LocalCCManager.Instance.isLocalServiceValid)
                {
                    var ret = await ShowMsgBox("提示", "该设备没有找到本地编译服务！", MsgBoxType.MsgBox);
                    return;
                }

                var ret2 = await ShowMsgBox("切换编译服务", $"是否切换编译服务到 {context}? 切换时将断开连接，已经生成的程序无法使用", MsgBoxType.YesNo);
                if (ret2 == 0) return;
            }

            await CreateCCWsConnect();
            CppCloudCompilationDef.useLocalWs = isLocal;

            if (showHint)
            {
                var ret3 = await ShowMsgBox("提示", $"已切换到 {context}，连接中...", MsgBoxType.MsgBox);
            }

            _cppNewCodeCommonTerminal.UpdateCCTypeController(!_cppCodeCommonInfo.isEnableDebugMode);
        }

        private void CCWsTrackServerChange(bool isLocal, bool isAutoSwitch = false, int errCode = 0)
        {
            var properties = _appProxy.BuildCommonTrackProperties(true);
            var reason = isAutoSwitch ? errCode > 0 ? "auto_error" : "normal" : "manual_switch";
            properties.Add("trackpoint", reason);
            properties.Add("context_service", isLocal ? "local" : "cloud");
            properties.Add("errCode", errCode.ToString());

            SensorsDataAPI.Track("u3d_cpp_localcompile_service", properties);
            CustomLogCC("切换编译服务", $"切换到 {(isLocal?"本地编译":"云编译")} reason: {reason}. errCode: {errCode}");
        }


        private void UpdateCCWs()
        {
            UpdateCCWsHeartBeat();
            ReconnectingWSWhenPlayCodeUpdate();
        }

        /// <summary>
        /// 心跳上报的同时，在断开重连时都可以使用
        /// </summary>
        private void UpdateCCWsHeartBeat()
        {
            if (lastHeartBeatTime < 0.1f)
            {
                lastHeartBeatTime = Time.realtimeSinceStartup;
                return;
            }
            if (Time.realtimeSinceStartup - lastHeartBeatTime < heartBeatInterval) return;

            lastHeartBeatTime = Time.realtimeSinceStartup;
                
            if (wsClient == null) return;
            if (UnityEngine.Application.internetReachability != NetworkReachability.NotReachable &&
                wsClient.isOpen)
            {
                SendCCWsHeartbeat();
            }
            else if (!isWsReconnectingOnPlay)
            {
                CustomLogCC("连接异常", "心跳检测，尝试重连...");
                wsClient.TryReconnect(WebSocketStatusCodes.Reserved, isInCCQuiz);
            }
        }

        private FSTimer wsReconnectOnPlayTimer;

        private void ReconnectingWSWhenPlayCodeUpdate()
        {
            if (!isWsReconnectingOnPlay || wsReconnectOnPlayTimer != null || wsClient == null) return;
            if (!isInCCQuiz)
            {
                StopWsReconnectingOnPlayCode(true, false, true);
                return;
            }

            // 重连等待，5s后检查连接结果
            if (!wsClient.isOpen) wsClient.TryReconnect(WebSocketStatusCodes.Reserved, isInCCQuiz);
            wsReconnectOnPlayTimer = FSTimer.Create(5000, async isCancle =>
            {
                if (isCancle) return;
                if (wsClient.isOpen)
                {
                    StopWsReconnectingOnPlayCode(true, false, false);
                    return;
                }

                reconnectedTimes++;
                if (reconnectedTimes < maxReconnectedTimes)
                {
                    var result = await ShowCCMsgBoxWithWebCapture("MsgBoxStyle6.Common", string.Empty, "服务器连接失败\n请重试",
                        "重试", "取消",MsgBoxType.YesNo);
                    wsReconnectOnPlayTimer = null;
                    if (result == 0)
                        StopWsReconnectingOnPlayCode(true, true, true);
                }
                else
                {
                    StopWsReconnectingOnPlayCode(false, true, true);
                    reconnectedTimes = maxReconnectedTimes - 1;
                    await ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "服务器连接失败", "无法连接到编译服务器",
                        "联系老师", "", MsgBoxType.MsgBox);
                    if (!isLocalMode)
                    {
                        Facade.SendNotification("EVT_IM_SHOW_CHAT_VIEW");
                    }
                }
            });
        }
        
        private void CloseCCWs()
        {
            ClearCCWs();
            wsClient?.Close("Client Close");
        }

        private async FSTask OnCCWsError(int errCode)
        {
            if (isInTask)
            {
                CCSetIDEWebRunStatus(false, true);

                var errMsg = "代码执行出错，请重试。。。";
                if (errCode == 1001) errMsg = "连接失败，请切换到本地服务";
                else if (errCode == 1002) errMsg = "调试消息过多，请检查代码循环";
                SetTerminalRunState(TerminalRunState.None, new CPPNewErrorInfo { errorInfo = errMsg }, false, false);
            }

            if (errCode == 1001 || errCode == 1002 || errCode == 1003)
            {
                if (errCode == 1003 && isInTask) SetTerminalRunState(TerminalRunState.Failed, null);
                ClearCCWs();
                DestroyCCWsClient();
            }
        }

        private void ClearCCWs()
        {
            wsClient?.ClearWsData();
            lastHeartBeatTime = -1;
            ClearCCTaskData();
        }

        private void ClearCCTaskData()
        {
            seqId = 0;
            sessionKey = null;
            lastRunMsgKey = null;
            isGbdMode = false;
            CCClearTaksOOTTimer();
        }

        private void OnCCWsConnect(bool isReconnect)
        {
            SendCCWsAuth();
        }

        private void OnCCWsDisconnected(WebSocketStatusCodes code, string msg)
        {
            CustomLogCC("断开连接", msg, null, 1);
            if (enableLocalCC)
            {
                CCForceChangeToCloud(_isRunning, false, 1003);
            }
            else if (isInTask) StartWsReconnectingOnPlayCode(null);
            else wsClient?.TryReconnect(code, false);
        }

        private async void OnCCWsMsgCacheOverFlow()
        {
            if (isInTask)
            {
                CCSetIDEWebRunStatus(false, true);
                ClearCCWs();
                DestroyCCWsClient();
                CreateCCWsConnect();
                await ShowCCMsgBoxWithWebCapture("MsgBoxStyle7.Common", "程序异常", "输出内容过多或无限循环\n请检查代码后重试！",
                    "确认", "", MsgBoxType.MsgBox);
            }
            else OnCCWsError(1002);
        }

        public static void DestroyCCWsClient()
        {
            if (wsClient == null) return;
            wsClient.DestroyWSClient();
            wsClient = null;
        }

        public async void OnCCEnter()
        {
            CustomLogCC("OnCCEnter",
                $"start. useLocalCC: {CppCloudCompilationDef.useLocalWs}. enableLocalCC: {enableLocalCC}");
            isInCCQuiz = true;
            reconnectedTimes = 0;
            lastHeartBeatTime = -1;
            
            OnCCDebugEnter();

            if (_cppCodeCommonInfo.submitPass && !_cppCodeCommonInfo.isHomework)
            {
                _cppNewCodeCommonTerminal.SetCommitBtnGray(true);
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_submitshow", "");
            }
            else
            {
                _cppNewCodeCommonTerminal.SetCommitBtnGray(false); // 高亮
            }

            _cppNewCodeCommonTerminal.SetCCNetStatus(CppNewCodeCommonTerminal.CCNetState.None, false);
            _cppNewCodeCommonTerminal.UpdateCCTypeController(!_cppCodeCommonInfo.isEnableDebugMode);

            if (wsClient != null && wsClient.serverUrl != wsServerUrl )
            {
                DestroyCCWsClient();
                CCWsTrackServerChange(enableLocalCC, true, -2);
            }

            await CreateCCWsConnect();

            if (LocalCCManager.Instance.isLocalServiceValid)
            {
                var property = _appProxy.BuildCommonTrackProperties(true);
                property.Add("trackpoint", "auto_first");
                property.Add("context_service", enableLocalCC ? "local" : "cloud");
                SensorsDataAPI.Track("u3d_cpp_localcompile_service", property);
            }

            CustomLogCC("OnCCEnter", "end");
        }

        public void OnCCExit()
        {
            CustomLogCC("OnCCExit", "start");
            ccCode = string.Empty;
            isInCCQuiz = false;
            frontCodeLines = -1;
            endCodeLines = -1;

            ClearCCTaskData();
            OnCCDebugExit();
            StopWsReconnectingOnPlayCode(true, true, true);

            wsReconectedTimer?.Cancel();
            wsReconectedTimer = null;

            if (isLocalMode)
            {
                DestroyCCWsClient();
            }

            CustomLogCC("OnCCExit", "end");
        }

        public void SendInputCC(string input)
        {
            isWaitingInput = false;
            CallJsCode(IdeBrowser, "window.ToggleWaitCinStatus", "false");
            SetCCDebugContinueEnable(true);
            SendCCWsInput(input);
        }

        public void RunCodeCC(string code)
        {
            StopCommitBtnAnim();
            CallJsCode(IdeBrowser, "window.ToggleWaitCinStatus", "false");
            if (isCCDebugMode)
            {
                SendCCWsDebugRunCode(curRunStudentCodeStr.Replace("\r\n", "\n"));
            }
            else if (_cppCodeCommonInfo.errorTranslateType == ErrorTranslateType.REGEX_TRANSLATION)
            {
                SendCCWsRunCode(code);
            }
            else
            {
                ccCode = code;
                SednCCWsCompileCode(curRunStudentCodeStr.Replace("\r\n", "\n"));
            }
        }

        public void StopRunCC()
        {
            StopCodeCC();
            OnCCDebugTaskStop();
            CallJsCode(IdeBrowser, "window.ToggleWaitCinStatus", "false");
            CppNewCodeCommonTerminal.OnCCCodeStatusChange(false);
            ClearCCTaskData();
        }


        #region Send Msg..

        private string GenCCWsMsgId() => $"c:{wsClient?.userId ?? 0L}:{TimeUtil.GetTimestampMillisecond()}";

        private JsonData GenCCWsCommonHeader() => new JsonData()
        {
            ["version"] = "1.0.0",
            ["businessId"] = 1
        };

        private JsonData GenCCWsMsg(string msgType, JsonData body, JsonData header = null)
        {
            var msg = new JsonData();
            msg["type"] = msgType;
            msg["header"] = header ?? GenCCWsCommonHeader();
            msg["msgId"] = GenCCWsMsgId();
            if (body != null) msg["body"] = body;
            return msg;
        }

        private void SendCCWsAuth()
        {
            var header = new JsonData();
            header["version"] = "1.0.0";
            header["userId"] = wsClient.userId;
            header["role"] = _appProxy.isStudent ? 1 : 2;
            header["tenantId"] = 1;
            header["platform"] = ResourceModule.PlatformName;
            header["deviceId"] = SystemInfo.deviceUniqueIdentifier;

            var body = new JsonData();
            body["token"] = wsClient.token;
            if (!string.IsNullOrEmpty(wsClient.sessionId)) body["sessionId"] = wsClient.sessionId;

            var msg = GenCCWsMsg("auth", body, header);
            wsClient.SendMsg(msg, true, false);
        }

        private void SendCCWsRecover()
        {
            var body = new JsonData();
            body["lastSeqId"] = seqId;
            var msg = GenCCWsMsg("recover", body);

            wsClient.SendMsg(msg, true, true);
        }

        private void SendCCWsHeartbeat()
        {
            var body = new JsonData();
            body["ts"] = TimeUtil.GetTimestampMillisecond();
            body["seqId"] = seqId;
            var msg = GenCCWsMsg("heartbeat", body);

            wsClient.SendMsg(msg, false,true);
        }

        private void SendCCWsTaskAck(long curSeqId)
        {
            if (curSeqId == 0 || curSeqId <= seqId) return;

            seqId = curSeqId;
            // 正在重连时会发recover消息，没必要发ack
            if (wsClient.isReconnecting) return;

            var body = new JsonData();
            body["seqId"] = seqId;
            var msg = GenCCWsMsg("ack", body);
            wsClient.SendMsg(msg, true, true);
        }

        private async void SendCCWsRunCode(string code)
        {
            if (code.Contains("int __main__()"))
            {
                code = code.Replace("int main()", "int __userMain__()").Replace("int __main__()", "int main()");
            }

            if (code.Contains("dravilix_reflect.h"))
            {
                code = CppCloudCompilationUtils.ProcessCppCode(code);
            }


            // use dravilix::dravilixCout to replace std::cout if needed.
            bool hasStdCout = Regex.IsMatch(curRunStudentCodeStr, @"\bstd\s*::\s*cout(?!\w)")
                              && Regex.IsMatch(code, @"^\s*#define\s+cout\s+dravilix::dravilixCout\b", RegexOptions.Multiline);
            if (hasStdCout)
            {
                code = Regex.Replace(code, @"\bstd\s*::\s*cout(?!\w)", "cout");
            }
            
            bool hasStdCin = Regex.IsMatch(curRunStudentCodeStr, @"\bstd\s*::\s*cin(?!\w)")
                              && Regex.IsMatch(code, @"^\s*#define\s+cin\s+dravilix::dravilixCin\b", RegexOptions.Multiline);
            if (hasStdCin)
            {
                code = Regex.Replace(code, @"\bstd\s*::\s*cin(?!\w)", "cin");
            }
            
            
            isGbdMode = HasValidFuncCall(code, "dravilix", CppCloudCompilationDef.gbdGetFuncVarParttern);
            CustomLogCC($"RunCode use gbdmode: {isGbdMode}", code);

            var fileList = new JsonData();
            fileList.Add(new JsonData { ["fileName"] = "main.cpp", ["content"] = code });

            if (!string.IsNullOrEmpty(sessionKey) || !string.IsNullOrEmpty(lastRunMsgKey))
            {
                CustomLogCC("RunCode", "已有任务正在执行! key: " + sessionKey + ", waitKey: " + lastRunMsgKey, null, 2);
                await ShowCCMsgBoxWithWebCapture("提示", $"已有代码正在执行！", MsgBoxType.MsgBox);
                return;
            }

            SetTerminalRunState(TerminalRunState.None, null, false, false); // 强行解除调试中。。。

            var body = new JsonData
            {
                ["event"] = "code_run",
                ["content"] = new JsonData
                {
                    ["codeFiles"] = fileList,
                    ["language"] = 7,
                    ["runType"] = isGbdMode ? 2 : 1,
                    ["compileOLevel"] = _cppCodeCommonInfo.isO2CompileEnable ? 2 : 0
                }
            };

            if (isGbdMode)
            {
                var autoBreakpoints = new JsonData();
                autoBreakpoints.Add($"dravilix::{CppCloudCompilationDef.gbdGetFuncVarParttern}");
                body["content"]["autoBreakpoints"] = autoBreakpoints;
            }

            SendCCWsRunCodeCore(body);
        }

        private void SendCCWsRunCodeCore(JsonData body)
        {
            var msg = GenCCWsMsg("message", body);
            lastRunMsgKey = msg.ReadString("msgId", "");
            sessionKey = null;
            bool isSend = wsClient.SendMsg(msg, false, true);
            if (isSend)
            {
                CustomLogCC("执行代码", msg.ToJson());
                CCSetIDEWebRunStatus(true, false);
                SetTerminalRunState(TerminalRunState.Wait, null, false,false);
                CCStartTaskOutOfTimeCheck();
            }
            else
            {
                StartWsReconnectingOnPlayCode(msg);
            }
        }

        #endregion

        /// <summary>Writes a line to the log under this controller's tag; to the online log when asked.</summary>
        private void Log(string message, bool online = false)
        {
            if (online)
            {
                IL2Log.LogOnline(message, TAG);
            }
            else
            {
                IL2Log.Log(message, TAG);
            }
        }

        /// <summary>Writes a line to the online log, the one read back from the web pages.</summary>
        private void LogToWebPage(string message)
        {
            IL2Log.LogOnline(message, TAG);
        }

        /// <summary>Writes an error snapshot: where it happened, what kind, and the message.</summary>
        private void printEmergencySnapshotLog(string source, string kind, string message)
        {
            IL2Log.LogError($"[{source}][{kind}] {message}", TAG);
        }
    }
}
