/*
 * Controls the C++ code IDE screen: it wires the screen's views and buttons, keeps a pending
 * answer builder, uploads snapshots and code, and commits answers to the current question.
 * Clicking run clears the cache and, outside free creation, creates a fresh builder with save type
 * 1 and the AutoSave event. Stop marks that builder with IsRight 2 and commits it, and
 * TryBuildAnswer or ForcePrepareSnapshotAnswer upload the project, set its URL and commit. The
 * builder list `_answerParamBuilders` is shared by all of these paths and is expected to hold at
 * most one entry. Commits go through `TryCommitCurrentQuestionAnswer`, whose gates decide whether
 * anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using FairyGUI;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private const float JS_FILE_SET_TIMEOUT = 20f;

        /// <summary>
        /// Hides the network wait shown while the project is fetched from the server (the modal
        /// wait that running a preview shows), once the code is loaded or loading has failed.
        /// </summary>
        private void HideNetLoader()
        {
            UIModule.CloseModalWait();
        }

        /// <summary>Whether the question is an online-judge (OJ) question.</summary>
        private bool IsOJ()
        {
            return _cppCodeCommonInfo != null && _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ;
        }
        private const float JS_VALUE_READ_TIMEOUT = 10f;
        private const string H5DisplayRuleByDelay = "BY_DELAY";
        private const string H5DisplayRuleByErrorCount = "BY_ERROR_COUNT";
        private const string H5DisplayRuleByDelayErrorCount = "BY_DELAY_ERROR_COUNT";
        private FairyGUI.GComponent _btnJinNang;
        private bool _h5ButtonShown;
        private bool _h5ErrorCountShowScheduled;
        private string _h5EntryAudioUrl;
        private CppJsCCExJudging cppExJudging;
        private FairyGUI.GTextField tempOJInputfieldSizeCaluculate;
        private FairyGUI.GComponent _ojRunOutputCom;
        private Controller _ojRunStateContrl;
        private FairyGUI.GTextField _ojHeaderText;
        private FairyGUI.GList _ojOutputList;
        private FairyGUI.GComponent _OjCommitResult;
        private FairyGUI.GList _sampleRunList;
        private FairyGUI.GList _sampleItemList;
        private CPPErrorInfo currentCppErrorInfo;
        private FairyGUI.GComboBox ojInputSampelGbox;
        private int _codeErrorCount;
        private FairyGUI.GComponent gWindowedContentCom;
        private FairyGUI.GComponent windowedStage;

        private float maxTurtleWidth = 0;
        private bool _pendingFinishQuestion = false;
        private bool isReseting = false, isJsVerifyIng = false, _jsFileStatus = false;
        private string _jsValueContent = null;
        private bool isOJCompileIng = false;
        private string[] outputMsgList = null;
        private bool isOJInputfieldMouseRollOut = false;
        private float lastKeyboardHeight = 0, m_check_keyoard_hight_time;
        private bool lastKeyboard = false;
        private Rect keyboardHideRect = Rect.zero;
        public float lastOjClickTime = 0;
        public float clickInternal = 3.5f;
        private const string TAG = "CppCodeViewController";
        public const string IDE_WEB_ERROR = "Cannot read property 'editor' of null";
        /// <summary>
        /// Its eleven parameters have the same types and order as the private `BuildAnswer`
        /// overload that builds a `CppQuestionAnswer`, so that method can be assigned here.
        /// `BuildAnswer(AnswerBuildParam)` invokes it. While it is null that call throws inside the
        /// commit's try block, and the catch branch reports a failed save.
        /// </summary>
        protected Func<string, string, int,int, int, string, string, string, int, CPPCommonInfo, int, IQuestionAnswer> AnswerBuider = null;

        private bool isFullWebLoaded = false, isShowKeyboard = false;
        public bool _isIdeFocus = false;
        public string RunCodeBlockName = "normal";
        private int _runTimes = 0;
        private bool pcLockEnglishNotice = false;
        private string runErrorUuid = "";
        private bool isSyntaxCheckReady = true;

        /// <summary>
        /// Pending answer builders. The list is meant to hold at most one entry. Cache inserts at
        /// index 0, and Query returns index 0, logging an error when more than one is present.
        /// Consume removes a committed builder, and ClearCachedAnswerParamBuilder empties the list
        /// before each run.
        /// </summary>
        private readonly List<AnswerBuildParam.Builder> _answerParamBuilders = new List<AnswerBuildParam.Builder>();

        public bool scratchIdeIsReady = false;
        private bool _isIdeRegisterReady = false;

        /// <summary>
        /// Turns a builder into an answer and commits it. Without `force`, it sends nothing unless
        /// IsRight and SaveType are both set (not -1), the event type was updated, and a project
        /// URL exists either on the builder or in OssHelper.LastOssURL. `consumeBuilder` only takes
        /// the builder out of the cache when it already has its own project URL. A builder still
        /// waiting for its upload therefore stays cached and can be committed again later with the
        /// final URL.
        /// </summary>
        private void TryCommitCurrentQuestionAnswer(AnswerBuildParam.Builder builder, bool consumeBuilder = true, bool force = false)
        {
            if (builder == null)
            {
                IL2Log.Log($"<color=#ff0000>[46013] Builder为空，不提交！</color>", TAG); return;
            }

            // Example: a builder with IsRight 1 but SaveType still -1 returns here unless `force`
            // is true, and it stays in the cache for a later attempt.
            if (!force && (!(builder.IsRight != -1 && builder.SaveType != -1) || !builder.EventTypeUpdated)) return;
            IL2Log.LogOnline($"提交学情\n<color=#ff0000>[46013][IsRight:{builder.IsRight}]\n" +
                             $"[ErrorInfo:{builder.GetErrorInfo}] \n rojectUrl:{builder.ProjectUrl}]</color>", TAG);
            if (!force && string.IsNullOrEmpty(builder.ProjectUrl) && string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                return;
            }
            try
            {
                if (consumeBuilder && !string.IsNullOrEmpty(builder.ProjectUrl))
                    ConsumeAnswerParamBuilder(builder);

                // The run count is stamped on every commit from `runClickTimes`, not taken from
                // when the builder was created.
                builder.SetRunTimes(runClickTimes);
                var param = builder.Build(cppCommonInfo);
                // With no uploaded project yet, the last OSS URL is used with "?uploading=true"
                // appended. For example, a last URL U becomes "U?uploading=true".
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    param.ProjectUrl = OssHelper.LastOssURL + "?uploading=true";
                }
                var answer = BuildAnswer(param);
                // The answer is marked complete only when the builder carries its own project URL.
                // The fallback URL above yields an incomplete answer.
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    answer.IsCompleted = false;

                }
                else
                {
                    answer.IsCompleted = true;
                }
                CommitAnswer(answer, param);
            }
            catch (Exception e)
            {
                // Errors are tracked with code 2007 only outside debug mode and only when a
                // question is current. The saving status Failed is sent to the live course in
                // every case.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name, 2007, e.ToString(), true);
                }
                SendLiveCourseSavingStatus(LiveCourseMorton.LiveCourseIDESaveStatus.Failed);
                IL2Log.LogError($"<color=#ff0000>[46013] 提交当前问题答案时发生错误：{e.Message}</color>", TAG); return;
            }
        }

        /// <summary>
        /// Returns 0 when no quick-input component exists; otherwise it returns that component's
        /// shortcut key click count.
        /// </summary>
        private int GetshortcutkeyClickCount()
        {
            int shortcutkeyClickCount = 0;
            if (GetQuickInput() != null)
            {
                shortcutkeyClickCount = GetQuickInput().shortcutkeyClickCount;
            }
            return shortcutkeyClickCount;
        }

        /// <summary>
        /// First sends a "u3d_ide_snapshot" tracking event with the scene, URL, save type,
        /// challenge name, error info and extend JSON with its MD5. It then builds a
        /// `CppQuestionAnswer` that also carries `_isHomework`, the H5 snapshot URL, and the course
        /// name and IDE type from `_cppCodeCommonInfo`.
        /// </summary>
        private IQuestionAnswer BuildAnswer(string projectUrl, string captureUrl, int saveType, int runTimes,int isRight,
            string errorInfo,string projectExtendJson, string projectExtendJsonMD5, int blockCnt, CPPCommonInfo info, int shortcutkeyClickCount)
        {
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot", new JsonData
            {
                ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                ["url"] = projectUrl,
                ["save_type"] = saveType,
                ["challange"] = GetChallengeName(),
                ["errorInfo"] = errorInfo,
                ["projectExtendJson"] = projectExtendJson,
                ["projectExtendJsonMD5"] = projectExtendJsonMD5
            }));
            return new CppQuestionAnswer(_isHomework, projectUrl, webH5SnapshotUrl, captureUrl, runTimes, _cppCodeCommonInfo.courseName,
                _cppCodeCommonInfo.ideType, isRight, errorInfo, projectExtendJson, projectExtendJsonMD5, blockCnt, info, shortcutkeyClickCount);
        }

        /// <summary>
        /// Unpacks the parameter object into `AnswerBuider`. `codeCommonInfo` is cast with `as`, so
        /// a value that is not a `CPPCommonInfo` arrives as null. The shortcut key count is read at
        /// build time and is not taken from `param`.
        /// </summary>
        private IQuestionAnswer BuildAnswer(AnswerBuildParam param)
        {
            var answer = AnswerBuider(param.ProjectUrl, param.CaptureUrl, param.SaveType,param.RunTimes, param.IsRight,
                param.ErrorInfo, param.projectExtendJson, param.projectExtendJsonMD5, param.BlockCnt, param.codeCommonInfo as CPPCommonInfo, GetshortcutkeyClickCount());
            return answer;
        }

        private void CommitAnswer(IQuestionAnswer answer, AnswerBuildParam asbParam)
        {
            // Does nothing when no question is current. The commit event type comes from the built
            // parameters.
            _courseProxy.CurQuestion?.CommitAnswer(answer, asbParam.CommitEventType);
        }

        /// <summary>
        /// Removes the builder only if the list contains it, so committing a builder that is not
        /// cached leaves the list unchanged.
        /// </summary>
        private void ConsumeAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Contains(builder))
            {
                _answerParamBuilders.Remove(builder);
            }
        }

        #region 存档保存逻辑
        /// <summary>
        /// Saves and commits after a snapshot. When `captureData` is null, it skips every upload
        /// and goes straight to committing the cached builder and auto-saving. Otherwise it uploads
        /// the capture and, when `CheckUrl` accepts the cached builder's project URL, checks the
        /// code files and uploads the project. If the code upload throws, the error is only logged
        /// and `isSnapSaved` stays false. The commit and auto-save steps below still run.
        /// </summary>
        public override async VeryFS.Utilities.Async.FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            bool isSnapSaved = false;
            if (captureData != null)
            {
                var captureUrl =
                    await this._cppCodeCommonInfo.projectUrlDal.UploadCaptureAsync(captureData, captureData.Length);
#pragma warning disable CS4014 // 由于此调用不会等待，因此在调用完成前将继续执行当前方法。请考虑将 “await” 运算符应用于调用结果。
                {
                    // 记录生成快照的次数
                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                        new JsonData { ["sceneId"] = _cppCodeCommonInfo.courseId, ["url"] = captureUrl }));
                }
#pragma warning restore CS4014 // 由于此调用不会等待，因此在调用完成前将继续执行当前方法。请考虑将 “await” 运算符应用于调用结果。
                UnityEngine.Debug.LogWarning($"captureUrl:{captureUrl}");
                // Called with autoNew true, so a new builder is created and cached when none is
                // pending.
                var builder = QueryCachedCommitAnswerParamBuilder();

                if (CheckUrl(builder.ProjectUrl))
                {
                    var filter = _cppCodeCommonInfo.filter;
                    var fileSystem = _cppCodeCommonInfo.skulptFileSystemManager;
                    try
                    {
                        // The code to save is compared byte by byte with the multifile main file
                        // on disk. That file is rewritten only when the two differ.
                        var codes = await GetSaveCode();

                        var codePath = filter.GetMultifileManFile();
                        var codeData = fileSystem.ReadTextToBytes(codePath);
                        if(!ByteVerifyHelper.CompareBytesWithoutLength(codes, codeData))
                        {
                            UnityEngine.Debug.LogWarning($"[bug] code模块值不一致，写文件");
                            fileSystem.WriteText(codePath, codes);
                        }
                        // Outside FTP mode and free creation, a second main-file path from
                        // `IdeMultiFileUtil` is checked and rewritten in the same way.
                        if (!(CppConstDefine.IsFTP || this._cppCodeCommonInfo.isFreeCreation))
                        {
                            codePath =  IdeMultiFileUtil.GetMultifileManFile(false);
                            codeData = fileSystem.ReadTextToBytes(codePath);
                            if (!ByteVerifyHelper.CompareBytesWithoutLength(codes, codeData))
                            {
                                UnityEngine.Debug.LogWarning($"[bug] code模块值不一致，写文件(local)");
                                fileSystem.WriteText(codePath, codes);
                            }
                        }

                        // The project is uploaded to slot 2 with the snapshot filter operations.
                        // The returned URL goes onto the builder, which lets the commit below
                        // consume it.
                        var projectUrl = await this._cppCodeCommonInfo.projectUrlDal.UploadProjectAsync(codes,
                            slotId: 2,
                            operations: _snapshotFilterOperations);
                        
                        Debug.Log("<color=#00ff00>[46013] 代码存档成功->projectUrl:[" + projectUrl + "]</color>");
                        builder.SetProjectUrl(projectUrl);
                        isSnapSaved = true;
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogWarning($"[bug] save code error: {e}");
                    }
                }
            }

            // Called with autoNew false, so when nothing is cached the builder is null, and the
            // commit logs and returns without creating an empty answer.
            TryCommitCurrentQuestionAnswer(QueryCachedCommitAnswerParamBuilder(false));
            var useId = _appProxy.UserId;
            // Auto-save runs only when `AutoSaveHelper.NeedSaveCode` agrees for this user, project
            // URL and IDE type. Free creation saves through its own project path, and other modes
            // save code stamped with the current time.
            if (AutoSaveHelper.NeedSaveCode(useId, _cppCodeCommonInfo.projectUrl, cppCommonInfo.ideType))
            {
                if (_cppCodeCommonInfo.isFreeCreation)
                {
                    var result = await SaveFreeCreationProject(true, isSnapSaved, captureData, _snapshotFilterOperations);
                    if (result.success)
                    {
                        AutoSaveHelper.FreeCreationDelLocalSaveCacheFile(cppCommonInfo.ideType);
                    }
                    else
                    {
                        // A failed free-creation save still deletes the local cache file when the
                        // pending save info carries code 10.
                        if (pendingFreeCreationSaveInfo != null && pendingFreeCreationSaveInfo.code == 10)
                        {
                            AutoSaveHelper.FreeCreationDelLocalSaveCacheFile(cppCommonInfo.ideType);
                        }
                    }
                }
                else
                {
                    long operateTime = DateTimeUtils.GetDateTimeNow();
                    await AutoSaveHelper.SaveCode(operateTime,_cppCodeCommonInfo);
                }
            }
        }
        #endregion 存档保存逻辑

        /// <summary>
        /// Returns the first cached builder, logging an error if more than one is cached. With an
        /// empty cache it returns null when `autoNew` is false, or creates, caches and returns a
        /// new builder.
        /// </summary>
        public AnswerBuildParam.Builder QueryCachedCommitAnswerParamBuilder(bool autoNew = true)
        {
            if (_answerParamBuilders.Count > 0)
            {
                UnityEngine.Debug.Log($"[46013] 查询当前缓存Builder数量：[{_answerParamBuilders.Count}]");
                if (_answerParamBuilders.Count > 1)
                {
                    IL2Log.LogError($"<color=#ff0000>[46013] 缓存Builder数量超过1, current: [{_answerParamBuilders.Count}]</color>", TAG); 
                }

                return _answerParamBuilders[0];
            }
            else if (!autoNew)
            {
                return null;
            }

            var answerBuilder = AnswerBuildParam.Builder.NewBuilder();
            CacheCommitAnswerParamBuilder(answerBuilder);

            return answerBuilder;
        }

        /// <summary>
        /// Inserting at index 0 makes the newest builder the one Query returns. An existing entry
        /// only produces an error log and is kept behind it.
        /// </summary>
        private void CacheCommitAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Count > 0)
            {
                IL2Log.LogError($"<color=#ff0000>[46013] 尚有缓存的builder没有使用，数量[{_answerParamBuilders.Count}]</color>", TAG);
            }

            _answerParamBuilders.Insert(0, builder);
        }

        public void ClearCachedAnswerParamBuilder()
        {
            _answerParamBuilders.Clear();
        }

        /// <summary>
        /// Fills in a URL only for a cached builder whose project URL is blank. It prefers the
        /// draft URL and falls back to the last OSS URL.
        /// </summary>
        private void TryFillLastSavedDraftUrl()
        {
            var builder = QueryCachedCommitAnswerParamBuilder(false);
            if (builder != null && string.IsNullOrWhiteSpace(builder.ProjectUrl))
            {
                builder?.SetProjectUrl(!string.IsNullOrEmpty(_cppCodeCommonInfo.draftUrl) ? _cppCodeCommonInfo.draftUrl : OssHelper.LastOssURL);
            }
        }

        /// <summary>
        /// OJ questions map pass and fail to 1 and 0. Other IDE types in debug mode report a pass
        /// as 2. Example: a non-OJ pass in debug mode gives 2, and the same pass outside debug mode
        /// gives 1.
        /// </summary>
        private int GetIsRightStatus(bool isPass)
        {
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                return isPass ? 1 : 0;
            }
            return this.isDebugMode ? (isPass ? 2 : 0) : (isPass ? 1 : 0);
        }

        /// <summary>
        /// Returns null without uploading when no snapshot could be taken. The code is uploaded
        /// only if the capture upload returns a non-blank URL, and then the cached builder gets
        /// both URLs, save type 1 and `eventType`. It is passed to the commit, which still applies
        /// its IsRight and event-type gates, and is returned either way.
        /// </summary>
        public async FSTask<AnswerBuildParam.Builder> ForcePrepareSnapshotAnswer(
            Dravilix.Morton3D.Player.EventBuilder.EventType eventType = Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave)
        {
            var captureData = TakeSnapshot();
            if (captureData == null) return null;
            var captureUrl = await _cppCodeCommonInfo.projectUrlDal.UploadCaptureAsync(captureData, captureData.Length);
            // 记录生成快照的次数
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                new JsonData { ["sceneId"] = _cppCodeCommonInfo.courseId, ["url"] = captureUrl }));
            UnityEngine.Debug.LogWarning($"captureUrl:{captureUrl}");

            if (!string.IsNullOrWhiteSpace(captureUrl))
            {
                var codes = await GetSaveCode();
                // Unlike TryBuildAnswer, this upload passes no slot or filter operations.
                var projectUrl = await _cppCodeCommonInfo.projectUrlDal.UploadProjectAsync(codes);
                UniversalEventTrack.TrackCodeUpload(codes , MortonLess4SportNetwork.TrackIOTSceneType.Code);
                
                Debug.Log("<color=#ff0000>[46013] 【快照】代码存档成功->projectUrl:[" + projectUrl + "]</color>");

                var builder = QueryCachedCommitAnswerParamBuilder();
                builder.SetProjectUrl(projectUrl).SetCaptureUrl(captureUrl).SetSaveType(1).SetCommitEventType(eventType);
                TryCommitCurrentQuestionAnswer(builder);
                return builder;
            }

            return null;
        }

        #region ICodeIdeViewController
        protected ICodeIdeMediator _codeCommonMediator;
        public CppCodeViewController(FairyGUI.GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            // Stays null when the mediator does not implement `ICodeIdeMediator`.
            _codeCommonMediator = mediator as ICodeIdeMediator;
        }
        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Every later lookup reads children of this content pane, so it must be resolved
            // before any of them.
            _rootView = ((ViewComponent as PopupWindow).contentPane);
            _classViewCom = _rootView.GetChild("classView").asCom;
            CommonWebIdeUtil.LastServerPath = CppConstDefine.WebCodeType;
            var btnStart = this._rootView.GetChild("btn_run").asButton;
            // `OnRunButtonClicked` runs on every click. A new run starts only when the code is not
            // already running, more than 3 seconds have passed since the last accepted click, no
            // "next" step is in progress, and no question finish is pending. Example: clicks at
            // 10.0 s and 12.5 s start only one run, because 2.5 ≤ 3.
            btnStart.onClick.Add(() =>
            {
                OnRunButtonClicked();
                if (_isRunning)
                {
                    return;
                }
                if (Time.time - lastClickRunTime <= 3f)
                {
                    return;
                }
                if (this.CodeCommonErrorInfo != null && this.CodeCommonErrorInfo.isClickNextIng) return;
                if (_pendingFinishQuestion) return;

                // The cache is cleared so each run starts with its own builder. Outside free
                // creation a fresh builder is created with save type 1 and AutoSave.
                ClearCachedAnswerParamBuilder();

                if (!_cppCodeCommonInfo.isFreeCreation)
                {
                    AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder();

                    builder.SetSaveType(1);

                    builder.SetCommitEventType(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);
                    _courseProxy.LearningProxy.TrackClassCppRunCode(this._isHomework);
                }
                else
                {
                    var freeCreationProxy = Facade.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                    UniversalEventTrack.TrackPythonSoftFreeCreationClickRun(freeCreationProxy.CurCreationModel);
                }
                // The time is recorded only for accepted runs, so ignored clicks do not extend the
                // 3-second window.
                lastClickRunTime = Time.time;
                this.RunCode("normal");
            });
            var btnRunStop = this._rootView.GetChild("btn_stop").asButton;
            // A manual stop marks any pending builder with IsRight 2 and commits it before the run
            // is stopped. With no builder cached, the commit just logs and returns.
            btnRunStop.onClick.Add(() =>
            {
                UnityEngine.Debug.Log($"<color=#00ff00>[46013] 手动停止运行代码</color>");
                UnityEngine.Debug.Log($"<color=#22ffff>[46013]【停止运行】当前缓存Builder数量[{_answerParamBuilders.Count}]</color>");

                var builder = QueryCachedCommitAnswerParamBuilder(false);
                builder?.SetIsRight(2);

                TryCommitCurrentQuestionAnswer(builder);

                StopRun(true);
            });
            this.gRunState = this._rootView.GetController("runstate");
            this.stageAndTernimal = this._rootView.GetChild("stage").asCom;

            // The stage width is captured once here, at creation, as the default width.
            defaultTurtleWidth = stageAndTernimal.width;

            var btnReset = this._rootView.GetChild("btn_reset").asButton;
            btnReset.onClick.Add(OnClickReset);

            _mask = this._rootView.GetChild("mask").asGraph;
            _mask.onClick.Set(OnClickMask);

            this.groupBtns = this._rootView.GetChild ("groupBtns").asGroup;

            this.stageAndTernimal = this._rootView.GetChild ("stage").asCom;
            GComponent stageCom = this.stageAndTernimal.GetChild ("stage").asCom;
            gContentCom = stageCom.GetChild ("content").asCom;
            _stageView = stageCom;
            OnCreate_Scratch();
            this.ideModeController = this.stageAndTernimal.GetController ("ideMode");
            this.terminalSizeController = this.stageAndTernimal.GetController("terminalSize");

            _codeView = this._rootView.GetChild("code").asCom;
            // The browser button's display object gets a fixed name, `BrowserDisplayName`.
            _codeView.GetChild("btnBrowser").displayObject.name = BrowserDisplayName;

            this.stageAndTernimal.onFocusOut.Add(() => this.SetEnableStageInput());
            this._codeView.onFocusIn.Add(() =>
            {
                // Focus on the code view is ignored while the "noCodeFile" controller is on page
                // 1.
                if (_codeView.GetController("noCodeFile").selectedIndex == 1)
                {
                    return;
                }
                this.SetIdeFocused(true);
                this.SetEnableStageInput();
            });
            this._codeView.onFocusOut.Add(() =>
            {
                this.SetIdeFocused(false);
                this.SetEnableStageInput();
            });

            ideModeRootController = this._rootView.GetController ("ideMode");

            this._terminalView = this.stageAndTernimal.GetChild ("terminal").asCom;
            terminalOutputList = this._terminalView.GetChild("outputList").asList;
            this._codeInputArea = this._terminalView.GetChild ("codeInputArea").asCom;
            this._codeInputAreaController = this._codeInputArea.GetController ("inputArea");
            this._codeInputAreaController.SetSelectedPage ("none");

            this._inputAreaFold = this._codeInputArea.GetChild ("expand").asButton;

            this._dropDownAreaTitleText = this._codeInputArea.GetChild ("title").asTextField;
            this._output_area_input = _terminalView.GetController ("output_area_input");
            this._outputInputFieldCom = this._codeInputArea.GetChild ("inputFieldCom").asCom;
            this._outputInputField = _outputInputFieldCom.GetChild("inputField").asTextInput;
            // Each text change recalculates the input field size.
            this._outputInputField.onChanged.Add((x) => 
            {
                UpdateInputFieldSize(_outputInputField);
            });

            this._outputInputField.onSubmit.Add((x) =>
            {
                // Submitting, like losing focus, clears the cached size-measuring text field.
                tempOJInputfieldSizeCaluculate = null;
            });

            this._outputInputField.onRollOut.Add((x) =>
            {
                isOJInputfieldMouseRollOut = true;
            });

            this._outputInputField.onRollOver.Add((x) =>
            {
                isOJInputfieldMouseRollOut = false;
            });
            this._outputInputField.text = "";

            this._outputInputField.onClick.Add((x) =>
            {
                this._outputInputField.RequestFocus();
            });

            // 输入框获得焦点
            this._outputInputField.onFocusIn.Add((x) =>
            {
                // Focus marks the terminal input as active and reports an "OJ_input" keyboard
                // sensor to the quick input.
                isOJInput = true;
                _commonQuickInput.AddSensorOpenKeyBoard("OJ_input");
            });

            // 输入框失去焦点
            this._outputInputField.onFocusOut.Add(() =>
            {

                tempOJInputfieldSizeCaluculate = null;
                // Stage input is restored only if focus had been in this input, after which the
                // flag is reset.
                if (this.isOJInput)
                {
                    SetEnableStageInput();
                    this.isOJInput = false;
                }
            });

            _missionView = _rootView.GetChild("mission").asCom;

            _missionView.GetChild("content_cpp").asCom.clipSoftness = new Vector2(0, 0);

            _titleBar = _rootView.GetChild("titleBar").asCom;
            this._titleBarNodeTypeController = this._titleBar.GetController("nodetype");
            this._showSaveCtrl = _titleBar.GetController("showSave");
            this._showQuitCtrl = _titleBar.GetController("showQuit");
            this._rightPosCtrl = _titleBar.GetController("_rightPosCtrl");
            _btnMenu = _titleBar.GetChild("btn_menu").asButton;
            _btnBack = _titleBar.GetChild("btn_exit").asButton;
            _btnQuit = _titleBar.GetChild("btn_quit").asButton;
            _btn_freeCreation_submit = _titleBar.GetChild("btn_submit_freeCreation").asButton;
            _btn_freeCreation_submit.onClick.Add(OnClickBtnFreeCreationSubmit);

            _btnMenu.onClick.Add(ShowSceneMenuAsync);
            _btnBack.onClick.Add(OnClickBack);
            _btnQuit.onClick.Add(OnFreeClickBack);
            _titleBar.GetChild("btn_save").asButton.onClick.Add(OnClickSave);

            _codeView.GetController("platform").SetSelectedPage("pc");
            this._ideWebviewCom = this._codeView.GetChild("contentbgPC_1").asImage;
            this._ideWebviewComSource = this._codeView.GetChild("contentbgPC_1").asImage;
            // With loading removal on, the shared browser image takes the place of the local
            // placeholder. It copies the placeholder's layout, is inserted right after it and
            // becomes the IDE view, while the placeholder is hidden. Otherwise the shared image is
            // hidden. `_ideWebviewComSource` keeps the original placeholder either way.
            if (GlobalDefine.isRemoveLoading)
            {
                if (CommonWebIdeUtil.cppBroswerImg != null)
                {
                    this._ideWebviewCom.visible = false;
                    SimpleCopyImage(this._ideWebviewCom, CommonWebIdeUtil.cppBroswerImg);
                    CommonWebIdeUtil.cppBroswerImg.visible = true;
                    this._ideWebviewCom = CommonWebIdeUtil.cppBroswerImg;
                }
            }
            else
            {
                if (CommonWebIdeUtil.cppBroswerImg != null)
                {
                    CommonWebIdeUtil.cppBroswerImg.visible = false;
                }
            }

            // The quick input is created after the swap above, so it receives whichever image is
            // now the IDE view. Its insert event resizes the input field only for the OJ input
            // area.
            _commonQuickInput = CppCodeCommonQuickInput.NewQuickInput(this, _rootView, _ideWebviewCom, _codeCommonMediator);
            _commonQuickInput.DiyInsertEvent += ((x, y, funcName) =>
            {
                if (x == InputAreaType.OJ)
                {
                    UpdateInputFieldSize(_outputInputField);
                }
            });

            #region Turtle - WebNativePlugin 门口
            this._turtleView = stageAndTernimal.GetChild("turtle").asCom;
            this._turtleWebviewCom = this._turtleView.GetChild("turtlebgPC").asImage;
            // The turtle view starts hidden.
            _turtleView.visible = false;
            #endregion

            _webH5ViewCom_View = _rootView.GetChild("web_view").asCom;
            _webH5ViewCom_View.GetController("platform").SetSelectedPage("pc");
            _webH5ViewCom = _webH5ViewCom_View.GetChild("webH5_PC").asImage;
            // The H5 view's default size is recorded before its image is hidden. The container
            // stays visible.
            webH5DefaultWidth = (int)this._webH5ViewCom.width;
            webH5DefaultHeight = (int)this._webH5ViewCom.height;
            _webH5ViewCom.visible = false;
            this._webH5ViewCom_View.visible = true;

            OnCreate_OJPartial();

            OnCreate_UIPartial();

            _btnStageResize = _stageView.GetChild("btn_size").asButton;
            _btnStageResizeCon = _btnStageResize.GetController("sizeState");
            // Order on resize: toggle the stage size, report "enlarge" or "normal", notify
            // listeners, then recompute the OJ list height for the new layout.
            _btnStageResize.onClick.Add(async () =>
            {
                OnClickStageResize();
                CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_stageSwitch", "state", isLargeStage ? "enlarge" : "normal");
                OnStageSizeChange?.Invoke();
                CalculateOJListHeight();
            });
            InitMsgBox(_rootView);
            InitFinishShareButton(_rootView);

            this.InitLiveCourse();
        }

        /// <summary>
        /// Builds a string of labelled segments, each starting with '^': the chapter name, current
        /// node name and question id, skipping any that are null. It stores the string in
        /// `cureentNodeInfo` and logs it. Nothing is stored when `_courseProxy` is null.
        /// </summary>
        private void PrintCourseInfo()
        {
            string info = string.Empty;
            if (this._courseProxy != null)
            {
                if (this._courseProxy.LearningProxy != null)
                {
                    if (this._courseProxy.LearningProxy.ChapterData != null)
                    {
                        info = info + "^课包:" + this._courseProxy.LearningProxy.ChapterData.name;
                    }
                }
                if (this._courseProxy != null && this._courseProxy.Player != null)
                {
                    if (this._courseProxy.Player.Course != null)
                    {
                        if (this._courseProxy.Player.Course.CurrentNode != null)
                        {
                            info = info + "^关卡名称:" + this._courseProxy.Player.Course.CurrentNode.nodeName;
                        }
                    }
                }
                if (this._courseProxy != null && this._courseProxy.CurQuestion != null)
                {
                    info = info + "^QuestionID:" + this._courseProxy.CurQuestion.id.ToString();
                }
                _cppCodeCommonInfo.cureentNodeInfo = info;
                IL2Log.LogOnline("IDENODE:" + info, TAG);
            }
        }

        /// <summary>
        /// Copies pivot, anchor mode, size, position and relations from `source` to `target`. When
        /// `source` has a parent, `target` is inserted right after it in that parent, so it draws
        /// just above. Without a parent, `target` is not reparented.
        /// </summary>
        public void SimpleCopyImage(GImage source, GImage target)
        {
            target.pivot = source.pivot;
            target.pivotAsAnchor = source.pivotAsAnchor;
            target.size = source.size;
            target.position = source.position;
            if (source.parent != null)
                source.parent.AddChildAt(target, source.parent.GetChildIndex(source) + 1);
            target.relations.CopyFrom(source.relations);
        }

        /// <summary>
        /// Assigned in OnCreate as the display object name of the code view's browser button.
        /// </summary>
        const string BrowserDisplayName = "#browser#";
        const string WEBVIEW_CHANGEFONT_CONTEXT = "WEBVIEW_CHANGEFONT_CONTEXT";
        const string WEBVIEW_SHOWHINT_CONTEXT = "WEBVIEW_SHOWHINT_CONTEXT";
        const string WEBVIEW_UPLOAD_CONTEXT = "WEBVIEW_UPLOAD_CONTEXT";

        /// <summary>
        /// Existing focus handlers on the browser button are cleared before new ones are added, so
        /// repeated calls leave one handler of each kind.
        /// </summary>
        private void SetIDEFocusCallback()
        {
            var child = _codeView;
            child = _codeView.GetChild("btnBrowser").asCom;
            child.onFocusIn.Clear();
            child.onFocusIn.Add(() =>
            {
                this.SetIdeFocused(true);
                this.SetEnableStageInput();
            });

            child.onFocusOut.Clear();
            child.onFocusOut.Add(() =>
            {
                this.SetIdeFocused(false);
                this.SetEnableStageInput();
            });
        }

        #region generated codes

        public VeryFS.Framework.Runtime.EmbeddedBrowser _ideBrowser;
        private FairyGUI.GImage _ideWebviewCom;
        private FairyGUI.GImage _ideWebviewComSource;
        private FairyGUI.GImage _turtleWebviewCom;
        private VeryFS.Framework.Runtime.EmbeddedBrowser _webH5Browser;
        private System.Action<string> setIframeDomInfoDelegate;
        private GImage _webH5ViewCom;
        private FairyGUI.GComponent _webH5ViewCom_View;


        private FairyGUI.GComponent _rootView;
        private FairyGUI.GComponent gContentCom;
        private FairyGUI.GComponent _missionView;

        private FairyGUI.GComponent _titleBar;

        private FairyGUI.GComponent _stageView;
        private FairyGUI.GComponent _turtleView;
        private FairyGUI.GComponent _codeView;

        private FairyGUI.GComponent _terminalView;
        private FairyGUI.GComponent terminalOutputList;
        private FairyGUI.GComponent _codeInputArea;
        private FairyGUI.GButton _inputAreaFold;
        private Controller _codeInputAreaController;
        private FairyGUI.GTextField _dropDownAreaTitleText;
        private Controller _commitStateController;
        private Controller _output_area_input;
        private GTextInput _outputInputField;
        private FairyGUI.GComponent _outputInputFieldCom;
        private bool _stageBegun;
        private bool _h5Running;

        private FairyGUI.GComponent tutorialView;
        private FairyGUI.GGraph _mask;
        private CppCodeCommonQuickInput _commonQuickInput;
        private FairyGUI.GButton btn_submit;
        private FairyGUI.GButton _btn_freeCreation_submit;
        private FairyGUI.GButton btn_resizeStage;

        private Dictionary<UIPopup, bool> popupCaches;
        private TouchScreenKeyboard _keyboard;
        private List<string> PopViewNames = new List<string> {
			"PopupViewImageView.Common",
            "PopupConnectGuide.Hardware",
            "PopupHubNotMatch.Hardware",
            "PopupHubPrompt.Hardware",
            "PopupHardwareAction.Hardware",
            "PopupNewHardwareAction.Hardware",
            "PopupHardwareCompileTip.Hardware",
            "PopupBatteryGuide.Hardware",
            "PopupHardwareMsgBox.Hardware",
            "PopupHardwareMsgBoxCommon.Hardware",
            "PopupHardwareActionWifi.Hardware",
            "PopupTaskTextImg.Morton",
            "PopupVideoFeedback.Morton",
            "PopupTextView.Common",
            "PopupScratchJumpScene.Main",
            "PopupUploadResult.Morton",
            "PopupEyecareView.Common",
            "MsgBox.Common",
            "MsgBoxOkCancel.Common",
            "MsgBoxOkCancel_custom.Common",
            "PopupBluetoothKeyboardTips.PythonIDE",
            "PopupCppIDEMsgBox.PythonIDE",
            "PopupChallengeComplete.Morton",
            "PopupFileSystemImageView.PythonIDE",
            "MsgBoxStyle3.MultiWindowMain",
            "MsgBoxStyle4.MultiWindowMain",
            "MsgBoxStyle5.MultiWindowMain",
            "MsgBox.MultiWindowMain",
            "MsgBoxOkCancel.MultiWindowMain",
            "MsgBoxOkCancel_custom.MultiWindowMain",
            "MsgBoxOkCancel_sp.MultiWindowMain",
            "MsgBoxStyle4.Common",
            "MsgBoxStyle6.Common",
            "PopupOpenGift.Main",
            "PopupVideo.Morton",
            "PopupShareScreen.Morton",
            "PopupWebViewBare.Common",
        };
        /// <summary>
        /// Built once when the field is initialized: the persistent data path, then the web code
        /// type folder, then "resource/".
        /// </summary>
        private string ProjectPath = UnityEngine.Application.persistentDataPath + "/" + CppConstDefine.WebCodeType + "/resource/";
        private string localTimeFileName = "config.txt";
        private bool isSetCoding = false;
        public bool isOJInput = false;
        private string workspace = "workspace";
        protected bool hasSetCursorDefault = false;
        private float turtleComStandardRate = 0;
        private CPPCommonInfo _cppCodeCommonInfo;

        /// <summary>The code-only C++ IDE has no board to download to, so the button does nothing here.</summary>
        public void OnClickBtnDownload()
        {
        }
        private List<string> openCodePages = new List<string>();
        private Dictionary<string, string> nameAndCodeDic = new Dictionary<string, string>();
        private Controller gRunState, ideModeController, ideModeRootController, terminalSizeController, _titleBarNodeTypeController;
        private FairyGUI.GComponent stageAndTernimal;
        private Controller _rightPosCtrl;
        private Controller _examPaperController;
        private Controller _showSaveCtrl;
        private Controller _editHomeworkCtrl;
        private Controller _showQuitCtrl;
        protected GButton _btnStageResize;
        private Controller _btnStageResizeCon;
        private bool isLargeTurtle = false;
        public CppCodeCommonTitleBar TitleBarController;
        private string webH5SnapshotUrl = string.Empty;

        private int runClickTimes = 0;
        CreateWebBroswrState createWebBroswrState = CreateWebBroswrState.None;
        #endregion

        private int webH5DefaultWidth = 0, webH5DefaultHeight = 0;
        private float defaultTurtleWidth = 0f;
        public bool isNot404DraftUrl = false;
        private float nextWheelTime;

        public Dictionary<string, string> scratchVariables = new Dictionary<string, string>();
        private Dictionary<string, string> scratchVariables_new = new Dictionary<string, string>();

        public float curTimer = 0f;
        public float allTimer = 0f;
        private float lastClickRunTime = 0f;

        /// <summary>
        /// Starts at the realtime clock value when the controller is constructed.
        /// </summary>
        float lastClickSaveTime = UnityEngine.Time.realtimeSinceStartup;
        string _lastSaveCodes;
        string _originCodes;
        string skulptZipName;
        string defaultCodeFromServer;
        string defaultskulptZipName;
        private int ideMode = 0, stageAndTerminalMode = 0;
        string userDraftCode;
        private string curRunAllCodeStr;    //当前运行的全部代码字符串
        private string curRunStudentCodeStr;    //当前运行的学生代码字符串

        private string curOpenFileName;
        public string errorExitMessage;      //启动运行出错时弹框提示内容，在关闭提示框后退出关卡
        public CancellationTokenSource exitClassTokenSource;

        #endregion ICodeIdeViewController
    }
}
