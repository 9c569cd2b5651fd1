/*
 * Feeds IDE and stage state into rule variables through EventManager, loads student code into the
 * JavaScript editor, and handles the submit and complete buttons. Stage begin and end, code run,
 * pass and fail each fire named rule events, but only while a loaded RuleProxy exists. Three
 * duration tickers count in 100 ms steps for as long as a shared flag stays set. The loaders
 * decode project bytes that are either plain text or a versioned JSON wrapper. They split the code
 * into parts that are cached per question, send it to JavaScript through CallJsCode, and feed the
 * change checks that submission relies on. A submit click passes readiness, forced-run and
 * throttle guards before ClickSubmit reports, confirms, uploads and shows the finish view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using global::Dravilix.Morton3D.Player;
using Spine.Unity;
using System.Linq;
using DG.Tweening;
using System.Text.RegularExpressions;
using System.Text;
using UnityEngine.UI;
using VeryFS.Framework.App;
using Newtonsoft.Json.Linq;
using VeryFS.Creation.Runtime;
using System.IO;
using ZXing.QrCode;
using Scripts;
using Scripts.Hotfix.Proxies;
using System.IO.Compression;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        #region Stage状态/IDE事件ID/WebButton点击埋点事件 规则联动

        /// <summary>
        /// Stage 项目开始
        /// </summary>
        private void OnStageRun()
        {
            // Without a stage view or a loaded rule set, _stageBegun stays false, so the stage
            // duration ticker started later in OnCodeRunStart leaves its loop at once and counts
            // nothing.
            if (StageView == null) return;
            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            // The flag is set before the events are fired so that TickStageDurationAsync can loop
            // and OnStageStop knows a begin was sent. Resetting "stage.duration" to "0" makes the
            // count start from zero.
            _stageBegun = true;
            EventManager.FireEvent("stage.event", "begin");
            EventManager.FireEvent("stage.duration", "0");
            HotLog.Info("[RuleProxy] stage.event=begin");
        }

        /// <summary>
        /// Stage 项目停止
        /// </summary>
        private void OnStageStop()
        {
            // The flag is cleared before the rule check so the stage duration ticker stops even
            // when rules are not loaded. A second stop without a new begin returns here and fires
            // nothing.
            if (StageView == null || !_stageBegun) return;
            _stageBegun = false;

            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            EventManager.FireEvent("stage.event", "end");
            HotLog.Info("[RuleProxy] stage.event=end");
        }

        /// <summary>
        /// 代码开始运行
        /// </summary>
        private void OnCodeRunStart()
        {
            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            // A ticker starts only when the rule set asks for that variable. The value is reset to
            // "0" first, so the first tick yields "1". The returned task is discarded, and the
            // loop runs on its own until its flag turns false.
            if (ruleProxy.ShouldProduceVar("stage.duration"))
            {
                EventManager.FireEvent("stage.duration", "0");
                // TickStageDurationAsync loops on _stageBegun, so it counts only after OnStageRun
                // has set the flag.
                _ = TickStageDurationAsync();
            }

            if (ruleProxy.ShouldProduceVar("code.duration"))
            {
                EventManager.FireEvent("code.duration", "0");
                // TickCodeDurationAsync loops on isWaitingInput, so the code duration grows only
                // while that property is true.
                _ = TickCodeDurationAsync();
            }
        }

        /// <summary>
        /// 代码停止运行
        /// </summary>
        private void OnCodeRunStop()
        {
            // 无额外操作
        }

        /// <summary>
        /// pass 状态
        /// </summary>
        private void OnCodeResultPass()
        {
            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            EventManager.FireEvent("code.result", "pass");
            HotLog.Info("[RuleProxy] code.result=pass");
        }

        /// <summary>
        /// fail 状态
        /// </summary>
        private void OnCodeResultFail()
        {
            // The error counter and the H5 button check run before the rule check. They therefore
            // advance on every failure, even with no rules loaded; only the rule events depend on
            // the proxy.
            _codeErrorCount++;
            TryShowH5ButtonByErrorCount();

            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            EventManager.FireEvent("code.result", "fail");
            // The count is sent as text. After the third failure in this view, "code.errorCount"
            // becomes "3".
            EventManager.FireEvent("code.errorCount", _codeErrorCount.ToString());
            HotLog.Info($"[RuleProxy] code.result=fail code.errorCount={_codeErrorCount}");
        }

        /// <summary>
        /// 运行按钮被点击
        /// </summary>
        private void OnRunButtonClicked()
        {
            var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded) return;

            EventManager.FireEvent("button.clicked", "true");
            HotLog.Info("[RuleProxy] button.clicked=true");
        }

        /// <summary>
        /// stage.duration 每 100 ms 自增 1
        /// </summary>
        private async FSTask TickStageDurationAsync()
        {
            while (_stageBegun)
            {
                // The flag is checked again after the delay, so a stop during the wait ends the
                // loop without one more increment.
                await System.Threading.Tasks.Task.Delay(100);
                if (!_stageBegun) break;
                var cur = EventManager.Get("stage.duration");
                // The current value is read back from the event store and raised by one. Text that
                // does not parse as an int restarts the count at 0. For example, "7" becomes "8"
                // and an empty value becomes "0". Each step waits at least 100 ms, so "25" means
                // about 2.5 seconds or more.
                var duration = int.TryParse(cur, out var c) ? c + 1 : 0;
                EventManager.FireEvent("stage.duration", duration.ToString());
            }
        }

        /// <summary>
        /// code.duration 每 100 ms 自增 1
        /// </summary>
        private async FSTask TickCodeDurationAsync()
        {
            // This loop follows the same read, increment and fire pattern as the stage ticker, but
            // it stops once isWaitingInput is false.
            while (isWaitingInput)
            {
                await System.Threading.Tasks.Task.Delay(100);
                if (!isWaitingInput) break;
                var cur = EventManager.Get("code.duration");
                var duration = int.TryParse(cur, out var c) ? c + 1 : 0;
                EventManager.FireEvent("code.duration", duration.ToString());
            }
        }

        /// <summary>
        /// client.h5 每 100 ms 自增 1
        /// </summary>
        private async FSTask TickH5DurationAsync()
        {
            // This loop counts only while an H5 link is set and the H5 button was shown because of
            // the error count. Both conditions are checked again after each delay.
            while (!string.IsNullOrEmpty(_currentClientH5) && _clientH5ShowByErrorCount)
            {
                await System.Threading.Tasks.Task.Delay(100);

                if (string.IsNullOrEmpty(_currentClientH5) || !_clientH5ShowByErrorCount)
                    break;

                var ruleProxy = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
                // The rule proxy is checked on every tick, so unloading the rules mid-count ends
                // the loop instead of skipping single ticks.
                if (ruleProxy == null || !ruleProxy.IsLoaded) break;

                var cur = EventManager.Get(RuleVarType.H5_DURATION);
                var duration = int.TryParse(cur, out var c) ? c + 1 : 0;
                EventManager.FireEvent(RuleVarType.H5_DURATION, duration.ToString());
            }
        }

        #endregion

        #region Voice&TTS

        private void HandleRuleActionNotification(RuleActionBody body)
        {
        }

        #endregion

        private void OnCreate_Scratch()
        {
            // The child names must match the FairyGUI package layout. The content component is
            // kept in gWindowedContentCom because SetWindowedScratchStatus reads its size when
            // opening.
            windowedStage = _rootView.GetChild("windowedStage").asCom;
            var tempstageCom = windowedStage.GetChild("stageCom").asCom;
            gWindowedContentCom = tempstageCom.GetChild("content").asCom;
            GButton btnClose = tempstageCom.GetChild("btnClose").asButton;
            // The close button acts only in windowed run mode; otherwise a click on it does
            // nothing.
            btnClose.onClick.Add(() =>
            {
                if (_cppCodeCommonInfo.runInWindow)
                {
                    _ = SetWindowedScratchStatus(false);
                }
            });
            // Clicking the stage body closes the quick input when nothing has focus, or when focus
            // is on anything other than the object named "stageInputField". Typing into that field
            // therefore keeps the quick input open.
            tempstageCom.onClick.Set(() =>
            {
                if (_cppCodeCommonInfo.runInWindow)
                {
                    if (GRoot.inst.focus == null)
                    {
                        _commonQuickInput.CloseQuickInputView(true);
                    }
                    else
                    {
                        if (GRoot.inst.focus.name != "stageInputField")
                        {
                            _commonQuickInput.CloseQuickInputView(true);
                        }
                    }
                }
            });
            var graph = windowedStage.GetChild("stage_bg").asGraph;
            // A click on the backdrop closes both the stage's DIY/quick input and the common quick
            // input, whatever the window mode.
            graph.onClick.Set(() =>
            {
                StageView?.CloseDiyAndQuickInput();
                _commonQuickInput.CloseQuickInputView(true);
                return;
            });
        }

        private async FSTask SetWindowedScratchStatus(bool isOpen)
        {
            // Opening passes the creation canvas width and height, 0.3f and the current content
            // size to ChangeScratchStatus. Closing detaches windowedStage from its parent first
            // and then changes the status.
            if (isOpen)
            {
                var (width, height) = GetCreationCanvasSize();
                await ChangeScratchStatus(isOpen, 0.3f, width, (int)GetCreationCanvasSize().height, gWindowedContentCom.size);
            }
            else
            {
                windowedStage.RemoveFromParent();
                await ChangeScratchStatus(isOpen);
            }
        }

        private void StopExcuteScratch()
        {
            // The order matters: the stage is stopped, OnStageStop sends the end event if a begin
            // was recorded, and the stage input's enabled state is then recomputed.
            StageView?.Stop();
            OnStageStop();
            SetEnableStageInput();
        }

        /// <summary>
        /// This is a fire-and-forget wrapper that does nothing unless the project runs in a window.
        /// </summary>
        private async void CloseWindowsScratchAndVirtualKeyboard()
        {
            if (_cppCodeCommonInfo.runInWindow)
            {
                await SetWindowedScratchStatus(false);
            }
        }

        #region 代码初始化、运行、重置等方法

        /// <summary>
        /// Null bytes initialise the editor with empty student code. Given bytes are decoded first,
        /// and the editor is reinitialised only when IsCodeOrFileChanged reports a change.
        /// </summary>
        public async FSTask InitDefaultCode(byte[] bytesData = null)
        {
            string codes;
            bool unZipSuccess = false;

            if (bytesData != null)
            {
                try
                {
                    var strData = System.Text.Encoding.UTF8.GetString(bytesData);
                    var json = JObject.Parse(strData);

                    // Input must be a JSON object, because Parse throws otherwise and the catch
                    // below ends the load. Any version other than 128 uses the whole byte payload
                    // as the code text.
                    int version = json.Value<int>("version");
                    // 兼容新格式文件
                    if (version == 128)
                    {
                        // zIPSwitch chooses whether the Base64-decoded bytes go through
                        // CodeStringBuilder(true, ...) or plain UTF-8 decoding. gradingId is
                        // stored on cppCommonInfo as a side effect.
                        unZipSuccess = json.Value<bool>("zIPSwitch");
                        cppCommonInfo.gradingId = json.Value<int>("gradingId");
                        var codeData = Convert.FromBase64String(json.Value<string>("code"));

                        if (unZipSuccess)
                            codes = CodeStringBuilder(true, codeData);
                        else
                            codes = System.Text.Encoding.UTF8.GetString(codeData);
                    }
                    else
                    {
                        codes = System.Text.Encoding.UTF8.GetString(bytesData);
                    }
                }
                catch (Exception e)
                {
                    // On any parse or decode failure, the loader is hidden, the message is passed
                    // to the dispatcher, and no code reaches the editor.
                    HideNetLoader();
                    HotLog.Error(e.Message);
                    MortonHelper.GetMiChainDispatcher().SetError(e.Message);
                    return;
                }

                // When the data matches what is already loaded, the method hides the loader and
                // returns without reinitialising the JavaScript editor.
                var isCodeOrFileChanged = await IsCodeOrFileChanged();
                if (!isCodeOrFileChanged)
                {
                    HideNetLoader();
                    return;
                }
            }
            else
            {
                codes = "";
            }

            // codeType 1 and tutorialIndex 0 are fixed here. frontCode and endCode come from the
            // current properties, and noPrint is true when the code contains the "<no_print>"
            // marker.
            CallJsCode("InitCode", new Dictionary<string, object> {
                { "codeType", 1 },
                { "userId", _appProxy.UserId.ToString() },
                { "frontCode", frontCode },
                { "endCode", endCode },
                { "studentCode", codes },
                {"totalLine", _cppCodeCommonInfo.maxSolutionCodeRow },
                { "tutorialIndex", 0 },
                { "noPrint", codes.Contains("<no_print>") },
                { "__placeholderMap", _cppCodeCommonInfo.placeholderMap },
            });

            // The code check timer starts only after the editor has received its code, and editing
            // is enabled at the same point.
            _courseProxy.LearningProxy.StartCodeCheckTime();
            SetCodeEditAreaState(true);

            // With a forced run before commit, the complete button's icon url is cleared and a
            // sprite from the prefab loader is assigned as its texture. The sprite is loaded only
            // if it exists; otherwise the icon keeps no url and no new texture.
            if (cppCommonInfo.beforeCommitForceRun)
            {
                GLoader _btn_completeIcon = _btnComplete.GetChild("icon").asLoader;
                _btn_completeIcon.icon = "My_code/canel";
                _btn_completeIcon.url = "";

                if (API.View.GetPrefabLoader().SpriteExist("My_code/canel"))
                {
                    var (_, sprite) = await API.View.GetPrefabLoader().LoadSprite("My_code/canel");
                    _btn_completeIcon.texture = new NTexture(sprite);
                }

                // The same "icon" child is read again as a text field, kept in _txtComplete and
                // emptied.
                _txtComplete = _btnComplete.GetChild("icon").asTextField;
                _txtComplete.text = "";
            }
        }

        public async FSTask<bool> ParseJSDataByServer()
        {
            // The message name depends on whether this is homework. The callbacks route terminal
            // prints, error lines and input waits back into this controller. The last lambda
            // stores the reported code type in _debugCodeType and returns it.
            HashServerToJsMesage hashMessage = new HashServerToJsMesage(
                _isHomework,
                _isHomework ? "homeworkRevertJsToServer" : "revertJsToServer",
                _cppCodeCommonInfo.ideType,
                onTerminalPrint,
                OnErrorLine,
                OnWaitingInput,
                generateBrocPythonCallback,
                GetCodeLang,
                (int codeType) => { return _debugCodeType = codeType; }
            );

            CodeVerifier<string> hashCodeVerifier = new CodeVerifier<string>(hashMessage, 0, null);
            IL2Log.Log($"Parse", TAG);

            DiffCodeEditor tempCompareEditor = gUIWebview.GetChild("compareCodeEditor").asCom as DiffCodeEditor;

            // While verification is awaited, isJsVerifyIng makes IdeIsReady false, so the submit
            // and complete handlers return early.
            isJsVerifyIng = true;
            var ret = await hashCodeVerifier.VerifyJsCode(gameObject, tempCompareEditor);
            isJsVerifyIng = false;

            StageProxy stageProxy = Facade.RetrieveProxy("StageProxy") as StageProxy;
            // wrongTimes is read before any update. It feeds both the displayed count and the
            // stored increment below.
            int wrongTimes = stageProxy.DatePlayingCreationMorton["wrongTimes"].ToInt();
            stageProxy.JSTestFail = hashCodeVerifier.HashMessage.JSTestFail;

            // The failure branch needs all of these: debug mode, a failed JS test, and either
            // terminal output or an error message.
            if (isDebugMode && (hashCodeVerifier.HashMessage.realTerminalPrintStr != string.Empty || hashCodeVerifier.HashMessage.JSErrorMessage != string.Empty) && hashCodeVerifier.HashMessage.JSTestFail)
            {
                Facade.SendNotification(NotificationConstants.STAGE_ISRIGHT_STATE_CHANGE, new Dictionary<string, object>()
                {
                    { "isLook", false }
                }, StageProxy.STAGE_ISDEBUG);

                if (!hashCodeVerifier.HashMessage.testInputRules.Equals(string.Empty))
                {
                    // Test rules use "%%" as a separator, which becomes "<br>". Trim then removes
                    // any '<', 'b', 'r' or '>' characters at both ends. For example, "1 2%%3 4"
                    // becomes "1 2<br>3 4" before being wrapped as "输入…进行测试" for both the terminal
                    // text and the test rule label.
                    var rules = hashCodeVerifier.HashMessage.testInputRules.Replace("%%", "<br>");
                    rules = rules.Trim(new char[] { '<', 'b', 'r', '>' });
                    hashCodeVerifier.HashMessage.realTerminalPrintStr += $"输入{rules}进行测试";
                    quickInputView.updateInputTestRuleTxt($"输入{rules}进行测试");
                }

                var codeLang = GetCodeLang();
                // showH5 is asked with wrongTimes + 1, the count that includes this failure.
                background.SetPictureViewData((int)PictureType.TypeTest, new Dictionary<string, object>()
                {
                    { "printError", hashCodeVerifier.HashMessage.realTerminalPrintStr },
                    { "testDes", hashCodeVerifier.HashMessage.testInputRules },
                    { "wrongTimes", wrongTimes },
                    { "showH5",  API.View.APP.UIApplicationSetting.IsCommonCodeH5ShowErrorCount(codeLang, wrongTimes + 1)},
                }, StageProxy.STAGE_ISDEBUG);
                rightState.SetErrorState();

                // Both stored counters go up by one, and the event carries the new value. With
                // wrongTimes 2, the stored value becomes 3, the event sends "3", and showH5 was
                // checked for 3.
                int codeErrorTimes = stageProxy.DatePlayingCreationMorton["CodeErrorTimes"].ToInt();
                stageProxy.DatePlayingCreationMorton["CodeErrorTimes"] = codeErrorTimes + 1;
                stageProxy.DatePlayingCreationMorton["wrongTimes"] = wrongTimes + 1;
                EventManager.FireEvent("code.errorCount", (wrongTimes + 1).ToString());
                NotifyAutoRuleRunCodeEnd(2);
            }
            else
            {
                // On any other outcome with earlier wrong runs, the H5 duration is reset and the
                // H5 button visibility is recomputed from the stored count. The count event is
                // fired with the unchanged value.
                if (wrongTimes != 0)
                {
                    EventManager.FireEvent(RuleVarType.H5_DURATION, "0");
                    SetH5BtnVisibleByCodeErrorTimes(wrongTimes);
                }
                EventManager.FireEvent("code.errorCount", wrongTimes.ToString());
            }

            // The result comes from VerifyJsCode and does not depend on which branch ran above.
            return ret;
        }

        public async FSTask<bool> InitProjectData(byte[] bytesData = null, string filePath = "")
        {
            var ret = false;

            if (bytesData == null)
            {
                // For chapter 5, question 12 and user 7 the default path is persistentDataPath +
                // "/cpp_5_12_7.data". A non-empty filePath replaces that default.
                var user_path = $"{UnityEngine.Application.persistentDataPath}/cpp_{_courseProxy.CurChapterId}_{_courseProxy.CurQuestion.id}_{_appProxy.UserId}.data";
                bytesData = ExtendIO.ReadBytes(filePath == string.Empty ? user_path : filePath);
            }

            // Missing or empty data returns false and sends nothing to the editor.
            if (bytesData.IsNullOrEmpty())
                return false;

            // The merge below runs only when a study report exists and filePath is given. It is
            // the only path that sets ret to true.
            if (cppCommonInfo.IsExistStudyReport)
            {
                try
                {
                    var oldTemplate = JsonConvert.DeserializeObject<CttCreationIDEQuestionViewTemplate>(cppCommonInfo.OldReport);
                    var context = "";

                    if (filePath.IsNotNullAndEmpty())
                    {
                        var bufferType = -1;
                        var contextCache = "";
                        var frontCache = "";
                        var endCache = "";

                        // The current file is parsed as a question template. A version 128 file is
                        // Base64-decoded and, if zIPSwitch is set, passed through
                        // CodeStringBuilder; any other version uses the raw bytes as text. A
                        // decode failure is logged and leaves contextCache as "".
                        var currentTemplate = JsonConvert.DeserializeObject<CttCreationIDEQuestionViewTemplate>(Encoding.UTF8.GetString(bytesData));

                        try
                        {
                            var unZipSuccess = false;
                            if (currentTemplate.version == 128)
                            {
                                unZipSuccess = currentTemplate.zIPSwitch;
                                contextCache = unZipSuccess
                                    ? CodeStringBuilder(true, Convert.FromBase64String(currentTemplate.code))
                                    : Encoding.UTF8.GetString(Convert.FromBase64String(currentTemplate.code));
                            }
                            else
                                contextCache = Encoding.UTF8.GetString(bytesData);
                        }
                        catch (Exception ex)
                        {
                            HideNetLoader();
                            HotLog.Error($"exception={ex.Message}");
                        }

                        // Removing the front and end code patterns leaves only the student part of
                        // the current file.
                        contextCache = contextCache.Replace(cppCommonInfo.frontCodePattern, "")
                                         .Replace(cppCommonInfo.endCodePattern, "").Trim();

                        try
                        {
                            var unZipSuccess = false;
                            // The old report is decoded the same way. When it is not version 128,
                            // the current file's raw text is used in its place.
                            if (oldTemplate.version == 128)
                            {
                                unZipSuccess = oldTemplate.zIPSwitch;
                                context = unZipSuccess
                                    ? CodeStringBuilder(true, Convert.FromBase64String(oldTemplate.code))
                                    : Encoding.UTF8.GetString(Convert.FromBase64String(oldTemplate.code));
                            }
                            else
                                context = Encoding.UTF8.GetString(bytesData);
                        }
                        catch (Exception ex)
                        {
                            HideNetLoader();
                            HotLog.Error($"exception={ex.Message}");
                        }

                        // bufferType comes from the current file, and the old report's code
                        // becomes the front cache for the restorer.
                        bufferType = currentTemplate.bufferType;
                        frontCache = context;

                        RestoreHelper restorer;
                        var contextOld = context;

                        // RestoreHelper receives the old code, the pattern "try(<br>)?", the
                        // current student code and bufferType. massRestore returns the merged
                        // text, which is replaced by the old report code when the restorer reports
                        // OnStop.
                        restorer = RestoreHelper.Create(
                                frontCache, "try(<br>)?", contextCache,
                                bufferType);
                        context = restorer.massRestore();

                        if (restorer.OnStop)
                            context = contextOld;

                        // If the merge yields blank text, the front pattern, "<br>" and the
                        // current student code are joined, so the editor never receives an empty
                        // merge result.
                        if (string.IsNullOrWhiteSpace(context))
                            context = cppCommonInfo.frontCodePattern + "<br>" + contextCache;

                        // Leading and trailing CR/LF are trimmed, and the text is re-encoded as
                        // UTF-8. The result replaces the file bytes for the split done by
                        // HideCodeContent.
                        context = context.Trim('\r', '\n');
                        bytesData = Encoding.UTF8.GetBytes(context);

                        ret = true;
                        restorer = null;
                    }
                }
                catch (Exception e)
                {
                    // An exception while reading the templates is logged. bytesData keeps the
                    // bytes as read, and ret stays false.
                    HotLog.Error(e.Message);
                    Debug.LogError(e);
                }
            }

            // The split runs for every non-empty load before the homework branch, because both
            // branches read its parts.
            HideCodeContent(out string[] studentCode);

            if (_isHomework)
            {
                // Without template codes, homework gets no editor initialisation from this method.
                if (cppCommonInfo.codes != null)
                {
                    var isNew = bytesData.Length == 0;
                    // Homework uses codeType 2 and printTestResult "F". noPrint is taken from the
                    // middle, student part of the split.
                    CallJsCode("InitCode", new Dictionary<string, object> {
                        { "codeType", 2},
                        { "isNew", isNew},
                        { "userId", _appProxy.UserId.ToString()},
                        { "printTestResult", "F" },
                        {"totalLine", _cppCodeCommonInfo.maxSolutionCodeRow },
                        { "tutorialIndex", 0 },
                        { "noPrint", studentCode[1].Contains("<no_print>") },
                        { "__placeholderMap", _cppCodeCommonInfo.placeholderMap }
                    });

                    _courseProxy.LearningProxy.StartCodeCheckTime();
                    // After the base init, the file's front and end parts and the first template
                    // code are converted with UnityTextToJsStr and passed to InitHomeworkCode.
                    CallJsCode("InitHomeworkCode", new Dictionary<string, object>
                    {
                        { "frontCode", studentCode[0].UnityTextToJsStr()},
                        { "endCode", studentCode[2].UnityTextToJsStr()},
                        { "templateCode", cppCommonInfo.codes[0].UnityTextToJsStr() }
                    });
                }
            }
            else
            {
                string codes = "";

                // In OJ mode, the split is replaced by the recorded code from the dispatcher, so
                // the file's own parts are not used here.
                if (IsOJ())
                {
                    studentCode = MortonUtils.CodeToArrayString(MortonHelper.GetMiChainDispatcher().CurrentDateMorton(Dravilix.Morton3D.Player.NotificationConstants.QUESTION_GET_RECORD_CODE));
                    codes = studentCode[1];
                }

                if (studentCode != null)
                {
                    codes = studentCode[1];
                    // A file's front or end part replaces frontCode or endCode only when its
                    // student part is empty and that part is non-empty. For parts ["X", "", ""],
                    // frontCode becomes "X" and endCode is kept.
                    if (studentCode[1].Length == 0 && studentCode[0].Length > 0)
                    {
                        frontCode = studentCode[0];
                    }
                    if (studentCode[1].Length == 0 && studentCode[2].Length > 0)
                    {
                        endCode = studentCode[2];
                    }
                }

                CallJsCode("InitCode", new Dictionary<string, object> {
                    { "codeType", 1 },
                    { "userId", _appProxy.UserId.ToString() },
                    { "frontCode", frontCode },
                    { "endCode", endCode },
                    { "studentCode", codes },
                    {"totalLine", _cppCodeCommonInfo.maxSolutionCodeRow },
                    { "tutorialIndex", 0 },
                    { "noPrint", codes.Contains("<no_print>") },
                    { "__placeholderMap", _cppCodeCommonInfo.placeholderMap }
                });

                _courseProxy.LearningProxy.StartCodeCheckTime();

                // This repeats the forced-run icon swap from InitDefaultCode through PrefabLoader.
                // In this path, the edit area is enabled only inside this branch.
                if (cppCommonInfo.beforeCommitForceRun)
                {
                    GLoader _btn_completeIcon = _btnComplete.GetChild("icon").asLoader;
                    _btn_completeIcon.icon = "My_code/canel";
                    _btn_completeIcon.url = "";
                    if (PrefabLoader.SpriteExist("My_code/canel"))
                    {
                        var (_, value) = await PrefabLoader.LoadSprite("My_code/canel");
                        _btn_completeIcon.texture = new NTexture(value);
                    }
                    var tempText = _btnComplete.GetChild("icon").asTextField;
                    tempText.text = "";
                    SetCodeEditAreaState(true);
                }
            }

            HotLog.Info($"codeIde is debug Mode = {isDebugMode} ide init success ");
            // ret is true only when the study-report merge above completed.
            return ret;

            // 内部本地函数：隐藏线 + 拆分代码
            void HideCodeContent(out string[] outStudentCode)
            {
                // hiddenContent is refreshed from the question template for SOFT outside homework,
                // or for OJ in debug mode; otherwise it keeps its previous value.
                if ((_cppCodeCommonInfo.ideType == PythonSoftIdeType.SOFT && !_isHomework)
                    || (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ && isDebugMode))
                {
                    hiddenContent = _courseProxy?.CurQuestion?.template?.hiddenContent;
                }

                // Part 1 of the split is the student code and is stored as projectDataCode. Parts
                // 0 and 2 are the front and end code, and part 4 is what IsCodeOrFileChanged
                // passes to IsScratchFileName.
                outStudentCode = MortonUtils.CodeToArrayString(bytesData);
                _cppCodeCommonInfo.projectDataCode = outStudentCode[1];

                if (!IsOJ())
                {
                    // For homework with inner init and win/lose code, only templateCode is cleared
                    // and the split is not cached. Otherwise the study report path is updated, the
                    // parts are cached per question id for the change checks, and the front and
                    // end code are taken from the BrocCodeIdeEditor component.
                    if (_isHomework && _cppCodeCommonInfo.isRunInnerInit && IsWinLoseCode())
                        _cppCodeCommonInfo.templateCode = string.Empty;
                    else
                    {
                        UpdateStudyReportFilePath(outStudentCode);
                        _customCodeDict[_courseProxy.CurQuestion.id] = outStudentCode;
                        SetFrontAndEndCode(BrocMonoBehaviour.Instance.GetComponent<BrocCodeIdeEditor>().frontCode, BrocMonoBehaviour.Instance.GetComponent<BrocCodeIdeEditor>().endCode);
                    }
                }
                else
                {
                    UpdateStudyReportFilePath(outStudentCode);
                }
            }
        }

        public async FSTask<bool> GetProjectData(byte[] Codes = null)
        {
            // Only a CPPCommonInfo is accepted; any other info object makes the method return
            // false before any file access.
            CPPCommonInfo cppCodecomInfo = _cppCodeCommonInfo as CPPCommonInfo;
            string localPath = "";

            if (cppCodecomInfo == null)
                return false;

            int codeType, maxLine = _cppCodeCommonInfo.maxSolutionCodeRow;
            // The greo path is built from the IDE type and the course, chapter and question ids.
            string greoPath = MortonHelper.GetGreoFilePath(cppCodecomInfo.ideType, cppCodecomInfo.courseId, cppCodecomInfo.chapterId, cppCodecomInfo.questionId);

            // The greo file is consulted only for OJ without a study report and outside homework.
            // isFromGreoSave records whether it was found, and the branch below reads that flag on
            // later calls.
            if (IsOJ() && !cppCommonInfo.IsExistStudyReport && !_isHomework)
            {
                if (ExtendIO.ExistFile(greoPath))
                {
                    localPath = greoPath;
                    cppCommonInfo.isFromGreoSave = true;
                }
                else
                    cppCommonInfo.isFromGreoSave = false;
            }

            // When a greo file was found, its student part (index 1) becomes studentCodeRetract.
            if (localPath.IsNotNullAndEmpty())
            {
                var readedBytes = ExtendIO.ReadBytes(localPath);
                if (readedBytes != null)
                {
                    var result = MortonUtils.CodeToArrayString(readedBytes);
                    studentCodeRetract = result[1];
                }
            }
            else if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.SOFT || (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ && !IsOJ()))
            {
                if (!_isHomework)
                {
                    // In this branch localPath is always empty, so a read happens only when an
                    // earlier call set isFromGreoSave and the file still exists.
                    if (localPath.IsNotNullAndEmpty() || (cppCodecomInfo.isFromGreoSave && ExtendIO.ExistFile(greoPath)))
                    {
                        var readedBytes = ExtendIO.ReadBytes(localPath.IsNotNullAndEmpty() ? localPath : greoPath);
                        if (readedBytes != null)
                        {
                            var result = MortonUtils.CodeToArrayString(readedBytes);
                            studentCodeRetract = result[1];
                        }
                    }
                }
            }

            // projectDataCode takes studentCodeRetract as it stands now, before Codes is decoded
            // below. The report is saved with -1, and the local file upload and delete start
            // without being awaited.
            if (Codes?.Length > 0)
            {
                _cppCodeCommonInfo.projectDataCode = studentCodeRetract;
                _courseProxy.LearningProxy.SaveReport(-1);
                _ = GetUploadFileAndDeleteFile(localPath);
            }

            // Homework with a root view uses codeType 6 and the homework line limit. Homework
            // without one uses 2, and any other case uses 1 with maxSolutionCodeRow.
            if (_isHomework == true)
            {
                if (_rootView != null)
                {
                    CPPCommonInfo cppInfo = _cppCodeCommonInfo as CPPCommonInfo;
                    codeType = 6;
                    maxLine = cppInfo.homeworkMaxSolutionCodeRow;
                }
                else
                    codeType = 2;
            }
            else
                codeType = 1;

            if (Codes?.Length > 0)
            {
                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    // The handler logs every JSON error but does not mark it handled, so the
                    // exception still reaches the catch below.
                    settings.Error = delegate (System.Object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                    {
                        HotLog.Error(args.ErrorContext.Error.Message);
                        HotLog.Error($"sender={sender}, {args.ErrorContext.Error.Message}");
                        return;
                    };

                    // Codes is decoded with Encoding.Default for the JSON. A version 128 template
                    // is Base64-decoded and optionally passed through CodeStringBuilder; any other
                    // version uses the raw bytes as UTF-8 text.
                    CttCreationIDEQuestionViewTemplate template = JsonConvert.DeserializeObject<CttCreationIDEQuestionViewTemplate>(System.Text.Encoding.Default.GetString(Codes), settings);
                    var unZipSuccess = false;
                    if (template.version == 128)
                    {
                        unZipSuccess = template.zIPSwitch;
                        var codeData = Convert.FromBase64String(template.code);
                        if (unZipSuccess)
                            studentCodeRetract = CodeStringBuilder(true, codeData);
                        else
                            studentCodeRetract = System.Text.Encoding.UTF8.GetString(codeData);
                    }
                    else
                        studentCodeRetract = System.Text.Encoding.UTF8.GetString(Codes);
                }
                catch (Exception e)
                {
                    // After a failure, studentCodeRetract keeps whatever the file read above gave
                    // it.
                    HotLog.Error($"GetProjectData studentCodes deserialize error msg={e.Message}");
                }

                if (!_isHomework)
                {
                    // Outside homework, unchanged code only hides the loader; evaluation continues
                    // below either way.
                    var isCodeChange = await IsCodeChanged();
                    if (!isCodeChange)
                        HideNetLoader();
                }

                if (studentCodeRetract.IsNotNullAndEmpty())
                {
                    // The saved line count is capped by maxLine unless maxLine is -1. With maxLine
                    // 20 and 35 usable lines, the report gets 20 while HighlightHelper still
                    // receives 35.
                    _courseProxy.LearningProxy.SaveReport(maxLine != -1 ? Math.Min(maxLine, StringUtils.GetAvailableCodeLineNum(studentCodeRetract)) : StringUtils.GetAvailableCodeLineNum(studentCodeRetract));
                    HighlightHelper.UpdateCodeMaxLine(_courseProxy.LearningProxy.StudyReportInProcess.courseId, _courseProxy.LearningProxy.StudyReportInProcess.chapterId, _courseProxy.CurQuestion.id, StringUtils.GetAvailableCodeLineNum(studentCodeRetract));
                }

                if (isDebugMode == false)
                {
                    // Outside debug mode, code with "<no_print>" or a free-creation question is
                    // judged by PlayDebugAfterRun. isDebugMode is set to true right after the call
                    // is made, so later calls take the debug paths.
                    if (studentCodeRetract.Contains("<no_print>") || cppCommonInfo.isFreeCreation)
                    {
                        PlayDebugAfterRun((result) =>
                        {
                            var rightSign = false;

                            bool isRight = result == ResultType.TypeRight;
                            QuestionGoldExtensions.SetRightgoldLabel(this, OnCloseRightView, isRight);

                            if (_courseProxy != null && _courseProxy.CurQuestion != null)
                            {
                                rightSign = true;

                                // StudyOver runs when the question count equals the chapter's list
                                // size or the position is the last index.
                                if (_classViewController.QuestionCount == _courseProxy.CurChapter.questionList.Count
                                    || _classViewController.QuestionPosition == _courseProxy.CurChapter.questionList.Count - 1)
                                    _classViewController.StudyOver(isRight, false);

                                ReportType studyReportType = isRight ? ReportType.RIGHT : ReportType.UNFINISH;
                                _ = _classViewController.StudyHomeworkReport(studyReportType, _courseProxy.LearningProxy.GetCodeCheckTime());
                            }
                        }, isDebugMode);
                        isDebugMode = true;
                    }
                    else
                    {
                        GetBehaviourRes((question, behaviourRec) =>
                        {
                            // The score is 1 only with zero ErrorCount2, and isRight requires
                            // IsRight to equal 1.
                            question.Score = (question.ErrorCount2 == 0) ? 1 : 0;
                            bool isRight = question.IsRight == 1;
                            // With exactly one hidden entry of line type, the score drops to 0
                            // when the student code contains that entry's first content string.
                            if (hiddenContent != null && hiddenContent.Count == 1)
                            {
                                bool isLine = ((JObject)hiddenContent[0]).Value<string>("type") == RuntimePlayerConst.Line;
                                if (isLine && studentCodeRetract.Contains((hiddenContent[0]["content"] as JArray)[0].ToString()))
                                    question.Score = 0;
                            }

                            if (ServerPath.WebCodeType != CppConstDefine.WebCodeType)
                                base.GetBehaviourRes();
                            if (CttAppConfig.IsMorton())
                                OnCnclickPass();
                            else
                                QuestionGoldExtensions.SetRightgoldLabel(this, OnCloseRightView, isRight);
                            SetJSScreenGoFront(true);
                            Facade.SendNotification(NotificationConstants.QuestionActions.QUESTION_BEFORE_RIGHT_STATE_SHOW);
                            if (gameFinishViewController != null)
                            {
                                gameFinishViewController._isRight = isRight;
                                gameFinishViewController.onConfirm = OnCloseRightView;
                                gameFinishViewController.OnUpdateRightState(question.Score);
                            }

                            // In the OJ web mode with template codes, the student code becomes the
                            // template's only code. Homework and non-homework differ only in
                            // IsNeedAnswer (2 or 1) and the event id fired.
                            if (cppCommonInfo.ideType == PythonSoftIdeType.OJ && (ServerPath.WebCodeType == CppConstDefine.WebCodeType))
                            {
                                if (_courseProxy.CurQuestion.template is CodeOJQuestionTemplate codeOJQuestionTemplate && codeOJQuestionTemplate.Codes != null && codeOJQuestionTemplate.Codes.Length > 0)
                                {
                                    RightState._isOJCompare = true;
                                    if (_isHomework)
                                    {
                                        _courseProxy.CurQuestion.template.Codes = new string[1] { studentCodeRetract };
                                        question.Codes = _courseProxy.CurQuestion.template.Codes;
                                        question.IsNeedAnswer = 2; CttEventManager.FireEvent(121000, _courseProxy.CurQuestion);
                                    }
                                    else
                                    {
                                        _courseProxy.CurQuestion.template.Codes = new string[1] { studentCodeRetract };
                                        question.Codes = _courseProxy.CurQuestion.template.Codes;
                                        question.IsNeedAnswer = 1;
                                        CttEventManager.FireEvent(101000, _courseProxy.CurQuestion);
                                    }
                                    // The answer is cleared, the score area is reset to no
                                    // addition and refreshed with the learning profile's score,
                                    // and the right state is set to 1.
                                    question.template.answer = null;
                                    gameFinishViewController.scoreArea.SetNewlyAdded(false);
                                    gameFinishViewController.scoreArea.SetAddLabel(0);
                                    gameFinishViewController.scoreArea.SetUpgradeText(0);
                                    gameFinishViewController.scoreArea.UpdateScoreView(RuntimePlayer.MortonRuntime.CurrentProfile("learning").scoreInfo.score, true);
                                    right.SetState(1, false);
                                    HideNetLoader();
                                }
                                else
                                {
                                    // Without template codes, the right state is 1 for a right
                                    // answer and -1 otherwise.
                                    right.SetState(isRight ? 1 : -1, false);
                                    HideNetLoader();
                                }

                                // The OJ path then asks JavaScript for the error message, checks
                                // whether the next OJ task can start, and closes the right view
                                // instead of showing the right frame.
                                CallJsCode("CallJSGetErrorResultMessage", "");
                                _courseProxy.LearningProxy.CheckCanStartOjNextTask();
                                OnCloseRightView();
                            }
                            else
                            {
                                // Other IDE types lock the editor, show the right frame, and start
                                // a delayed screenshot without awaiting it.
                                SetCodeEditAreaState(false);
                                ShowRightFrame();
                                _ = TakeScreenshotAfterSeveralFrame();
                            }
                            // Both paths report completion, using RIGHT only when isRight holds.
                            _ = _classViewController.StudyQuestionCompleteReport(isRight ? ReportType.RIGHT : ReportType.UNFINISH, _courseProxy.LearningProxy.GetCodeCheckTime());
                        });
                    }
                }
            }

            // The result is true when some student code was obtained by any path above.
            return studentCodeRetract.Length > 0;
        }

        public bool _isHintShowing { get; set; }
        public AbstractStageView StageView { get; set; }
        public int tutorialIndex { get; set; } = 0;

        public Action onWaitInput { get; set; }
        public Action<string, bool> onPrintTerminal { get; set; }
        public Action onClearConsole { get; set; }
        public Action<string> onRefreshCodeItem { get; set; }
        public Action OnStageSizeChange { get; set; }
        #endregion

        #region IDE ready 状态检测

        private void OnCreate_UIPartial()
        {
            // The root-level duplicate is hidden, and the title bar's button is the one wired up.
            var btn_submit2 = _rootView.GetChild("btn_oj_submit").asButton;
            btn_submit2.visible = false;

            btn_submit = _titleBar.GetChild("btn_oj_submit").asButton;  // 提交按钮

            // A click is ignored while the IDE is not ready or a next-question click is in
            // progress.
            btn_submit.onClick.Set(async () =>
            {
                if (!CheckIdeIsReady(true))
                {
                    return;
                }

                if (this.CodeCommonErrorInfo != null && this.CodeCommonErrorInfo.isClickNextIng)
                {
                    return;
                }

                // With a study report or a forced run, the first click before any run
                // (runClickTimes 0) outside an exam paper shows a prompt and runs the code as
                // "homework" instead of submitting. A later click goes on to submit.
                if (cppCommonInfo.IsExistStudyReport || cppCommonInfo.beforeCommitForceRun)
                {
                    if (runClickTimes == 0)
                    {
                        if (!IsExamPaper())
                        {
                            await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.MB_OK, "立即运行");
                            _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                            RunCode("homework");
                            return;
                        }
                    }
                }

                // Clicks within clickInternal seconds of the last accepted one are dropped.
                // lastOjClickTime is shared with the complete button, so a click on either
                // throttles both.
                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    await ClickOjSubmit();
                }
            });

            var btn_homework2 = _rootView.GetChild("btn_homework").asButton;
            btn_homework2.visible = false;
            _btnComplete = _titleBar.GetChild("btn_homework").asButton;
            // The commitState controller is reset to its first page when the button has one.
            _commitStateController = _btnComplete.GetController("commitState");
            if (_commitStateController != null)
                _commitStateController.selectedIndex = 0;

            // This uses the same guards, forced-run prompt and shared throttle as the submit
            // button, but leads to ClickSubmit.
            _btnComplete.onClick.Set(async () =>
            {
                if (!CheckIdeIsReady(true))
                {
                    return;
                }

                if (this.CodeCommonErrorInfo != null && this.CodeCommonErrorInfo.isClickNextIng)
                {
                    return;
                }

                if (cppCommonInfo.IsExistStudyReport || cppCommonInfo.beforeCommitForceRun)
                {
                    if (runClickTimes == 0)
                    {
                        if (!IsExamPaper())
                        {
                            await UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.MB_OK, "立即运行");
                            _courseProxy?.LearningProxy?.TrackRunCodeTipShow();
                            RunCode("homework");
                            return;
                        }
                    }
                }

                if (Time.time - lastOjClickTime > clickInternal)
                {
                    lastOjClickTime = Time.time;
                    await ClickSubmit();
                }
            });
        }

        private async FSTask ClickSubmit()
        {
            // The JS screen is brought to the front before any submission work.
            SetJSScreenGoFront(true);
            //优秀案例
            QuestionExcellentFinish excellentFinishProxy = (QuestionExcellentFinish)Facade.RetrieveProxy(QuestionExcellentFinish.NAME);
            // When the excellent-case proxy handles the finish, submission stops here before the
            // state is set to saving.
            if (excellentFinishProxy.DoExcellentFinish())
                return;

            // The state is set to SAVING before any report or upload starts.
            SetHomeworkState(WorkStatus.SAVING);

            // 误开保存界面的状态
            GLoader tempLoader = null;
            EmbeddedBrowser tempCreation = null;
            CreationCapture creationCapture = null;
            // The widget lookups are wrapped so that a missing child is logged instead of aborting
            // the submit. The variables left null are used only by HandleCreationUploadWorks.
            try
            {
                tempLoader = _classViewController.View.GetChild("bg_brand_loader").asComponentProxy.GetWrappedComponent().asLoader;
                tempCreation = (EmbeddedBrowser)(_classViewController.View.GetChild("creationBrandEmbeddedBrowser").asComponentProxy.Component as ComponentProxy.WebView).BaseComponent;
                creationCapture = _classViewController.View.GetChild("creationCapture").asComponentProxy.GetWrappedComponent() as CreationCapture;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                HotLog.Error("HandleCreationUploadWorks get widget failed, err=" + e.Message);
            }

            // 作品提交，单独处理
            async FSTask HandleCreationUploadWorks()
            {
                HotLog.Info("HandleCreationUploadWorks start");

                // hasBrand is true when the works brand string is non-empty. The ids are taken
                // from learningProxy at the moment of upload.
                bool hasBrand = !string.IsNullOrEmpty(CreationUtilities.GetWorksBrand());
                var courseId = learningProxy.CurQuestion.courseId;
                var chapterId = learningProxy.CurChapterId;
                var questionId = learningProxy.CurQuestionId;

                // 1. 位图缓存未开启，需要再截一张图发送作品服务；开启了就拿服务端返回的作品url
                if (!((CPPCommonInfo)cppCommonInfo).isScreenShotOpen)
                {
                    HotLog.Info("take screenshot start");

                    // The two identical commands bracket the capture and upload, so the works
                    // elements are hidden only while the screenshot is taken and uploaded.
                    tempCreation.ExecuteJs("_creationCommand(14003, {})"); // 隐藏作品元素

                    // The captured JPEG bytes are uploaded as an attachment under
                    // FileKey.VideoBrand.
                    var screenJpgBytes = await GetBrandImageData();
                    HotLog.Info($"take screenshot result {screenJpgBytes?.Length}");

                    // 隐藏成功后发生暂停时，恢复显示
                    tempLoader.visible = true;

                    // ProfileTask上传图片
                    await ogProfileTaskProxy.UploadAttachmentImage(FileKey.VideoBrand, screenJpgBytes);
                    tempCreation.ExecuteJs("_creationCommand(14003, {})"); // 恢复显示作品元素
                    HotLog.Info($"take screenshot end");
                }

                // 2. 上传作品缩略图
                if (hasBrand)
                {
                    // A mid-size PNG thumbnail is uploaded only when a brand exists.
                    var thumbnailPng = await CreationUtilities.GetBrandPngThumbnail(CreationUtilities.BrandThumbnailSizeMid); // thumbnails用于上传缩略图，缩略图size可以调降
                    await ogProfileTaskProxy.UploadAttachmentThumbnails(FileKey.Thumbnails, thumbnailPng);
                    HotLog.Info("upload thumbnails image end");
                }

                // 3. 上传作品到服务端
                ScratchWorkInfo.Brand brand = ((CPPCommonInfo)cppCommonInfo).brandInfo?.SetCoverUrl(ogProfileTaskProxy.uploadedUrl).SetThumbnails(ogProfileTaskProxy.uploadedUrls);
                // The brand gets the uploaded cover URL and thumbnails, and is null when brandInfo
                // is null. The uploader uses the QUESTION type and passes isDebugMode as the
                // lookback flag.
                WorksUploader worksUploader = new(WorksType.QUESTION, chapterId, questionId, brand, isLookBack: isDebugMode);
                var vsBrandResult = await worksUploader.StartUploadClick();
                // A failure dispatches MSG_SAVING_CREATION with the reason. A success stores the
                // work id as an int and the brand title on the study report.
                if (vsBrandResult.reason != TaskStatus.CNT_STATUS_SUCC)
                {
                    // 给客户端发送一个消息，客户端可以监听并给个提示
                    HotLog.Error($"Scratch 编辑器上传作品信息到服务器失败");
                    MessageManager.DispatcherMessage(MessageConst.Task.MSG_SAVING_CREATION,
                        new Dictionary<string, object> { { "reason", vsBrandResult.reason } });
                }
                else
                {
                    // 上传成功，拿到 workId 更新到 studyReport 上
                    learningProxy.SetStudentCodeWorkId(vsBrandResult.workId.ToInt());
                    learningProxy.SetWorkTitle(_cppCodeCommonInfo.brandInfo.title);
                    HotLog.Info($"HandleCreationUploadWorks success, workId={vsBrandResult.workId}");
                }
            }

            // With a study report, the timer is stopped and the code data fetched before anything
            // else.
            if (cppCommonInfo.IsExistStudyReport)
            {
                _courseProxy.LearningProxy.StopCodeCheckTime();
                await _courseProxy.GetCodeData(_cppCodeCommonInfo.ideType);
                // Completion is cleared only when IsStudentDone is explicitly false; a missing
                // LearningProxy yields null and skips it.
                if (_courseProxy.CurQuestion != null && _courseProxy.LearningProxy?.IsStudentDone() == false)
                {
                    _courseProxy.LearningProxy.ClearQuestionComplete(_courseProxy.CurQuestion);
                }

                // In controlled-click mode, the state is set to completed and the submit view is
                // shown without reporting or uploading.
                if (CttActionSenderProxy.IsNeedControllClick())
                {
                    SetHomeworkState(WorkStatus.COMPLETED);
                    GPopupMask.inst.UnSelect();
                    HideLower();
                    _courseProxy.LearningProxy.ShowSubmitView();
                    return;
                }

                // The report uses 2 for homework and 1 otherwise. The code file is uploaded only
                // when one is pending, and the report callback runs last.
                await _courseProxy.LearningProxy.ReportCodeIdeData(_isHomework ? 2 : 1);
                if (_courseProxy.LearningProxy.HasUploadCodeIdeFile())
                {
                    await _courseProxy.UploadCodeIdeFile();
                }

                cppCommonInfo.ReportSubmitCallback();
            }
            else
            {
                // Without a study report, confirmation happens only while the task status is DO.
                if (ogProfileTaskProxy.Status == TaskStatus.DO)
                {
                    // Confirmation needs a forced run, an exam paper or non-debug mode. Report is
                    // sent only with a forced run or homework, and only for the listed IDE types.
                    if (cppCommonInfo.beforeCommitForceRun || IsExamPaper() || !isDebugMode)
                    {
                        if (cppCommonInfo.beforeCommitForceRun || _isHomework)
                        {
                            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.SOFT || _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ
                                || _cppCodeCommonInfo.ideType == PythonSoftIdeType.PythonFPGAFor510
                                || _cppCodeCommonInfo.ideType == PythonSoftIdeType.INPUT
                                || _cppCodeCommonInfo.ideType == PythonSoftIdeType.SOFT_PRO)
                            {
                                ogProfileTaskProxy.Report(GetCodeType());
                            }
                        }

                        UploadThumbnail();
                        ogProfileTaskProxy.Confirm();
                        QuestionGoldExtensions.CloseRightView(this);
                    }
                }

                if (CttAppConfig.IsMorton())
                    _ = API.View.APP.UIModule.HandlePopGoldDialog(this);

                // Homework moves to the next state and waits for the screenshot. It then stops the
                // timer and marks the homework saved before writing the code and reports.
                if (_isHomework == true)
                {
                    // 保存作品在大作业中直接跳转到下一题
                    GotoNextMortonState(isHand: true);
                    await TakeScreenshotAfterSeveralFrame();
                    _courseProxy.LearningProxy.StopCodeCheckTime();
                    _isHomeworkSaved = true;
                    // With essay tips, templateCode is replaced by the student code.
                    if (HasEssayTips)
                        ((CPPCommonInfo)cppCommonInfo).templateCode = studentCodeRetract;

                    if (cppCommonInfo.ideType == PythonSoftIdeType.SOFT || cppCommonInfo.ideType == PythonSoftIdeType.OJ)
                    {
                        if (CttAppConfig.IsMorton())
                        {
                            // For SOFT or OJ in Morton, the template code moves into
                            // homeworkTemplateCode and the template's own copy is emptied.
                            _courseProxy.CurQuestion.homeworkTemplateCode = _courseProxy.CurQuestion.template.templateCode;
                            _courseProxy.CurQuestion.template.templateCode = "";
                        }
                    }

                    // prevProjectDataBytes is set from the current project bytes and then
                    // overwritten by the auto project data when that is non-empty.
                    if (!_curProjectDataBytes.IsNullOrEmpty() && gameFinishViewController != null)
                    {
                        gameFinishViewController.prevProjectDataBytes = _curProjectDataBytes;
                    }

                    learningProxy.SetStudentCode(studentCodeRetract);
                    learningProxy.CheckSameCode(studentCodeRetract);
                    var autoProjectData = _cppCodeCommonInfo.GetProjectData();

                    if (!autoProjectData.IsNullOrEmpty() && gameFinishViewController != null)
                    {
                        gameFinishViewController.prevProjectDataBytes = autoProjectData;
                    }
                    HotLog.Info("END_REPORT: " + DateTimeUtil.GetChinaTimestamp());

                    // Both the Python action report and the learning report are sent only when
                    // CheckAllQuestionsNotDone holds.
                    if (learningProxy.CheckAllQuestionsNotDone())
                    {
                        PythonAction.Report(isDebugMode);
                        learningProxy.Report(isDebugMode);
                    }

                    // In both branches the finish view and previous button are shown only when
                    // gameFinishViewController exists. With essay tips, the view is un-shortened
                    // and the next tip is set first.
                    if (gameFinishViewController != null)
                    {
                        gameFinishViewController.HideLower(hideSearch: false);
                        if (HasEssayTips)
                        {
                            ControllerShortView(bShort: false);
                            if (gameFinishViewController != null)
                            {
                                gameFinishViewController.ShowGameFinishView(this);
                                gameFinishViewController.ShowPrevBtn(this);
                            }
                            NextTipSetter.SetFreePracticeNextTip(isNext: false);
                        }
                        else
                        {
                            gameFinishViewController.ShowGameFinishView(this);
                            gameFinishViewController.ShowPrevBtn(this);
                        }
                    }
                    else
                    {
                        if (HasEssayTips)
                        {
                            ControllerShortView(bShort: false);
                            if (gameFinishViewController != null)
                            {
                                gameFinishViewController.ShowGameFinishView(this);
                                gameFinishViewController.ShowPrevBtn(this);
                            }
                            NextTipSetter.SetFreePracticeNextTip(isNext: false);
                        }
                        else
                        {
                            if (gameFinishViewController != null)
                            {
                                gameFinishViewController.ShowGameFinishView(this);
                                gameFinishViewController.ShowPrevBtn(this);
                            }
                        }
                    }

                    _courseProxy.SetHomeworkAction("");

                    // The upload-completed command is removed before the similarity result
                    // notification is sent.
                    Facade.RemoveCommand(NotificationConstants.OSS_FILES_UPLOAD_COMPLETED);

                    Facade.SendNotification(NotificationConstants.CHECK_SIMILARITY_RESULT, null, "");
                    // Completion continues when every question is either not done or done.
                    // Otherwise it only logs that the data was not fully stored.
                    if (learningProxy.CheckAllQuestionsNotDone() || learningProxy.CheckAllQuestionsDone())
                    {
                        Facade.SendNotification(Dravilix.Morton3D.Player.NotificationConstants.SERVER_REPORT_DONE);
                        // messageView is added to GRoot only when it is not already a child, and
                        // the children are re-sorted so it appears in order.
                        if (GRoot.inst.GetChildIndex(messageView) == -1)
                        {
                            GRoot.inst.AddChild(messageView);
                            messageView.visible = true;
                            GRoot.inst.SortChildren(GComponent.knownSortingCompare);
                        }
                        messageView.UpdateStatus("作业提交中", "分数统计中", true);
                        // 点击提交才生成相似度，所以相似度是点击提交的作业相似度
                        PythonAction.CheckSimilarity();
                        // 检测代码有没有修改，没修改就提示提醒
                        if (Profile.IsCodeNo_Tooltip())
                        {
                            // The tooltip box appears only when the learning profile matches the
                            // task template and the question has a non-empty "haveTooltip" habit.
                            if (ogProfileTaskProxy != null)
                            {
                                var profile = RuntimePlayer.MortonRuntime.CurrentProfile("learning");
                                if (profile != null && profile.id == ogProfileTaskProxy.currentTask.templateId)
                                {
                                    var prfleQuestion = profile.ProfileQuestion(_courseProxy.CurQuestion.id);
                                    if (prfleQuestion != null && prfleQuestion.extendsHabits.ContainsKey("haveTooltip"))
                                    {
                                        var hint = prfleQuestion.extendsHabits["haveTooltip"].ToStr();
                                        if (!String.IsNullOrEmpty(hint))
                                        {
                                            _ = API.View.APP.UIModule.MsgBox("", hint);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        HotLog.Info("遍历判断数据未全部存储成功！！！立即退出");
                    }

                    if (CttAppConfig.IsMorton())
                    {
                        // In Morton, a non-null report leads to storing the student code and
                        // starting the works upload without awaiting it. Other apps record the
                        // creation bytes instead.
                        StudyReport studyReport = ogProfileTaskProxy.Report(GetCodeType());
                        if (studyReport != null)
                        {
                            // 上传编辑器内容(作品分享群体页面作品作用)，同时发送作品到服务
                            _courseProxy.LearningProxy.SetStudentCode(studentCodeRetract);
                            _ = HandleCreationUploadWorks();
                        }
                    }
                    else
                    {
                        _classViewController.RecordCreations(_curProjectDataBytes);
                    }
                }
                else
                {
                    // Outside homework, the Python action report is sent and the method returns.
                    PythonAction.Report(isDebugMode);
                    if (_isHomework == false)
                        return;

                    _ = CloseRightView();
                }
            }
        }

        #endregion

        #region 属性

        public bool _isRunning { get; set; }  // 代码运行状态 判断用户是否有运行代码
        public bool _isRunningUIState { get; set; } // UI上是否在运行中状态
        public bool _isExecuteFinish { get; set; } // 代码运行是否结束
        public GGroup groupBtns { get; set; }
        /// <summary>
        /// Ready means all three conditions hold: the IDE is registered, the scratch IDE is ready,
        /// and no JS verification is running.
        /// </summary>
        public bool IdeIsReady => _isIdeRegisterReady && scratchIdeIsReady && !isJsVerifyIng; // 代码编辑器是否准备好 
        public bool isIdeFocus
        {
            get
            {
                return _isIdeFocus;
            }
            // Every assignment, even of an unchanged value, recomputes the stage input's enabled
            // state.
            set
            {
                _isIdeFocus = value;
                SetEnableStageInput();
            }
        }

        public CPPCommonInfo cppCommonInfo => _cppCodeCommonInfo;
        public static string CodeIDEServer
        {
            get
            {
                // Each read sets the static ServerPath before building the URL, so reading either
                // property changes PythonWebServer state. The two properties differ only in the
                // page name.
                PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                return PythonWebServer.GetHttpUrl() + "ide.html";
            }
        }

        private string CodeWebViewServer
        {
            get
            {
                PythonWebServer.ServerPath = CppConstDefine.WebCodeType;
                return PythonWebServer.GetHttpUrl() + "webview.html";
            }
        }

        // 是否在等待输入中
        public bool isWaitingInput { get; set; }

        // 代码的拆分
        public string frontCode { get; set; }
        public string endCode { get; set; }
        public string studentCodeRetract { get; set; }

        public bool isDebugMode { get; set; }
        public bool RestartBoxShow { get; set; }

        public EmbeddedBrowser IdeBrowser => _ideBrowser;

        public ClassViewController ClassViewController => _classViewController;

        public CodeCommonMission CodeCommonMission { get; set; }
        #endregion

        #region ICodeIdeViewController 接口实现

        /// <summary>
        /// The setter uses an as-cast, so any info object that is not a CPPCommonInfo is stored as
        /// null.
        /// </summary>
        public CodeCommonInfo CodeCommonInfo { get => _cppCodeCommonInfo; set => _cppCodeCommonInfo = value as CPPCommonInfo; }
        public bool isLargeStage { get; set; } = false;
        #endregion
        #region 难度设置 & 工具条

        public override FairyGUI.GComponent GetDifficultyCom() => _titleBar.GetChild("difficulty").asCom;

        public override void SetDifficultyVisible(bool visible)
        {
            _titleBar.GetController("showDifficulty").SetSelectedPage(visible ? "true" : "false");
        }

        public override void SetGoldVisible(bool visible)
        {
            _titleBar.GetController("showGold").SetSelectedPage(visible ? "true" : "false");
        }

        public override FairyGUI.GComponent GetGoldLabel() => _titleBar.GetChild("gold").asCom;
        #endregion

        #region UI交互等内容
        protected override void SetSubmitBtnSaving(bool saving)
        {
            // While saving, the button width follows the content group through a width relation.
            // ShowSubmitBtnSaveSuccess removes that relation again.
            var group = _btnComplete.GetChild("content").asGroup;
            _btnComplete.AddRelation(group, RelationType.Width);
            _btnComplete.GetController("saveState").SetSelectedPage(saving ? "saving" : "normal");
        }

        protected override void ShowSubmitBtnSaveSuccess()
        {
            var group = _btnComplete.GetChild("content").asGroup;
            _btnComplete.RemoveRelation(group, RelationType.Width);
            _btnComplete.GetController("saveState").SetSelectedPage("success");
        }

        #endregion

        private void OnRegister_UIPartial()
        {
            // Submit is visible only for OJ outside homework and free creation, and complete only
            // for homework.
            btn_submit.visible = _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ && !_isHomework && !_cppCodeCommonInfo.isFreeCreation;
            _btnComplete.visible = _isHomework;
            _ojRunStateContrl.selectedIndex = 1;
        }

        public override void UpdateGoldLabelType(Dravilix.Morton3D.Player.Question question)
        {
            base.UpdateGoldLabelType(question);
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                this.SetGoldLabelType(_isHomework ? "homeworkOJ" : "ojIde");
            }
        }

        public override int GetWrongTimes()
        {
            // Any template that is not a CodeQuestionTemplate, or a missing question, yields 0.
            if ((_courseProxy.CurQuestion?.template as CodeQuestionTemplate) is var codeQuestion && codeQuestion != null)
            {
                return codeQuestion.WrongTimes;
            }
            return 0;
        }

        public override void FillBehaviourInfo(Dravilix.Morton3D.Player.Question question)
        {
            if (question is not null && question.template is CodeQuestionTemplate codeQuestion)
            {
                // isFirstTry is 1 only when the question is right with an ErrorCount2 below 1.
                var behaviorInfo = new BehaviorInfo
                {
                    isFirstTry = (question.ErrorCount2 < 1 && question.IsRight == 1) ? 1 : 0
                };
                question.behaviorInfo = behaviorInfo;
            }
        }

        /// <summary>
        /// Patterns are tried in order, and the first match decides the result. Group 1 of the
        /// match must hold the reported line number.
        /// </summary>
        private string ReplaceRealCodeLine(string errorMsg, string[] pattern, bool isFromOj = false)
        {
            foreach (var item in pattern)
            {
                var consoleMatch = Regex.Match(errorMsg, item);
                if (consoleMatch.Success)
                {
                    string lineNum = consoleMatch.Groups[1].Value;
                    // TryParse sets value to 0 when the text is not a number, so the -100 start
                    // value never survives. Non-numeric captures take the else branch.
                    int value = -100;
                    int.TryParse(lineNum, out value);
                    IL2Log.Log("匹配的数字是: " + value.ToString(), TAG);
                    var realLineNumber = 0;

                    if (value != 0)
                    {
                        if (isFromOj)
                        {
                            realLineNumber = value;
                        }
                        else
                        {
                            var frontLineCount = 0;
                            string[] strCodeRet = null;

                            if (!string.IsNullOrEmpty(frontCode))
                            {
                                strCodeRet = frontCode.Split('\n');
                                frontLineCount = strCodeRet.Length;
                            }

                            if (strCodeRet != null)
                            {
                                if (string.IsNullOrEmpty(strCodeRet[strCodeRet.Length - 1])) frontLineCount--;
                            }

                            realLineNumber = value - frontLineCount;
                            
                            string codePattern = "(\\d+):(\\d+)";
                            // Every "n:m" pair in the message is rewritten to the corrected line
                            // with the original column. For example, "5:7" becomes "3:7".
                            errorMsg = Regex.Replace(errorMsg, codePattern, match =>
                            {
                                string fPattern = match.Groups[1].Value;
                                string sPattern = match.Groups[2].Value;

                                return $"{realLineNumber}:{sPattern}";
                            });
                        }
                    }
                    else
                    {
                        errorMsg = lineNum;
                    }

                    // The editor marks the computed line. The method then returns, so later
                    // patterns are not tried.
                    CallJsCode("AddErrorLine", realLineNumber.ToString(), true);

                    return errorMsg;
                }
            }

            return errorMsg;
        }

        private string CheckSystemError(string errorMsg, string[] linePattern, bool isJsToOJMode)
        {
            IL2Log.Log("错误信息" + errorMsg, TAG);

            // In OJ or debug mode, line numbers are kept as reported. The message is translated
            // only in JS-to-OJ mode.
            errorMsg = ReplaceRealCodeLine(errorMsg, linePattern, _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ || isDebugMode);

            if (isJsToOJMode)
            {
                errorMsg = IL2CppUtility.ReplaceTranslateMessage(errorMsg);
            }

            return errorMsg;
        }

        public async FSTask<bool> IsCodeOrFileChanged()
        {
            // When the project data needs rebuilding, the result is a change regardless of the
            // code.
            if (_courseProxy.LearningProxy.CheckRebuildProjectData())
            {
                return true;
            }

            // The report's code and error count are refreshed before the comparison.
            _courseProxy.LearningProxy.UpdateReportCodeAndErrorCount();
            if (_isHomework && _customCodeDict.ContainsKey(_courseProxy.CurQuestion.id))
            {
                var customStrData = _customCodeDict[_courseProxy.CurQuestion.id];
                // Unchanged requires the code to equal cached part 1 and part 4 to pass
                // IsScratchFileName. Anything else, or no cache entry, counts as changed.
                if (studentCodeRetract.Equals(customStrData[1]) && IsScratchFileName(customStrData[4]))
                {
                    HotLog.Info("作业题：代码未改变且对应编辑器内容无修改");
                    return false;
                }
                else
                    HotLog.Info("作业题，内容改变");
            }

            return true;
        }

        protected override FSTask<bool> IsCodeChanged()
        {
            // The checks run synchronously and their results are wrapped with FSTask.FromResult.
            // The order is: rebuild, template comparison, same-code switch, then the per-question
            // cache.
            if (_courseProxy.LearningProxy.CheckRebuildProjectData())
            {
                return FSTask.FromResult(true);
            }

            // For SOFT or OJ outside homework, code equal to the template with a passing template
            // file name counts as unchanged.
            if ((_cppCodeCommonInfo.ideType == PythonSoftIdeType.SOFT || _cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ) && !_isHomework)
            {
                if (studentCodeRetract.Equals(_cppCodeCommonInfo.templateCode) && IsScratchFileName(_cppCodeCommonInfo.templateFileName))
                    return FSTask.FromResult(false);
            }

            // When the same-code check is off, any code counts as changed.
            if (_courseProxy.LearningProxy.GetCheckSameCode() == false)
                return FSTask.FromResult(true);

            var customCodes = _customCodeDict;
            var customPath = _customCodeFilePath;

            // The cached parts and _customCodeFilePath are looked up by the current question id.
            // Both the code and the stored path must match for the code to count as unchanged.
            if (customCodes.Count != 0 && customCodes.ContainsKey(_courseProxy.CurQuestion.id))
            {
                if (studentCodeRetract.Equals(customCodes[_courseProxy.CurQuestion.id][1]) && IsScratchFileName(customPath[_courseProxy.CurQuestion.id]))
                {
                    HotLog.Info("代码未改变且对应编辑器内容无修改");
                    return FSTask.FromResult(false);
                }
                else
                {
                    HotLog.Info("内容改变");
                }
            }

            return FSTask.FromResult(true);
        }

        private void InitBroswer_Mobile(EmbeddedBrowser browser)
        {
        }
    }
}
