/*
 * Partial class that covers three areas of the C++ code view: the configurable H5 entry button
 * with its audio, the online-judge run and result panel, and the hooks for rule variables and
 * extra judging. An H5 button is created from config in InitH5Button, shown either after a delay
 * or once _codeErrorCount reaches a threshold, and removed by DestroyH5Button. An OJ run goes from
 * RunOJCode to RunJSErrorOJCode, which sends the code and config as a positional array, records
 * pass counts and the stderr state, installs js_Call_CS_OJRunningFinished, and then awaits
 * ParseOJLocalResult. ParseOJLocalResult rebuilds per-case statuses, formats the error text, and
 * invokes that callback once. OnPrintOJTerminal and the two list renderers draw the result, and
 * the sample combo box fills the stdin field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using VeryFS.Utilities.Async;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using AudioModule = VeryFS.Framework.Runtime.AudioModule;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Sends the grammar config bytes to the page function window.setGrammarConfigContent and
        /// waits for it to finish. When jsContent is null, it only logs the resource path. On both
        /// branches the callback is invoked with true, and the method returns true.
        /// </summary>
        private async FSTask<bool> InitGrammarConfigEx(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent, Action<bool> onGrammarConfigReady)
        {
            string txtDefineString = string.Empty;
            if (jsContent != null)
            {
                var defineModifyResult = await embeddedBrowser.ExecuteScriptAsync("window.setGrammarConfigContent", jsContent);
                txtDefineString = defineModifyResult as string;
            }
            else
            {
                HotLog.Error("《语法配置 JS 文件加载失败 请检查资源是否存在》 resourcePath:" + jsPath, TAG);
            }
            var isSuccess = true;
            onGrammarConfigReady?.Invoke(isSuccess);
            HotLog.Info("语法配置 JS 文件加载成功");
            return true;
        }

        // ===== H5按钮展示规则 =====
        private bool IsH5DisplayByErrorCount(H5ButtonConfig cfg)
            => string.Equals(cfg?.buttonDisplayRule, H5DisplayRuleByErrorCount, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Matches the delayed error-count rule without regard to case; a null config compares as
        /// null and never matches. The errors-only rule uses the same kind of check on the line
        /// above.
        /// </summary>
        private bool IsH5DisplayByDelayErrorCount(H5ButtonConfig cfg)
            => string.Equals(cfg?.buttonDisplayRule, H5DisplayRuleByDelayErrorCount, StringComparison.OrdinalIgnoreCase);

        // 需要走"错误次数达标→延时"路径：HB5 或 HB6
        private bool H5NeedErrorCountPath(H5ButtonConfig cfg) =>
            IsH5DisplayByErrorCount(cfg) || IsH5DisplayByDelayErrorCount(cfg);

        // 需要走"延时展示"路径：除纯错误次数规则外均进入
        private bool H5NeedDelayPath(H5ButtonConfig cfg) =>
            !IsH5DisplayByErrorCount(cfg);

        /// <summary>
        /// Resets the show flags and the error counter before it reads any config, so a page that
        /// is re-entered starts clean even when the button is disabled. It then builds the button
        /// and places it in the root view. If the rule needs it, it starts the delayed display
        /// right away rather than waiting for the first compile result.
        /// </summary>
        private void InitH5Button()
        {
            _h5ButtonShown = false;
            _h5ErrorCountShowScheduled = false;
            _codeErrorCount = 0;
            var cfg = _cppCodeCommonInfo?.h5ButtonConfig;
            if (cfg == null || !cfg.enable) return;

            // 根据动画风格选择包内按钮组件
            var styleKey = cfg.animationStyle?.ToUpper();
            // The style is upper-cased first, so "swing" and "Swing" both pick JinNangSwing. A
            // null or unknown style falls to the default jump component.
            string btnName = styleKey switch
            {
                // 耍耍动画风格
                "SWING" => "JinNangSwing",
                // 闪光动画风格
                "SCALE" => "JinNangPulse",
                // 跳动动画
                "JUMP" => "JinNangJump",
                // 默认跳动动画
                _ => "JinNangJump"
            };
            // If the PythonIDE package does not have the component, the method stops here and no
            // button exists, so every later show call returns without effect.
            _btnJinNang = UIPackage.CreateObject("PythonIDE", btnName)?.asCom;
            if (_btnJinNang == null) return;

            // 加载图标
            var loader = _btnJinNang.GetChild("icon")?.asLoader;
            if (loader != null && !string.IsNullOrEmpty(cfg.buttonImageUrl))
            {
                var url = cfg.buttonImageUrl;
                // A resolved resource entry takes priority over the raw URL. The raw URL still has
                // to be non-empty to reach this branch.
                if (cfg.btnImageRes != null)
                    url = cfg.btnImageRes.GetResourcePath();
                loader.url = url;
            }

            var screenW = GRoot.inst.width;
            var screenH = GRoot.inst.height;
            // Centres the button on the configured point and keeps it fully on screen. For
            // example, with x = 100 and width 80 the left edge is 60, and on a 1000-wide root it
            // is clamped to the range 0 to 920.
            var px = Mathf.Clamp(cfg.x - _btnJinNang.width * 0.5f, 0, screenW - _btnJinNang.width);
            var py = Mathf.Clamp(cfg.y - _btnJinNang.height * 0.5f, 0, screenH - _btnJinNang.height);
            _btnJinNang.SetXY(px, py);
            // 每次进入应先隐藏，防止页面栈返回时显示脏状态
            _btnJinNang.visible = false;

            // The click handler captures cfg, so it keeps using the config read here even if
            // _cppCodeCommonInfo is replaced later. With an empty url the click does nothing.
            _btnJinNang.onClick.Add(() =>
            {
                if (!string.IsNullOrEmpty(cfg.url))
                {
                    var finalUrl = RuleActionMediator.BuildH5ParamUrl(cfg.url, VeryFacade.Instance, null);
                    RuleActionMediator.OpenH5Popup(VeryFacade.Instance, finalUrl);
                }
            });

            // Inserting at the stage index plus one draws the button just above the stage child.
            // Without a stage child it goes to index 0, behind everything else.
            var stage = _rootView.GetChild("stage");
            if (stage != null)
                _rootView.AddChildAt(_btnJinNang, _rootView.GetChildIndex(stage) + 1);
            else
                _rootView.AddChildAt(_btnJinNang, 0);

            // Rules that include error counting only log here; the actual show waits for
            // TryShowH5ButtonByErrorCount to see the threshold reached.
            if (H5NeedErrorCountPath(cfg))
                HotLog.Info($"[H5Button] 展示规则={cfg.buttonDisplayRule}，含错误次数触发，阈值={cfg.buttonDisplayErrorCount}，达标后延时={cfg.delaySecondsForErrorCount}s");

            // 进入即触发延时，避免等待下一次编译回调
            if (H5NeedDelayPath(cfg))
            {
                // Any rule other than the pure error-count rule enters this branch, so the
                // delayed-error-count rule is armed by both time and error count, and whichever
                // fires first shows the button. The delayed call is not awaited.
                if (cfg.delaySeconds > 0)
                    ShowH5ButtonAfterDelayAsync(cfg.delaySeconds);
                else
                    ShowH5Button();
            }
        }

        /// <summary>
        /// Shows or schedules the button once _codeErrorCount reaches buttonDisplayErrorCount. For
        /// example, with a threshold of 3, a count of 2 returns early, and a count of 3 with a
        /// 5-second delay sets the scheduled flag and starts the timer. The flag stops later errors
        /// from starting a second timer.
        /// </summary>
        private void TryShowH5ButtonByErrorCount()
        {
            if (_h5ButtonShown || _h5ErrorCountShowScheduled || _btnJinNang == null) return;
            var cfg = _cppCodeCommonInfo?.h5ButtonConfig;
            if (cfg == null || !cfg.enable) return;
            if (!H5NeedErrorCountPath(cfg)) return;
            if (_codeErrorCount < cfg.buttonDisplayErrorCount) return;

            if (cfg.delaySecondsForErrorCount > 0)
            {
                _h5ErrorCountShowScheduled = true;
                HotLog.Info($"[H5Button] 代码错误累计={_codeErrorCount} 达到阈值={cfg.buttonDisplayErrorCount}，{cfg.delaySecondsForErrorCount}s 后展示入口");
                ShowH5ButtonAfterDelayAsync(cfg.delaySecondsForErrorCount);
            }
            else
            {
                HotLog.Info($"[H5Button] 代码错误累计={_codeErrorCount} 达到阈值={cfg.buttonDisplayErrorCount}，展示入口");
                ShowH5Button();
            }
        }

        /// <summary>
        /// The entry audio is stopped before the null check, so a loaded sound is released even
        /// when no button was ever created. Both flags are reset only when a button existed.
        /// </summary>
        private void DestroyH5Button()
        {
            StopH5EntryAudio();
            if (_btnJinNang == null) return;
            _btnJinNang.RemoveFromParent();
            _btnJinNang.Dispose();
            _btnJinNang = null;
            _h5ButtonShown = false;
            _h5ErrorCountShowScheduled = false;
        }

        /// <summary>
        /// The _h5ButtonShown guard makes repeated calls from the delay path and the error-count
        /// path show the button, play the activate transition and start the audio only once.
        /// </summary>
        private void ShowH5Button()
        {
            if (_btnJinNang == null || _h5ButtonShown) return;
            _h5ButtonShown = true;
            _btnJinNang.visible = true;
            _btnJinNang.GetTransition("activate")?.Play();

            var cfg = _cppCodeCommonInfo?.h5ButtonConfig;
            HotLog.Info("[H5Button] ShowH5Button，入口音频 url=" + cfg?.buttonAudioUrl);
            // 展示入口时播放入口音频
            if (cfg != null && !string.IsNullOrEmpty(cfg.buttonAudioUrl))
            {
                PlayH5EntryAudioAsync(cfg.buttonAudioUrl);
            }
        }

        /// <summary>
        /// Waits for the given seconds and then checks that the rule node is still active. If it is
        /// not, it clears the scheduled flag so a later error count can schedule again.
        /// ShowH5Button still returns without effect if the button was destroyed during the wait.
        /// </summary>
        private async FSTask ShowH5ButtonAfterDelayAsync(float seconds)
        {
            await FSTask.Delay(TimeSpan.FromSeconds(seconds));

            // 延后展示期间可能被规则节点取消，需再次检查收口条件
            if (_rule.IsNodeActivated == false)
            {
                _h5ErrorCountShowScheduled = false;
                HotLog.Info("[H5Button] 延时触发时规则节点已停用，跳过入口展示");
                return;
            }

            ShowH5Button();
        }

        /// <summary>
        /// The URL is recorded before any check, so StopH5EntryAudio can unload it later even if
        /// playback is skipped. A sound that is already loaded plays at once; otherwise it is
        /// loaded, the rule state is checked again, and the sound is played or unloaded.
        /// </summary>
        private async FSTask PlayH5EntryAudioAsync(string url)
        {
            _h5EntryAudioUrl = url;
            if (_rule == null || _rule.IsNodeActivated == false)
            {
                HotLog.Info("[H5Button] 规则节点已停用，跳过入口音频播放");
                return;
            }

            // 音频已预加载时优先复用缓存，避免每次进入都走网络
            if (AudioModule.IsSoundExists(url))
            {
                // Errors from playback are swallowed on purpose, so an audio failure never stops
                // the button from appearing.
                try { AudioModule.PlaySound(url); } catch { }
                return;
            }

            try
            {
                await AudioModule.LoadSoundAsync(url);
            }
            catch (Exception e)
            {
                HotLog.Warn($"[H5Button] 入口音频加载失败 url={url} err={e.Message}");
                return;
            }

            // 加载完成前规则可能已被取消，需再次判断
            if (_rule == null || _rule.IsNodeActivated == false)
            {
                HotLog.Info("[H5Button] 音频加载完成时规则节点已停用，跳过播放");
                // Unloads the sound that was just loaded when the node was turned off during the
                // load, so it is not kept in the cache.
                try { AudioModule.UnloadSound(url); } catch { }
                return;
            }

            try { AudioModule.PlaySound(url); } catch { }
        }

        /// <summary>
        /// Unloads only a sound that still exists in the audio module, then forgets the URL so a
        /// second call does nothing.
        /// </summary>
        private void StopH5EntryAudio()
        {
            if (string.IsNullOrEmpty(_h5EntryAudioUrl)) return;
            if (AudioModule.IsSoundExists(_h5EntryAudioUrl))
            {
                AudioModule.UnloadSound(_h5EntryAudioUrl);
            }
            _h5EntryAudioUrl = null;
        }

        /// <summary>
        /// Local mode applies only in testing builds, and only when there is no access token or the
        /// user id is 0.
        /// </summary>
        private bool isLocalMode => AppDefines.IsTesting && (string.IsNullOrEmpty(_appProxy.AccessToken) || _appProxy.UserId == 0);

        /// <summary>
        /// Creates the extra-judging helper only once and wires the terminal print, stop, pass and
        /// failure callbacks into it. Later calls return true without initialising it again.
        /// </summary>
        public bool InitJsCCExJudging()
        {
            if (cppExJudging == null)
            {
                cppExJudging = new CppJsCCExJudging(isLocalMode,
                    _appProxy,
                    new Action<string, bool>(PrintToTerminal),
                    new Action(StopRunJudging),
                    new Action(CppJsExJudgingPassAciton),
                    new Action<string, bool, bool, string>(PrintError2TerminalAfterJudgingFaild));
                return cppExJudging.InitJsCCExJudging();
            }
            return true;
        }

        private void StopRunJudging()
        {
            StopRun(false);
        }

        protected async FSTask StartJsCcExJudging(string code)
        {
            await RunJsCcExJudging(code);
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. It ends the run UI, waits for the
        /// pass animation, and only then commits the answer with the cached builder.
        /// </summary>
        private async void CppJsExJudgingPassAciton()
        {
            ExcutePythonFinish();
            await ShowPass();
            AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
            TryCommitCurrentQuestionAnswer(builder, true, false);
        }
        /// <summary>
        /// Any status other than the pass and fail strings leaves isScratchExJudgingSuccess
        /// unchanged, but the scratch stage is still marked finished. A failure with a non-blank
        /// message also sets isExJudgingStageErr.
        /// </summary>
        private void OnCppJsExJudgingScratchEnd(string statusStr, string msgStr)
        {
            if (statusStr == "过关")
            {
                cppExJudging.isScratchExJudgingSuccess = true;
            }
            else if (statusStr == "没过关" || statusStr == "失败")
            {
                CombineErrorToTerminalAndErrorBox(msgStr, false, false, null, true);
                cppExJudging.isScratchExJudgingSuccess = false;
                cppExJudging.isExJudgingStageErr = !string.IsNullOrWhiteSpace(msgStr);//管理员报错断言
            }

            cppExJudging.isJsCppExJudgingScratchFinish = true;
        }

        private void PrintError2TerminalAfterJudgingFaild(string log, bool isCheckAfter = false, bool isError = false,
            string defaultCheckAfterMsg = "")
        {
            CombineErrorToTerminalAndErrorBox(ParseExJudingErrorLog(log), isCheckAfter, isError, defaultCheckAfterMsg, true);
        }

        /// <summary>
        /// Returns the log unchanged, so the failure text reaches the terminal exactly as the
        /// judger produced it.
        /// </summary>
        private string ParseExJudingErrorLog(string log)
        {
            return log;
        }

        /// <summary>
        /// Turns raw compiler output into ParsedError entries. If no compiler prefix is found, the
        /// whole text becomes a single entry at line and column -1. Otherwise the lines that match
        /// any of the four filter regexes are dropped and the rest go to ParseErrorLines.
        /// </summary>
        public static OJParserErrorResult ParseCppErrorString(string warnings, int lineCount = 0, bool isJsToOJMode = false, bool ojError = true, string splitChar = "[^|^]")
        {
            OJParserErrorResult errorResult = new OJParserErrorResult();

            string warningErrorPrex = "";
            if (ojError)
            {
                // The prefix is matched against the full text before the note cut below. Its value
                // is used here only to tell whether compiler-style output is present.
                Match match = MainCppErrorRegex.Match(warnings);
                warningErrorPrex = match.Success ? match.Value : string.Empty;
            }
            else
            {
                warningErrorPrex = "temp.cpp:";
            }
            // Everything from the first "note:" onward is cut off. For example, "a.cpp:3: error:
            // x\nnote: y" keeps only "a.cpp:3: error: x\n".
            if (warnings.Contains("note:"))
            {
                int notePos = warnings.IndexOf("note:", StringComparison.Ordinal);
                warnings = warnings.Substring(0, notePos);
            }
            // An empty prefix with empty text does not return here. It falls through to the loop,
            // finds no lines, and gets the placeholder entry below.
            if (string.IsNullOrEmpty(warningErrorPrex))
            {
                if (!string.IsNullOrEmpty(warnings))
                {
                    return new OJParserErrorResult
                    {
                        Info = warnings,
                        ParsedErrors = new List<ParsedError>{new ParsedError()
                    {
                        ColumnNumber = -1,
                        LineNumber = -1,
                        WarningMsgStrs = warnings
                    }
                        }
                    };
                }
            }

            var lines = warnings.Split(new string[] { "\n" }, StringSplitOptions.None);
            var intMainRegex = IntMainRegex;
            var globalScopeRegex = GlobalScopeRegex;
            var noteWarningRegex = NoteWarningRegex;
            var removeContentRegex = RemoveContentRegex;
            List<string> parserErrorList = new List<string>();
            // 过滤掉"int main"开始到"^  ^"结束的错误信息
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (!intMainRegex.IsMatch(line) &&
                    !globalScopeRegex.IsMatch(line) &&
                    !noteWarningRegex.IsMatch(line)
                    && !removeContentRegex.IsMatch(line))
                {
                    line = removeContentRegex.Replace(line, "");
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        parserErrorList.Add(line);
                    }
                }

            }
            errorResult.ParsedErrors = new List<ParsedError>();
            // ParseErrorLines receives errorResult by ref and fills ParsedErrors and Info from the
            // kept lines. When every line was filtered out, a single placeholder entry is used
            // instead, with the text "代码执行错误" if the warnings were empty.
            if (parserErrorList.Count != 0)
            {
                ParseErrorLines(parserErrorList, ref errorResult);
            }
            else
            {
                errorResult.ParsedErrors = new List<ParsedError>{new ParsedError()
            {
                ColumnNumber = -1,
                LineNumber = -1,
                WarningMsgStrs = string.IsNullOrEmpty(warnings) ? "代码执行错误" : warnings
            } };

            }
            return errorResult;
        }

        /// <summary>
        /// Runs the local judge on the request payload, rebuilds case and overall statuses, formats
        /// the error text, and serialises the result for the page. finalCsData stays empty when
        /// there is no payload or parsing throws. The pending completion callback is then taken and
        /// invoked with whatever was produced.
        /// </summary>
        private async FSTask ParseOJLocalResult(JsonData ojData, bool isOnlyPrint, bool isRun, int lineCount = 0, bool isJsToOJMode = false, string jsEngineInfo = "")
        {
            string[] terminalMsgs = new string[] { };
            string finalCsData = string.Empty;
            OJParserErrorResult errorDetailInfo = new OJParserErrorResult();
            // Uses request_result when present. Otherwise a non-blank result field gives the
            // placeholder "{}", and having neither gives null, which skips judging entirely.
            var judgeRequestResult = ojData["request_result"] == null ? (ojData["result"] != null && !string.IsNullOrEmpty(ojData["result"].ToString().Trim()) ? "{}" : null) : ojData["request_result"].ToJsonString();
            if (judgeRequestResult != null)
            {
                // This await is outside the try, so an exception from the local judge propagates
                // to the caller instead of being logged.
                var parsedResultObject = await LocalOJProxy.JudgeCommitCode(judgeRequestResult);
                string csStdout = string.Empty;
                string csError = string.Empty;
                OJRunConfig ojRunConfig = default;
                try
                {
                    var parserResultObject = ParserCommitCodeResult(judgeRequestResult);
                    ojRunConfig = parserResultObject.ojRunConfig;
                    csStdout = parserResultObject.stdoutString;
                    if (string.IsNullOrEmpty(csStdout)) csStdout = "";
                    csError = ojData["stderr"]?.ToString();
                    // Falls back to compile_output only when stderr is missing or whitespace, so a
                    // compile error still reaches errInfo.
                    if (string.IsNullOrEmpty(csError?.Trim()) && ojData["compile_output"] != null)
                    {
                        csError = ojData["compile_output"].ToString();
                    }

                    if (parsedResultObject != null)
                    {
                        var resultCaseCount = parsedResultObject.resultCases.Length;
                        for (int i = 0; i < resultCaseCount; i++)
                        {
                            var resultCase = parsedResultObject.resultCases[i];
                            // Each case gets status 3 when its result is 0 and 4 otherwise, with
                            // the AC or WA description to match.
                            resultCase.ojStatus = resultCase.result == 0 ? 3 : 4;
                            resultCase.statusDescription = resultCase.result == 0
                                ? OJStatusInfo.AcStatusDescription
                                : OJStatusInfo.WaStatusDescription;
                        }

                        // No cases at all is read as a compile error; the run is accepted only
                        // when every case passed, otherwise it is a wrong answer (4).
                        var allCasesPassed = parsedResultObject.resultCases.All(c => c.result == 0);
                        // For example, results [0,0] give AC, results [0,1] give status 4, and an
                        // empty case array gives the compile-error code.
                        parsedResultObject.ojStatus = resultCaseCount == 0 ? OJStatusInfo.CeStatusCode : (allCasesPassed ? OJStatusInfo.AcStatusCode : 4);
                        parsedResultObject.statusDescription = resultCaseCount == 0
                            ? OJStatusInfo.CeStatusDescription
                            : (allCasesPassed ? OJStatusInfo.AcStatusDescription : OJStatusInfo.WaStatusDescription);
                        parsedResultObject.errInfo = csError;
                        parsedResultObject.status = parsedResultObject.ojStatus;

                        var testerResult = new OJParserResult()
                        {
                            ojRunConfig = ojRunConfig,
                            requestErrorStatus = OJRequestErrorStatus.NoError,
                            parsedResult = parsedResultObject
                        };

                        csError = string.Empty;

                        // The raw error text goes through ParseCppErrorString only when the new
                        // error format is not enabled for this result. In that case
                        // errorDetailInfo holds the parsed lines and csError becomes their Info.
                        if (parsedResultObject.errInfo != null && !EnableNewError(parsedResultObject))
                        {
                            var parserResult = ParseCppErrorString(parsedResultObject.errInfo, lineCount, isJsToOJMode, true);
                            errorDetailInfo = parserResult;
                            csError = parserResult.Info;
                        }
                        else
                        {
                            csError = parsedResultObject.errInfo;
                        }

                        // The commit result is reported only when free compilation access is off.
                        if (!LocalOJProxy.IsFreeCompilationAccess)
                        {
                            Send_JudgeCodeCommitResult(code, testerResult);
                        }

                        finalCsData = LocalOJProxy.ParsedResultJsonString(testerResult);
                    }
                    else
                    {
                        terminalMsgs = new string[1] { "代码判题出现错误" };

                        if (!LocalOJProxy.IsFreeCompilationAccess)
                        {
                            // With free access off and extra-judging info present, this returns
                            // before the terminal output and the completion callback below are
                            // produced.
                            if (ojData["jsExJudingInfo"] != null)
                            {
                                return;
                            }
                        }

                        finalCsData = LocalOJProxy.OutputString(terminalMsgs[0]);
                    }

                    // Builds the terminal text only if the branch above set nothing: a stdout
                    // header, stdout, a stderr header, then the formatted error.
                    if (terminalMsgs.Length == 0)
                    {
                        terminalMsgs = new string[] { "=== 终端输出 ================", csStdout, "\n=== 错误输出 ================", csError };
                    }

                }
                catch (Exception e)
                {
                    HotLog.Error(e);
                }
            }

            // The callback is cleared before it is invoked, so it runs at most once per run, even
            // if the callback itself starts another run. UpdateSixTuple runs before it with the
            // current code.
            var callback = js_Call_CS_OJRunningFinished;
            js_Call_CS_OJRunningFinished = null;
            UpdateSixTuple(code);
            callback?.Invoke(finalCsData);
        }

        string GetOJInputAreaValue()
        {
            if (_outputInputField != null)
            {
                return _outputInputField.text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Puts a marker comment line in front of the stored pre-code, shows the progress UI, and
        /// shows the local runner only outside local mode. It then runs with the code field and
        /// jsErrorInfo.
        /// </summary>
        private async FSTask<string> RunOJCode(Action<bool> runComplete, bool isJsToOJMode = false)
        {
            var preCode = _CppPreGround;
            var caoncatPreCode = "//输入补充代码\r\r" + preCode;
            string runResultString = "";
            ShowProgree();
            if (!isLocalMode)
            {
                ShowOJLocalRunner();
            }
            runResultString = await RunJSErrorOJCode(runComplete, caoncatPreCode, code, 0, isJsToOJMode, jsErrorInfo);
            return runResultString;

        }

        /// <summary>
        /// Sends the code and question config to the judge mediator and reads the JSON reply. An
        /// error reply either closes the progress UI and returns "" or prints the message and falls
        /// back to CommitCodeAndGetResult. A success reply records counts, installs the completion
        /// callback and awaits ParseOJLocalResult.
        /// </summary>
        private async FSTask<string> RunJSErrorOJCode(Action<bool> runComplete, string caoncatPreCode, string code, int lineCount = 0, bool isJsToOJMode = false, string jsEngineErrorInfo = "")
        {
            string preCode = caoncatPreCode;

            var source_code = preCode;
            if (jsErrorInfo != null)
            {
                source_code = source_code + "\n\r" + "//0" + "\n" + preCode;
            }
            var tableName = _tablename;
            var questionId = _questionId;
            var courseTaskId = _CourseTaskId;
            var userId = GetUserId(false);
            var userPresetDataId = _userPresetDataId;
            var currentOS = AppDefines.CurrentOS;
            var operatingSystem = SystemInfo.operatingSystem;
            var hasPicture = _cppCodeCommonInfo.hasPicture;
            var stdin = _cppCodeCommonInfo.stdin;
            var judgeQuestionType = _cppCodeCommonInfo.judgeQuestionType;
            var caseId = _cppCodeCommonInfo.CaseId;
            object language = "";
            object timeLimit = 0;
            if (_cppCodeCommonInfo.configInfo != null)
            {
                language = _cppCodeCommonInfo.configInfo.language;
                timeLimit = _cppCodeCommonInfo.configInfo.timeLimit;
            }
            var isLimitCommitJudged = _appProxy.IsLimitCommitJudged;
            // SendCodeAndConfigData takes its arguments by position, so the order of these 18
            // entries must match what it reads. language and timeLimit stay "" and 0 when
            // configInfo is null.
            var parameters = new object[] { source_code, tableName, questionId, courseTaskId, userId, userPresetDataId, currentOS, operatingSystem, hasPicture, stdin, judgeQuestionType, caseId, language, timeLimit, isLimitCommitJudged, true, "0", "_" };
            string runResultString = await OJ2CSSendMediator.SendCodeAndConfigData(parameters, isLocalMode, code, caoncatPreCode);
            if (!string.IsNullOrEmpty(runResultString))
            {
                try
                {
                    JsonData json = JsonMapper.ToObject(runResultString);
                    if (json["error"] != null && (bool)json["error"] == true)
                    {
                        // When error_code is also true, the progress UI is closed and "" is
                        // returned. Otherwise runResultString keeps the raw reply text.
                        if (json["error_code"] != null && (bool)json["error_code"] == true)
                        {
                            CloseOJRunningProgree();
                            return "";
                        }
                        else
                        {
                            var errorMsg = json["errorMsg"]?.ToString();
                            AddTerminalTextAndScroll(errorMsg);
                            // The commit is started but not awaited, so this method returns before
                            // the fallback commit finishes.
                            CommitCodeAndGetResult(code).Forget();
                        }
                    }
                    else
                    {
                        if (json["result"] != null)
                        {
                            CloseOJRunningProgree();
                            runResultString = json["result"].ToJsonString();
                            // Pass counts and the extra-judging strings are stored only for a run
                            // with a JS error or during JS extra judging. A missing count key
                            // becomes 0, and a missing string key leaves the previous field value
                            // in place.
                            if (jsErrorInfo != null || cppExJudging.isJsCppExJudging)
                            {
                                if (json["passCaseCount"] != null)
                                {
                                    passCaseCount = (int)json["passCaseCount"];
                                }
                                else
                                {
                                    passCaseCount = 0;
                                }
                                if (json["caseCount"] != null)
                                {
                                    caseCount = (int)json["caseCount"];
                                }
                                else
                                {
                                    caseCount = 0;
                                }
                                cpperrormsg = jsErrorInfo;
                                if (json["scratchExJudingInfo"] != null)
                                {
                                    scratchExJudingInfoString = (string)json["scratchExJudingInfo"];
                                }
                                if (json["jsErrorExJudingInfo"] != null)
                                {
                                    jsErrorExJudingInfoString = (string)json["jsErrorExJudingInfo"];
                                }
                                if (json["jsExJudingInfo"] != null)
                                {
                                    jsExJudingInfoString = (string)json["jsExJudingInfo"];
                                }
                                if (json["jsExJudingComareInoformationInfo"] != null)
                                {
                                    jsExJudingComareInoformationInfoString = (string)json["jsExJudingComareInoformationInfo"];
                                }
                                if (json["tableHeadString"] != null)
                                {
                                    tableHeadString = (string)json["tableHeadString"];
                                }
                            }

                            // Counts only the passing cases at the start of the list and stops at
                            // the first failure. For example, results [0,0,1,0] give 2.
                            if (json["result"] != null && json["result"]["resultCases"] != null)
                            {
                                var item = json["result"]["resultCases"];
                                currentPassCaseCount = 0;
                                for (int count = 0; count < item.Count; count++)
                                {
                                    var resultCase = item[count];
                                    if ((int)resultCase["result"] == 0)
                                    {
                                        currentPassCaseCount++;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                currentPassCaseCount = 0;
                            }
                            // The stderr state is 0 when there is no stderr key, 1 for non-blank
                            // stderr without ">> ", and 2 for blank stderr or stderr that contains
                            // ">> ".
                            _NotStdErrorStatus = 0;
                            if (json["stderr"] != null)
                            {
                                var stdErrStr = json["stderr"].ToString();
                                if (!string.IsNullOrWhiteSpace(stdErrStr))
                                {
                                    if (stdErrStr.Contains(">> "))
                                    {
                                        _NotStdErrorStatus = 2;
                                    }
                                    else
                                    {
                                        _NotStdErrorStatus = 1;
                                    }
                                }
                                else
                                {
                                    _NotStdErrorStatus = 2;
                                }
                            }
                            // Installed before ParseOJLocalResult is awaited, because that method
                            // takes and clears this callback when it finishes.
                            this.js_Call_CS_OJRunningFinished = (str) =>
                            {
                                SendStatisticsComparatetive();
                                IsLimitCommitJudged = true;
                                OJRunningFinishedMainFunction(runComplete, str);
                            };
                            await ParseOJLocalResult(json, true, false, lineCount, isJsToOJMode);
                        }
                        else
                        {
                            HotLog.Error("执行出错");
                        }
                    }
                }
                catch (Exception e)
                {
                    // On an exception, runResultString keeps whatever it last held, which may
                    // already be the result JSON.
                    HotLog.Error(e);
                }
            }

            return runResultString;
        }

        /// <summary>
        /// Sets the output panel to the terminal height minus the input area and a fixed margin of
        /// 120. For example, a 600-high terminal and a 150-high input area give 330.
        /// </summary>
        void CalculateOJListHeight()
        {
            RefreshListHeight(_ojOutputList);
            float bottomHeight = _terminalView.size.y;
            float currentOJRunOutputWidth = _ojRunOutputCom.size.x;
            _ojRunOutputCom.SetSize(currentOJRunOutputWidth, bottomHeight - _codeInputArea.height - 120);
        }

        public CodeCommonErrorInfo CodeCommonErrorInfo { set; get; }

        void ResetOJContentList(GList list)
        {
            list.numItems = 0;
            list.ResizeToFit();
        }

        /// <summary>
        /// Fills the OJ result panel. currentCppErrorInfo is set first because SetOJCompileState
        /// reads it for the header. SetOJCompileState also clears outputMsgList, so the new
        /// messages are assigned only after that call.
        /// </summary>
        void OnPrintOJTerminal(string[] errorMsgs, OJCompileRunState ojCompileState, CPPErrorInfo cppErrorInfo)
        {
            currentCppErrorInfo = cppErrorInfo;
            _ojOutputList.numItems = 0;
            errorMsgs = IL2CppUtility.ReplaceLastSymbol(errorMsgs);
            SetOJCompileState(ojCompileState);

            var result = _OjCommitResult.asCom.GetChild("result");
            var tail = _ojRunOutputCom.asCom.GetChild("tail");
            string resultStr = PythonSoftUtil.GetResultShow(cppErrorInfo.result);
            // Green is used only when errorType is 0 and compilation did not fail. Every other
            // case shows the result in orange.
            string styleStr = cppErrorInfo.errorType == 0 && ojCompileState != OJCompileRunState.compileFailed ? $"[color=#08AF24]{resultStr}[/color]" : $"[color=#FA5000]{resultStr}[/color]";
            string tailMsg = "[color=#666666]代码运行结束[/color]";
            if (ojCompileState == OJCompileRunState.compileFailed)
            {
                if (string.IsNullOrEmpty(cppErrorInfo.errorInfo) || cppErrorInfo.errorInfo == "otherSignaled")
                {
                    tailMsg = "[color=#FA5000]程序运行错误,自动结束运行[/color]";
                }
                else
                {
                    tailMsg = "[color=#FA5000]代码中有错误,自动结束运行,\n请认真检查代码。[/color]";
                }
            }
            else
            {
                tailMsg = "[color=#666666]代码运行结束[/color]";
            }
            tail.text = tailMsg;
            result.asTextField.text = styleStr;
            // These lookups expect the sample item list to have at least three children, in the
            // order pass count, score, and time/memory.
            var sample_passCt = _sampleItemList.GetChildAt(0).asCom.GetChild("sample_passCount");
            sample_passCt.asTextField.text = cppErrorInfo.passCaseCount.ToString() + "/" + cppErrorInfo.caseCount.ToString();
            var sample_scoreCt = _sampleItemList.GetChildAt(1).asCom.GetChild("sample_scoreCount");
            sample_scoreCt.asTextField.text = cppErrorInfo.totalScore.ToString();
            var sample_memoryCt = _sampleItemList.GetChildAt(2).asCom.GetChild("sample_memory_Count");
            // 取耗时最大的样例显示耗时/内存
            if (cppErrorInfo.resultCases != null && cppErrorInfo.resultCases.Length != 0)
            {
                // Shows the time of the slowest case and that case's memory. Memory is multiplied
                // by 1024 before formatting, so 2048 becomes 2,097,152 bytes.
                var maxResultCase = cppErrorInfo.resultCases.OrderByDescending(x => x.timeused).FirstOrDefault();
                if (maxResultCase != null)
                {
                    sample_memoryCt.asTextField.text = $"{maxResultCase.timeused}ms/{IL2CppUtility.FormatBytes((long)(maxResultCase.memoryused * 1024))}";
                }
            }
            else
            {
                // With no per-case data, the overall time and memory cost strings are shown as
                // they are.
                sample_memoryCt.asTextField.text = cppErrorInfo.timeCost + "/" + cppErrorInfo.memoryCost;
            }
            if (!_ojRunOutputCom.visible) _ojRunOutputCom.visible = true;
            outputMsgList = errorMsgs;

            _ojOutputList.numItems = outputMsgList.Length;
            if (errorMsgs != null && errorMsgs.Length < 1)
            {
                _ojOutputList.numItems = 0;
            }
            // The sample list is resized only when case data exists, so a null array leaves the
            // rows from the previous run.
            if (cppErrorInfo.resultCases != null)
            {
                _sampleRunList.numItems = cppErrorInfo.resultCases.Length;
            }

            _ojOutputList.ResizeToFit();
        }

        /// <summary>
        /// Clears the message list and output rows, then selects the controller page whose index
        /// equals the enum value. For a failed compile, the header reads "运行错误" when errorInfo is
        /// empty or "otherSignaled", and "编译失败" otherwise.
        /// </summary>
        void SetOJCompileState(OJCompileRunState ojCompileRunState)
        {
            outputMsgList = null;
            ResetOJContentList(_ojOutputList);
            _ojRunStateContrl.selectedIndex = (int)ojCompileRunState;
            if (ojCompileRunState == OJCompileRunState.compileFailed)
            {
                //编译错误
                if (_ojHeaderText != null)
                {
                    string titleString = "运行错误";
                    if (currentCppErrorInfo != null)
                    {
                        if (string.IsNullOrEmpty(currentCppErrorInfo.errorInfo) || currentCppErrorInfo.errorInfo == "otherSignaled")
                        {
                            titleString = "运行错误";
                        }
                        else
                        {
                            titleString = "编译失败";
                        }
                    }
                    _ojHeaderText.text = titleString;
                }
            }
        }

        /// <summary>
        /// Caches the OJ panel children, binds the two list renderers and the sample combo box, and
        /// spaces the summary items. It must run before any OJ output is printed, because the other
        /// methods here use these fields without null checks.
        /// </summary>
        void OnCreate_OJPartial()
        {
            _ojRunOutputCom = _terminalView.GetChild("OJRunOutputCom").asCom;
            _ojRunStateContrl = _ojRunOutputCom.GetController("ojRunState");
            _ojHeaderText = _ojRunOutputCom.GetChild("head").asTextField;
            _ojOutputList = _ojRunOutputCom.GetChild("ojOutputList").asList;
            _ojOutputList.itemRenderer = OJOutputListRender;
            ojInputSampelGbox = _codeInputArea.GetChild("InputSample").asComboBox;
            ojInputSampelGbox.onChanged.Add(() => OnComboBoxChanged());
            _OjCommitResult = _ojRunOutputCom.asCom.GetChild("OjCommitResult").asCom;
            _sampleRunList = _OjCommitResult.GetChild("sample_run_list").asList;
            _sampleRunList.itemRenderer = OJSampleListRender;
            _sampleItemList = _OjCommitResult.GetChild("Sample_ItemList").asList;
            float widthOfSpace = _sampleItemList.GetChildAt(0).asCom.width;
            float widthOfScore = _sampleItemList.GetChildAt(1).asCom.width;
            float widthOfMemory = _sampleItemList.GetChildAt(2).asCom.width;
            // Splits the free width into the two gaps between the three items, with a minimum of
            // 5. For example, a 600-wide list with three 150-wide items gives a gap of 75.
            float totalGapWidth = (_sampleItemList.width - (widthOfSpace + widthOfScore + widthOfMemory)) / 2;
            _sampleItemList.columnGap = (int)totalGapWidth < 5 ? 5 : (int)totalGapWidth;
            var loader = _outputInputFieldCom.scrollPane.vtScrollBar.GetChild("grip");
            loader.minHeight = 35;
            if (_terminalView != null)
            {
                // The OJ list height is recalculated on terminal resize only while the list is
                // visible.
                _terminalView.onSizeChanged.Add(() =>
                {
                    IL2Log.LogOnline("终端Size变化" + _terminalView.size.ToString(), TAG);
                    if (_ojOutputList != null)
                    {
                        if (_ojOutputList.visible)
                        {
                            CalculateOJListHeight();
                        }
                    }

                });
            }
            outputMsgList = null;
        }

        /// <summary>
        /// Ignores indexes that fall outside the current case array, which can happen if numItems
        /// is stale. Each row shows its 1-based sample number, time, memory, and AC or WA.
        /// </summary>
        void OJSampleListRender(int index, GObject item)
        {
            if (!(currentCppErrorInfo.resultCases != null && currentCppErrorInfo.resultCases.Length != 0) || index > currentCppErrorInfo.resultCases.Length - 1) return;
            var subResult = currentCppErrorInfo.resultCases[index];
            var title = item.asCom.GetChild("sample_title");
            title.text = $"样例{index + 1}:   " + subResult.timeused + "ms/" + IL2CppUtility.FormatBytes((long)(subResult.memoryused * 1024));
            var sample_result = item.asCom.GetChild("sample_result");
            string resultStr = subResult.result == 0 ? "AC" : "WA";
            string style = subResult.result == 0 ? $"[color=#08AF24]{resultStr}[/color]" : $"[color=#FA5000]{resultStr}[/color]";
            sample_result.text = $"结果:   " + style;
        }
        /// <summary>
        /// Adds each rendered item's height to the list height. The last item hides its icon, takes
        /// the exact height of its text, and triggers ResizeToFit. Other items get 28 extra units
        /// only when their height still equals the text height, so re-rendering an item does not
        /// add the padding twice.
        /// </summary>
        void OJOutputListRender(int index, GObject item)
        {
            if (!(outputMsgList != null && index >= 0 && index < outputMsgList.Length)) return;
            var component = item.asCom;
            GTextField renderTextField = component.GetChild("title").asTextField;
            var icon = item.asCom.GetChild("icon");
            renderTextField.autoSize = AutoSizeType.Height;
            renderTextField.text = outputMsgList[index];
            _ojOutputList.height += item.height;
            if (index >= outputMsgList.Length - 1)
            {
                icon.visible = false;
                item.height = renderTextField.height;
                _ojOutputList.ResizeToFit();
            }
            else
            {
                icon.visible = true;
                if (Mathf.Approximately(item.height, renderTextField.height))
                    item.height = renderTextField.height + 28;
            }
        }

        /// <summary>
        /// Sets the list height to the sum of its child heights before ResizeToFit.
        /// </summary>
        void RefreshListHeight(GList glisy)
        {
            float totalSize = 0f;
            for (int i = 0; i < glisy.numChildren; i++)
            {
                totalSize += glisy.GetChildAt(i).height;
            }
            glisy.height = totalSize;
            glisy.ResizeToFit();
        }

        /// <summary>
        /// Fills the combo box with "样例1", "样例2" and so on, one per sample input. selectedIndex is
        /// set to -1 so the prompt text shows and picking the first sample still raises a change.
        /// With no samples the combo box is hidden.
        /// </summary>
        void OnRegister_OJPartial()
        {
            List<string> inputSampleTextSources = _cppCodeCommonInfo.inputSampleTextSource;
            if (inputSampleTextSources != null && inputSampleTextSources.Count > 0)
            {
                string[] nameSource = new string[_cppCodeCommonInfo.inputSampleTextSource.Count];
                for (int i = 0; i < _cppCodeCommonInfo.inputSampleTextSource.Count; i++)
                {
                    nameSource[i] = "样例" + (i + 1).ToString();
                }
                ojInputSampelGbox.items = nameSource;
                ojInputSampelGbox.selectedIndex = -1;
                ojInputSampelGbox.text = "一键输入样例";
                ojInputSampelGbox.visible = true;
            }
            else
            {
                ojInputSampelGbox.visible = false;
            }
        }

        /// <summary>
        /// The selected index maps directly to inputSampleTextSource. The chosen text replaces the
        /// stdin field, the field is resized, and the click is tracked.
        /// </summary>
        void OnComboBoxChanged()
        {
            int selectIndex = ojInputSampelGbox.selectedIndex;
            if (selectIndex < 0) return;
            var name = ojInputSampelGbox.items[selectIndex];
            int sampleSourceIndex = selectIndex;
            _outputInputField.text = _cppCodeCommonInfo.inputSampleTextSource[sampleSourceIndex];
            UpdateInputFieldSize(_outputInputField);
            _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_sampleinput_click");
        }

        /// <summary>
        /// Resets the panel state, clears the stdin field and drops the error info when the view is
        /// removed.
        /// </summary>
        void OnRemove_OJPartial()
        {
            SetOJCompileState(OJCompileRunState.none);
            _outputInputField.text = "";
            UpdateInputFieldSize(_outputInputField);
            outputMsgList = null;
            this.CodeCommonErrorInfo = null;
        }

        /// <summary>
        /// Grows the field to its text height but never below minHeight. It scrolls to the bottom
        /// when there is text and to the top when the field is empty.
        /// </summary>
        void UpdateInputFieldSize(GTextInput gTextInput)
        {
            if (gTextInput == null) return;
            var str = gTextInput.text;
            float height = CalculateTextFieldHeight(gTextInput, str);
            gTextInput.SetSize(gTextInput.size.x, height > gTextInput.minHeight ? height : gTextInput.minHeight);

            _outputInputFieldCom.scrollPane.SetPercY(string.IsNullOrEmpty(gTextInput.text) ? 0 : 1, true);
        }

        /// <summary>
        /// Measures wrapped text height with a single hidden text field that is reused on every
        /// call. Its font, size and width are copied from the input each time, so the height
        /// matches how the input wraps.
        /// </summary>
        float CalculateTextFieldHeight(GTextInput inputTextField, string text)
        {
            if (tempOJInputfieldSizeCaluculate == null)
                tempOJInputfieldSizeCaluculate = new GTextField();
            tempOJInputfieldSizeCaluculate.text = text;
            tempOJInputfieldSizeCaluculate.textFormat.size = inputTextField.textFormat.size;
            tempOJInputfieldSizeCaluculate.textFormat.font = inputTextField.textFormat.font;
            tempOJInputfieldSizeCaluculate.width = inputTextField.width;
            tempOJInputfieldSizeCaluculate.autoSize = AutoSizeType.Height;
            return tempOJInputfieldSizeCaluculate.height;

        }

        /// <summary>
        /// Polls the scroll wheel every frame and ignores it while the pointer flag
        /// isOJInputfieldMouseRollOut is set.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            var wheelValue = UnityEngine.Input.GetAxis("Mouse ScrollWheel");
            if (wheelValue != 0)
            {
                if (isOJInputfieldMouseRollOut)
                {
                    return;
                }
                OnMouseWheel(wheelValue);
            }

        }

        /// <summary>
        /// Works only in OJ input mode and after the measuring field exists. A focused field
        /// scrolls 300 times faster: a wheel value of 0.1 moves it 30 units, against 0.1 when
        /// unfocused. A positive value scrolls up.
        /// </summary>
        void OnMouseWheel(float wheelValue)
        {
            if (!isOJInput) return;
            if (tempOJInputfieldSizeCaluculate != null)
            {
                if (_outputInputFieldCom != null)
                {
                    if (_outputInputFieldCom.scrollPane != null)
                    {
                        if (_outputInputField.focused)
                        {
                            _outputInputFieldCom.scrollPane.posY -= wheelValue * 300;
                        }
                        else
                        {
                            _outputInputFieldCom.scrollPane.posY -= wheelValue;
                        }
                    }
                }

            }
        }

        // ========== RuleProxy 变量服务 ==========

        private void RegisterRuleServiceVars()
        {
            // Registration runs again on every node activation, so each handler is removed before
            // it is added. This keeps a single subscription per event.
            var rule = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (rule == null) return;

            rule.OnNodeActivated -= OnRuleNodeActivated;
            rule.OnNodeActivated += OnRuleNodeActivated;
            rule.OnActiveVarsChanged -= OnRuleActiveVarsChanged;
            rule.OnActiveVarsChanged += OnRuleActiveVarsChanged;

            // 若初始化时规则已命中，立即初始化活跃变量
            if (!rule.IsLoaded || !rule.IsNodeActivated) return;

            // code.* 变量
            if (rule.ShouldProduceVar("code.")) {
                // Resets the error counter together with publishing the initial values, so the
                // code.errorCount shown and the counter used for the H5 threshold start from 0.
                _codeErrorCount = 0;
                EventManager.FireEvent("code.result", "");
                EventManager.FireEvent("code.duration", "0");
                EventManager.FireEvent("code.errorCount", "0");
                HotLog.Info("[RuleProxy] code.* 变量初始化完成");
            }

            if (rule.ShouldProduceVar("button.clicked")) {
                EventManager.FireEvent("button.clicked", "false");
                HotLog.Info("[RuleProxy] button.clicked 初始化完成");
            }
        }

        /// <summary>
        /// Removes both handlers when the proxy is still available; otherwise it does nothing.
        /// </summary>
        private void UnregisterRuleServiceVars()
        {
            var rule = Facade.RetrieveProxy("RuleProxy") as RuleProxy;
            if (rule != null) {
                rule.OnNodeActivated -= OnRuleNodeActivated;
                rule.OnActiveVarsChanged -= OnRuleActiveVarsChanged;
            }
        }

        /// <summary>
        /// The node id is only logged. Each activation re-runs registration, which re-initialises
        /// the code.* and button.clicked variables.
        /// </summary>
        private void OnRuleNodeActivated(int nodeId)
        {
            HotLog.Info($"[RuleProxy] 节点激活回调 nodeId={nodeId}");
            RegisterRuleServiceVars();
        }

        private void OnRuleActiveVarsChanged()
        {
        }
    }
}
