/*
 * Keeps the per-question state of the new C++/Python IDE and runs the regex rule checks on the
 * student's code. That state covers lesson settings, run, debug and stage flags, and help-usage
 * and error counters. InitRegConfigFromJSFile has to run first to create the rule config; until
 * then both checks find no config and return null. CheckRegBeforePlay strips the preset front and
 * rear lines, refuses code whose presets were changed, then applies ruleRegN and ruleRegY.
 * CheckRegAfterPlay strips presets leniently and applies errReg (only after a failed run),
 * noticeRegN and noticeRegY, each returning the first rule's tip or null when nothing fires.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using Scripts.Hotfix.Proxies;
using Object = System.Object;

namespace Scripts.Hotfix
{
    public partial class CPPNewCommonInfo : CodeCommonInfo
    {
        /// <summary>The prefab type of the machine the IDE runs for (its name, e.g. a student machine's).</summary>
        public PriFabTypeBean priFabTypeBean = new PriFabTypeBean();

        /// <summary>
        /// Help-usage counters; InitPromptData sets all five to zero together with the three
        /// wrong-answer counters.
        /// </summary>
        public int tipClickCount;
        public float tipPageCostSec;
        public int stemClickCount;
        public int playbackVideoClickCount;
        public int analyzeAudioClickCount;
        /// <summary>
        /// 重点提示
        /// </summary>
        public Highlight[] highlights;
        /// <summary>
        /// 回看视频
        /// </summary>
        public PlaybackVideo playbackVideo;
        public CorrectType correctType;
        public bool stageOpen;
        public TerminalMode terminalMode;
        public ChineseAndEnglishVerify chinesAndEnglishVerify;
        public InputCursorMode inputCursorMode;
        public string version;
        /// <summary>
        /// Needed, together with IsJsScratchMode and the global GlobalDefine switch, for
        /// IsJsCCScratchUseOjJudging to be true.
        /// </summary>
        public bool IsUseStageDecoupling;

        public bool isEnableDebugMode;
        public bool isEnableStudentDebugBreakpoint;
        public bool isAllLineDebugMode;
        public List<int> defaultDebugPoints;
        public string defaultDebugPointsMd5;//检测defaultDebugPints变化
        public string debugBlackListUrl;
        public bool variableMonitorEnabled;
        public bool submitPass;
        public string draftDebugPoints;
        public string draftDebugPointsMd5;

        // Lesson settings and run state that the C++ view controller reads and sets.
        [JsonIgnore]
        public CourseProxy CourseProxy { get; set; }
        public bool enableFdAlarm;
        public bool fullScreenCodeTurtle;
        public bool hidePrintBoxResult;
        public bool isCanRun;
        public bool isEditHomework;
        public bool isRemoteCCSDKCheck;
        public bool isSameDay;
        public bool isSwitchCompile;
        public bool needRawCode;
        public bool saveRunWindowScreen;
        public bool useFrontendCacheResult;
        public bool useSegmentParsingJs;
        public bool IdeHardwareIsAvailable;
        public bool IdeIsActiveHardware;
        /// <summary>0 when the lesson does not commit by itself once finished.</summary>
        public int FinishAutoCommit;
        public int spaceIndentCount;
        public int studentExtraIndentCount;
        public string plotPixMap;
        public string sb3Token;
        public string sb3UploadUrl;
        public string sessionId;
        public string classId;
        public string lessonId;
        public string chapterName;
        public string editableCode;
        public string curRunCodeDir;
        public string cacheFile;
        public string kernal;
        public string CurrentHttpURL;
        public string SubmitLoseParam;
        // The run configuration handed to the compile service.
        public string studentKey;
        public string studentId;
        public string token;
        public string type;
        public string apiEnv;
        public string appChannel;
        public string appVersion;
        public string chainId;
        public string deviceFlag;
        public string extendJson;
        public string programType;
        public string srcProjectCode;
        public PythonEditType editType;
        public CcCompilationType compilationType;
        public PbdDisplayShowMode PbdDisplayShowMode;

        // State of the question in the new C++/Python IDE that the view controller keeps here.
        public string templateCode;
        public bool isTemplateCode;
        /// <summary>"languagetask" or "componenttask"; empty when not set.</summary>
        public string ideTaskType = string.Empty;
        public bool isLightMode;
        public bool maxAssistance;
        public bool isLoadingWithLocalCache;
        public bool isInCloudCode;
        public bool isEnableForceChangeToCloud;
        public bool isScratch;
        public bool hasModifyAnswer;
        public string currentStudentCode = string.Empty;
        public int lineCount;
        public string openFilePath;
        public string projectHomeworkId;
        public string workDraftUrl;
        public string stageWaterText;
        public string courseICON;
        public string experimentName;
        public string businessTypeName;


        /// <summary>
        /// Null until InitRegConfigFromJSFile runs. codeCommonRegConfig and CPPRegConfig both
        /// return this same object, and both checks skip every rule while it is null.
        /// </summary>
        private CPPNewRegConfig _codeCommonRegConfig;

        /// <summary>
        /// Resets the help-usage counters and the judge, compile and stage-JS wrong counts to zero;
        /// other state, such as highlights or debug points, is left as it is.
        /// </summary>
        public void InitPromptData()
        {
            tipClickCount = 0;
            tipPageCostSec = 0;
            stemClickCount = 0;
            playbackVideoClickCount = 0;
            analyzeAudioClickCount = 0;
            JudgeWrongNumber = 0;
            CompileWrongNumber = 0;
            StageJsWrongNumber = 0;
        }

        /// <summary>
        /// True only when a run-result video URL and an sb3 URL are both non-empty and the question
        /// is a homework.
        /// </summary>
        public bool IsExistStudyReport => !string.IsNullOrEmpty(runResultVideoUrl) && isHomework && !string.IsNullOrEmpty(sb3Url);
        /// <summary>
        /// Chains three switches: stage decoupling on this question, the pure-JS stage mode (stage
        /// open, PtoS IDE, sb3 URL set) and the global GlobalDefine flag.
        /// </summary>
        public bool IsJsCCScratchUseOjJudging => IsUseStageDecoupling && IsJsScratchMode && GlobalDefine.isCppJsCCReplaceScratchJudging;
        /// <summary>
        /// Adds two data checks to IsJsCCScratchUseOjJudging: a decoupling type other than 0 (the
        /// field starts at 1) and a positive OJ problem id.
        /// </summary>
        public bool IsJsCCScratchUseOJJudgingValid => IsJsCCScratchUseOjJudging && stageDecouplingType != 0 && ojProblemId > 0;

        /// <summary>
        /// OJ判题的模式下答题过程中的舞台模式
        /// </summary>
        public bool IsOJScratchMode => stageOpen && ideType == PythonSoftIdeType.OJ && !string.IsNullOrEmpty(sb3Url);

        /// <summary>
        /// 纯JS判题的模式下答题过程中的舞台模式
        /// </summary>
        public bool IsJsScratchMode=> stageOpen && ideType == PythonSoftIdeType.PtoS && !string.IsNullOrEmpty(sb3Url);

        /// <summary>
        /// CC判题的模式下答题过程中的舞台模式
        /// </summary>
        public bool IsCCScratchMode => stageOpen && ptoSUseCCMode && !string.IsNullOrEmpty(sb3Url);

        #region CodeCommonInfo

        /// <summary>
        /// Exposes the C++ config through the base type, so base code sees the same object the
        /// checks below use; null before InitRegConfigFromJSFile.
        /// </summary>
        public override CodeCommonRegConfig codeCommonRegConfig => _codeCommonRegConfig;

        public CPPNewRegConfig CPPRegConfig => _codeCommonRegConfig;

        /// <summary>
        /// 从数据中初始化
        /// </summary>
        /// <param name="json"></param>
        /// <param name="isByMorton"></param>
        public override void SetDataFromJson(string json, bool isByMorton = false)
        {
            // Adds no parsing of its own; every field filled from the JSON comes from the base
            // implementation.
            base.SetDataFromJson(json, isByMorton);
        }

        /// <summary>
        /// 从JsFile目录下的预设、规格文件初始化配置文件
        /// 如果后续规格内容预设内容需要本地的话需要修改这里的实现
        /// </summary>
        public override void InitRegConfigFromJSFile()
        {
            // Builds a new config on each call with all seven lists empty and nothing loaded,
            // replacing any earlier config. With empty lists both checks pass any code and return
            // null.
            _codeCommonRegConfig = new CPPNewRegConfig();
            _codeCommonRegConfig.frontCode = new List<string>();
            _codeCommonRegConfig.rearCode = new List<string>();
            _codeCommonRegConfig.ruleRegN = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.ruleRegY = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.noticeRegN = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.noticeRegY = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.errReg = new List<CodeCommonRegItem>();
        }

        /// <summary>
        /// 提交前预检查
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public override string CheckRegBeforePlay(string codes)
        {
            string oriCode = codes;
            // Null code is treated as empty so the split and the rules below still run; with no
            // front presets and no rules, empty code passes.
            if (string.IsNullOrEmpty(codes))
            {
                codes = "";
            }
            try
            {
                // Without a config no rule applies and the method falls through to return null.
                if (_codeCommonRegConfig != null)
                {
                    //检查处代码  代码是分行之后 去掉空白行 然后处理前置和后置预置代码

                    String[] lines = IL2CppUtility.SplitCodes(codes);
                    List<string> tempList = new List<string>();
                    // Blank and whitespace-only lines are dropped and trailing whitespace is cut,
                    // so presets are compared line by line with blank lines ignored; indentation
                    // at the start of a line is kept.
                    foreach (var line in lines)
                    {
                        if (!String.IsNullOrWhiteSpace(line))
                        {
                            tempList.Add(line.TrimEnd());
                        }
                    }
                    for (int i = tempList.Count - 1; i >= 0; i--)
                    {
                        if (string.IsNullOrEmpty(tempList[i]))
                        {
                            tempList.RemoveAt(i);
                        }
                        else
                        {
                            break;
                        }
                    }


                    var config = _codeCommonRegConfig;
                    if (config.frontCode != null)
                    {
                        // Blank preset lines are filtered out too, so preset index i lines up with
                        // the i-th non-blank user line.
                        List<string> frontCode = config.frontCode.FindAll(l => !String.IsNullOrWhiteSpace(l));
                        //第一行预制代码检查
                        if (tempList.Count < frontCode.Count)
                        {
                            // Fewer non-blank lines than preset front lines means presets were
                            // deleted; the tip shows the preset text with its comments removed.
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + IL2CppUtility.RemoveSingleAndMulComment(config.frontCodeStr);
                        }
                        // Compares the first frontCode.Count user lines with the presets in order.
                        // With presets "#include <iostream>" and "int main() {" and a student
                        // whose first two lines are exactly these, each line has the preset text
                        // (trimmed on both sides) replaced by nothing. That leaves "", so only
                        // student-written lines reach the rules; Replace removes every occurrence
                        // of that text in the line.
                        for (int i = 0; i < frontCode.Count; i++)
                        {
                            // 这种情况是在用户复制了多行时 把设置预置代码的行数覆盖了
                            if (!string.Equals(tempList[i], frontCode[i]))
                            {
                                // 如果尾部有空白符号才会进
                                if (IL2CppUtility.TrimContentCompare(tempList[i], frontCode[i]))
                                {
                                    // 利用原始的范围去替换 去掉 尾部的空白符号 看内容是否一致 是否有问题
                                    if (!string.IsNullOrEmpty(frontCode[i]))
                                        tempList[i] = tempList[i].Replace(frontCode[i].TrimStart().TrimEnd(), "");

                                }
                                else
                                {
                                    // Any other difference counts as an edited preset line, so the
                                    // check stops here with the tip and no rule is tried.
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + IL2CppUtility.RemoveSingleAndMulComment(config.frontCodeStr);
                                }
                            }
                            else
                            {
                                //这种情况需要用预置代码去掉当前的——1.是为了判断用户有没有修改了预置代码
                                if (!string.IsNullOrEmpty(frontCode[i]))
                                    tempList[i] = tempList[i].Replace(frontCode[i].TrimStart().TrimEnd(), "");
                            }
                        }
                    }
                    // Rear presets are not filtered for blank entries, unlike the front ones, and
                    // are aligned to the end of the non-blank user lines.
                    if(config.rearCode != null)
                    {
                        //后置预制代码检查
                        if (tempList.Count < config.rearCode.Count)
                        {
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + IL2CppUtility.RemoveSingleAndMulComment(config.rearCodeStr);
                        }
                        int rearStart = tempList.Count - config.rearCode.Count;
                        for (int i = 0; i < config.rearCode.Count; i++)
                        {
                            // 这种情况是在用户复制了多行时 把设置预置代码的行数覆盖了
                            if (!string.Equals(tempList[rearStart + i], config.rearCode[i]))
                            {
                                // 如果尾部有空白符号才会进
                                if (IL2CppUtility.TrimContentCompare(tempList[rearStart + i], config.rearCode[i]))
                                {
                                    tempList[rearStart + i] = tempList[rearStart + i].Replace(config.rearCode[i].TrimStart().TrimEnd(), "");
                                }
                                else
                                {
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + IL2CppUtility.RemoveSingleAndMulComment(config.rearCodeStr);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(config.rearCode[i]))
                                    tempList[rearStart + i] = tempList[rearStart + i].Replace(config.rearCode[i].TrimStart().TrimEnd(), "");
                            }

                        }
                    }

                    //剩余的代码
                    codes = String.Empty;
                    // Rejoins what is left, one entry per line with a trailing newline, then hands
                    // it to IL2CppUtility.RemoveWhiteRow before the rules run.
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        codes += tempList[i] + "\n";
                    }

                    //纯净的逻辑检查处代码
                    codes = IL2CppUtility.RemoveWhiteRow(codes);

                    // ruleRegN rules forbid code: the first rule whose pattern is found in the
                    // student's code returns its tip.
                    if (config.ruleRegN != null)
                    {
                        foreach (var item in config.ruleRegN)
                        {//ruleRegN纯逻辑检查处规则
                            // Each regex is timed under a key built from its pattern, with
                            // isTeacherMode passed on to CodeTimer.
                            CodeTimer.Start($"Regex-ruleRegN-{item.regExp}", isTeacherMode);
                            var matchCondition = IL2CppUtility.ChechMatch(item, codes, true);
                            CodeTimer.Stop($"Regex-ruleRegN-{item.regExp}", isTeacherMode);

                            // A first match on the raw code is confirmed on the code with single-
                            // and multi-line comments removed. A forbidden pattern that appears
                            // only inside a comment therefore gives no tip.
                            if (matchCondition != null && matchCondition.Success)
                            {
                                // The stripped code is kept in codes, so every later ruleRegN and
                                // ruleRegY rule also sees the code without comments.
                                codes = IL2CppUtility.RemoveSingleAndMulComment(codes);
                                CodeTimer.Start($"Regex-ruleRegN-Success-{item.regExp}", isTeacherMode);
                                var match = IL2CppUtility.ChechMatch(codes, item.regExp, true);
                                CodeTimer.Stop($"Regex-ruleRegN-Success-{item.regExp}", isTeacherMode);

                                if (match != null && match.Success)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }

                    // ruleRegY rules require code: the first rule whose pattern is missing returns
                    // its tip. The miss is again confirmed after comments are removed, so code
                    // that exists only inside a comment still counts as missing.
                    if (config.ruleRegY != null)
                    {
                        foreach (var item in config.ruleRegY)
                        {
                            CodeTimer.Start($"Regex-ruleRegY-{item.regExp}", isTeacherMode);
                            var matchCondition = IL2CppUtility.ChechMatch(item, codes, false);
                            CodeTimer.Stop($"Regex-ruleRegY-{item.regExp}", isTeacherMode);

                            // A null result, from an empty pattern, skips the rule, as for
                            // ruleRegN.
                            if (matchCondition != null && !matchCondition.Success)
                            {
                                codes = IL2CppUtility.RemoveSingleAndMulComment(codes);
                                CodeTimer.Start($"Regex-ruleRegY-Success-{item.regExp}", isTeacherMode);
                                var match = IL2CppUtility.ChechMatch(codes, item.regExp, false);
                                CodeTimer.Stop($"Regex-ruleRegY-Success-{item.regExp}", isTeacherMode);

                                if (match != null && !match.Success)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }

                }
                // Null means the code passed every check.
                return null;
            }
            catch (Exception ex)
            {
                // Any exception during the check is logged and also yields null, so the code goes
                // on to run as if it had passed.
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 正则匹配
        /// </summary>
        /// <param name="input"></param>  解析的文本
        /// <param name="pattern"></param>  解析规则
        /// <param name="exceptionJump"></param>  解析异常是否跳转，true: 解析异常时(?!)视为没匹配成功， false:.** 视为一个空匹配
        /// <returns></returns>
        protected override Match ChechMatch(string input, string pattern, bool exceptionJump = false)
        {
            // An empty pattern returns null, which the callers treat as a rule that does not
            // apply.
            if (string.IsNullOrEmpty(pattern)) return null;

            //解析字符串用timeout控制匹配时间 最多八秒后超时抛出异常 需要处理超时
            int rejectTimeout = 8;
            RegexOptions regexOption = RegexOptions.Singleline;
            string newPattern = pattern;
            if (!(newPattern.Length < 1))
            {
                // Patterns are stored in JavaScript literal form, a body between slashes with an
                // optional flag; the first character is dropped without checking what it is.
                newPattern = pattern.Remove(0, 1); //开始符"/"
            }
            // The trailing flag picks the .NET option. "/a.b/m" becomes "a.b" with Multiline, and
            // "/a.b/s" or "/a.b/y" becomes "a.b" with Singleline. Any other ending only loses its
            // last character, so "/a.b/" becomes "a.b" with no options.
            if (newPattern.EndsWith("/m"))
            {
                regexOption = RegexOptions.Multiline;
                if (!(newPattern.Length < 2))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 2); //结束符"/m"
                }
                else
                {
                    newPattern = newPattern.Replace("/m", "");
                }
            }
            else if (newPattern.EndsWith("/s") || newPattern.EndsWith("/y")) //单行匹配
            {
                regexOption = RegexOptions.Singleline;
                if (!(newPattern.Length < 2))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 2); //结束符"/s" or "/y"
                }
                else
                {
                    if (newPattern.EndsWith("/s"))
                    {
                        newPattern = newPattern.Replace("/s", ""); //结束符"/s"
                    }
                    else if (newPattern.EndsWith("/y"))
                    {
                        newPattern = newPattern.Replace("/y", ""); //结束符"/y"
                    }
                }
            }
            else
            {
                regexOption = RegexOptions.None;
                if (!(newPattern.Length < 1))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 1); //结束符"/"
                }
            }


            Match matchResult = null;
            try
            {
                // Runs compiled with an eight-second timeout; a malformed pattern or a timeout
                // both throw and land in the catch below.
                matchResult = Regex.Match(input, newPattern, regexOption | RegexOptions.Compiled, TimeSpan.FromSeconds(rejectTimeout));
            }
            catch (Exception e)
            {
                // The fallback depends on the caller. With exceptionJump true it uses "(?!)",
                // which never matches, so a broken forbid-style rule gives no tip; otherwise it
                // uses ".* " with the same options. The fallback match runs without a timeout, and
                // the failure is logged with the pattern, input and current node info.
                string emptyPattern = exceptionJump ? "(?!)" : ".* ";
                matchResult = Regex.Match(input, emptyPattern, regexOption);
                Debug.LogError($"正则表达式解析失败->原始正则:{pattern}->C#正则->{newPattern}->检测超时时间->{rejectTimeout}秒->匹配内容->{input}->{cureentNodeInfo}");
            }

            return matchResult;
        }

        /// <summary>
        /// Same parsing and matching as the string overload, but it writes the .NET pattern it
        /// ended up using back to the rule item's newPattern, or the fallback pattern when matching
        /// threw.
        /// </summary>
        protected Match ChechMatch(CodeCommonRegItem codeCommonRegItem, string input, bool exceptionJump = false)
        {
            string pattern = codeCommonRegItem.regExp;
            if (string.IsNullOrEmpty(pattern)) return null;

            //解析字符串用timeout控制匹配时间 最多八秒后超时抛出异常 需要处理超时
            int rejectTimeout = 8;
            RegexOptions regexOption = RegexOptions.Singleline;
            string newPattern = pattern;
            if (!(newPattern.Length < 1))
            {
                newPattern = pattern.Remove(0, 1); //开始符"/"
            }
            if (newPattern.EndsWith("/m"))
            {
                regexOption = RegexOptions.Multiline;
                if (!(newPattern.Length < 2))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 2); //结束符"/m"
                }
                else
                {
                    newPattern = newPattern.Replace("/m", "");
                }
            }
            else if (newPattern.EndsWith("/s") || newPattern.EndsWith("/y")) //单行匹配
            {
                regexOption = RegexOptions.Singleline;
                if (!(newPattern.Length < 2))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 2); //结束符"/s" or "/y"
                }
                else
                {
                    if (newPattern.EndsWith("/s"))
                    {
                        newPattern = newPattern.Replace("/s", ""); //结束符"/s"
                    }
                    else if (newPattern.EndsWith("/y"))
                    {
                        newPattern = newPattern.Replace("/y", ""); //结束符"/y"
                    }
                }
            }
            else
            {
                regexOption = RegexOptions.None;
                if (!(newPattern.Length < 1))
                {
                    newPattern = newPattern.Substring(0, newPattern.Length - 1); //结束符"/"
                }
            }
            codeCommonRegItem.newPattern = newPattern;

            Match matchResult = null;
            try
            {
                matchResult = Regex.Match(input, newPattern, regexOption | RegexOptions.Compiled, TimeSpan.FromSeconds(rejectTimeout));
            }
            catch (Exception e)
            {
                string emptyPattern = exceptionJump ? "(?!)" : ".* ";
                matchResult = Regex.Match(input, emptyPattern, regexOption);
                codeCommonRegItem.newPattern = emptyPattern;
                Debug.LogError($"正则表达式解析失败->原始正则:{codeCommonRegItem.regExp}->C#正则->{newPattern}->检测超时时间->{rejectTimeout}秒->匹配内容->{input}->{cureentNodeInfo}");
            }

            return matchResult;
        }

        /// <summary>
        /// 执行后检查
        /// </summary>
        /// <param name="codes"></param>
        /// <param name="isError"></param>
        /// <returns></returns>
        public override string CheckRegAfterPlay(string codes, bool isError)
        {
            // The after-run check never blocks for edited presets: front and rear lines are
            // stripped only where they still match, and the rules then decide the tip.
            if (string.IsNullOrEmpty(codes))
            {
                codes = "";
            }
            try
            {
                if (_codeCommonRegConfig != null)
                {
                    var config = _codeCommonRegConfig;
                    //检查处代码  代码是分行之后 去掉空白行 然后处理前置和后置预置代码

                    String[] lines = IL2CppUtility.SplitCodes(codes);
                    List<string> tempList = new List<string>();
                    foreach (var line in lines)
                    {
                        if (!String.IsNullOrWhiteSpace(line))
                        {
                            tempList.Add(line.TrimEnd());
                        }
                    }

                    if (config.frontCode != null)
                    {
                        // Front presets are compared by position against the unfiltered list,
                        // bounded by both counts. A line is cleared only when both sides match
                        // after trimming and the preset is not blank; otherwise it stays and is
                        // seen by the rules.
                        for (int i = 0; i < config.frontCode.Count && i < tempList.Count; i++)
                        {
                            string targetFrontCode = config.frontCode[i].TrimStart().TrimEnd();
                            if (tempList[i].TrimStart().TrimEnd() == targetFrontCode)
                            {
                                if (!string.IsNullOrWhiteSpace(targetFrontCode))
                                    tempList[i] = tempList[i].Replace(targetFrontCode, "");
                            }
                        }
                    }

                    if (config.rearCode != null)
                    {
                        int rearStart = tempList.Count - config.rearCode.Count;
                        for (int i = 0; i < config.rearCode.Count; ++i)
                        {
                            if (rearStart + i < 0)
                            {
                                continue;
                            }

                            string targetReadCode = config.rearCode[i].TrimStart().TrimEnd();
                            if (tempList[rearStart + i].TrimStart().TrimEnd() == targetReadCode)
                            {
                                if (!string.IsNullOrWhiteSpace(targetReadCode))
                                    tempList[rearStart + i] = tempList[rearStart + i].Replace(targetReadCode, "");
                            }
                        }
                    }

                    //剩余的代码
                    codes = String.Empty;
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        codes += tempList[i] + "\n";
                    }

                    //纯净的逻辑检查处代码
                    codes = IL2CppUtility.RemoveWhiteRow(codes);

                    // errReg rules run only when the run ended in an error, and they run before
                    // the notice rules, so an error tip wins over a notice tip.
                    if (isError)
                    {
                        if (config.errReg != null)
                        {
                            foreach (var item in config.errReg)
                            { //提示规则3：运行后运行器不正常退出
                                CodeTimer.Start($"Regex-errReg-{item.regExp}", isTeacherMode);
                                var match = IL2CppUtility.ChechMatch(codes, item.regExp, false);
                                CodeTimer.Stop($"Regex-errReg-{item.regExp}", isTeacherMode);
                                if (match != null && match.Success)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }

                    // The first noticeRegN pattern found in the code returns its tip. Unlike the
                    // before-run check, comments are not removed, so text inside comments can
                    // match.
                    if (config.noticeRegN != null)
                    {
                        foreach (var item in config.noticeRegN)
                        {//提示规则为是的时候
                            CodeTimer.Start($"Regex-noticeRegN-{item.regExp}", isTeacherMode);
                            var match = IL2CppUtility.ChechMatch(codes, item.regExp, true);
                            CodeTimer.Stop($"Regex-noticeRegN-{item.regExp}", isTeacherMode);
                            if (match != null && match.Success)
                            {
                                return item.tip;
                            }
                        }
                    }

                    // The first noticeRegY pattern not found returns its tip; a rule with an empty
                    // pattern gives null and is skipped.
                    if (config.noticeRegY != null)
                    {
                        foreach (var item in config.noticeRegY)
                        {//提示规则为否的时候
                            CodeTimer.Start($"Regex-noticeRegY-{item.regExp}", isTeacherMode);
                            var match = IL2CppUtility.ChechMatch(codes, item.regExp, false);
                            CodeTimer.Stop($"Regex-noticeRegY-{item.regExp}", isTeacherMode);
                            if (match != null && !match.Success)
                            {
                                return item.tip;
                            }
                        }
                    }
                }
                // Null when no rule fires or there is no config.
                return null;
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("CheckRegAfterPlay exception {0}", ex.ToString());
                return null;
            }
        }


        #region OJ
        /// <summary>
        /// 是否是OJ运行模式
        /// </summary>
        public bool isOjRunMode = false;
        public bool isJsToOjmode = false;
        public bool isO2CompileEnable = true;
        #endregion OJ

        #region 剧情解锁
        public bool enableCodeImitationLock = false;
        public string runResultVideoUrl = string.Empty;
        public bool autoOpenImitation = false;
        public int aviableExplainCount = 3;// 固定格式
        #endregion
        public bool stageShow = true;

        public  bool IsCompilePassFildScratch = true; //舞台项目编译不过不加载
        public bool beforeCommitForceRun = true; //提交前强制运行项目

        /// <summary>
        /// IsJsCCScratchUseOJJudgingValid tests this against 0, so the default of 1 lets that check
        /// pass.
        /// </summary>
        public int stageDecouplingType = 1; //舞台代码解耦类型
        /// <summary>
        /// OJ错误次数
        /// </summary>
        public int JudgeWrongNumber = 0;
        /// <summary>
        /// 编译错误次数
        /// </summary>
        public int CompileWrongNumber = 0;
        /// <summary>
        /// 舞台JS错误次数
        /// </summary>
        public int StageJsWrongNumber = 0;
        #region 原来代码
        public List<string> monitorExpressions = new List<string>();
        public List<string> debugFuncBlackList = new List<string>();
        public Dictionary<string, List<string>> debugVarBlackList = new Dictionary<string, List<string>>();
        public CppCodeRunInfo cppCodeRunInfo = new CppCodeRunInfo();
        public List<int> ccDebugTeacherBreakPoints = new List<int>();
        public List<int> ccDebugStudentBreakPoints = new List<int>();
        public List<int> ccDebugDisableBreakPoints = new List<int>();
        public bool IsCodeImitation = false;
        public string codeImitationFileUrl = "";
        #region  OJ运行模式
        public bool isOJRuning;
        public bool isOJScratchRuning;
        public ScratchRuningFoleState scratchRuningFoleState = ScratchRuningFoleState.RuningShow;
        #endregion OJ运行模式
        #endregion
        public bool enableErrorPosition = false; //错误码定义和错误原因解析
        public ErrorTranslateType errorTranslateType = ErrorTranslateType.REGEX_TRANSLATION; //错误转换方式

        public bool errorPositioning = false; //一键定位按钮是否启用

        public bool showErrorCaseInfoSample = false; //是否显示错误用例预期输入和输出


        #endregion
    }

    /// <summary>
    /// Data for one error explanation: the student's code, the answer code, the explanation and the
    /// compiler's original text, with both state fields starting at None.
    /// </summary>
    public class CppNewErrorExplainInfo
    {
        public string userCode = string.Empty;
        public string answerCode = string.Empty;
        public string explainResult = string.Empty;
        /// <summary>The error text as the compiler gave it.</summary>
        public string originResult = string.Empty;
        /// <summary>The index of the error in the OJ error table, as text.</summary>
        public string errorIndex = string.Empty;
        public bool isError = false;
        public CppNewCodeCommonTerminal.ErrorExplainState ErrorExplainState = CppNewCodeCommonTerminal.ErrorExplainState.None;
        public CppNewCodeCommonTerminal.ErrorState ErrorState = CppNewCodeCommonTerminal.ErrorState.None;
        /// <summary>
        /// Sets only the two code strings; the explanation, error index, flags and states keep
        /// their current values, so a reused instance still carries its previous result.
        /// </summary>
        public void Init(string userCode, string answerCode)
        {
            this.userCode = userCode;
            this.answerCode = answerCode;
        }
    }
}
