/*
 * Holds the data of a C++ question and checks student code against regex rules before and after a
 * run. CPPCommonInfo keeps the question state, the derived flags for Scratch OJ judging, and a
 * CPPRegConfig that InitRegConfigFromJSFile creates with empty rule lists. CheckRegBeforePlay
 * strips blank lines and the preset front and rear lines, refusing code whose preset lines were
 * changed. It then tests the forbidden and required patterns and returns the first failing tip, or
 * null. CheckRegAfterPlay strips the preset lines leniently and tests the error and notice
 * patterns. ChechMatch turns a "/pattern/flag" string into a .NET Regex match with an eight-second
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FairyGUI;
using SensorsAnalyticsSDK;
using Spine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using Newtonsoft;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Every text field starts as an empty string, not null.
    /// </summary>
    public class CPPCodeTemplate : CodeCommonTemplate
    {
        public CPPCodeTemplate() {
            this.codeTemplateType = "";
            this.showText = "";
            this.content = "";
            this.description = "";
        }
    }
    /// <summary>
    /// Question data of the C++ IDE. The rule checks read _codeCommonRegConfig and base class
    /// fields such as fakeRun and isTeacherMode.
    /// </summary>
    public class CPPCommonInfo : CodeCommonInfo
    {
        /// <summary>
        /// Backs both config properties below. It stays null until InitRegConfigFromJSFile runs,
        /// and while it is null both rule checks return null.
        /// </summary>
        private CPPRegConfig _codeCommonRegConfig;

        /// <summary>The brand (cover, thumbnails, title) of the work the question saves, null when it has none.</summary>
        public ScratchWorkInfo.Brand brandInfo;

        /// <summary>Uploads the lesson's snapshot and project code.</summary>
        public ProjectUrlDal projectUrlDal = new ProjectUrlDal();

        /// <summary>Picks the project's files (its main file).</summary>
        public IdeMultiFileFilter filter = new IdeMultiFileFilter();

        /// <summary>The project's files on disk.</summary>
        public SkulptFileSystemManager skulptFileSystemManager = new SkulptFileSystemManager();



        public override CodeCommonRegConfig codeCommonRegConfig => _codeCommonRegConfig;

        /// <summary>
        /// The same object as codeCommonRegConfig, typed as CPPRegConfig.
        /// </summary>
        public CPPRegConfig CPPRegConfig => _codeCommonRegConfig;


        #region Scratch通过OJ判题

        /// <summary>
        /// 是否是C++的Js->C++C和Js->S形式
        /// </summary>
        public bool IsUseStageDecoupling;

        /// <summary>
        /// A value of 0 makes IsJsCCScratchUseOJJudgingValid false.
        /// </summary>
        public int stageDecouplingType;

        // State of the question in the C++ IDE that the view controller keeps here.
        public string templateCode;
        public string templateFileName;
        public int maxSolutionCodeRow;
        public string defaultJsonName;
        public string defaultSvgName;
        public string defaultZipName;
        public string frontCodePattern = string.Empty;
        public bool isFromGreoSave;
        public int courseId;
        public int chapterId;

        // Judging settings of the question, sent with every OJ run.
        public string stdin = string.Empty;
        public int judgeQuestionType;
        public string CaseId = string.Empty;
        public bool hasPicture;
        public int gradingId;
        /// <summary>OJ limits of the question (language, time limit); null when the question sets none.</summary>
        public CPPConfigInfo configInfo;

        // State of the question's code and its run.
        public string[] codes;
        public string projectDataCode;
        public string endCodePattern = string.Empty;
        public int homeworkMaxSolutionCodeRow = -1;
        public bool isPlayed;
        public bool isRunInnerInit;
        public bool isScreenShotOpen;
        public bool isUseBlockMode;
        /// <summary>Placeholder name to text, handed to the page with the code.</summary>
        public Dictionary<string, string> placeholderMap = new Dictionary<string, string>();
        /// <summary>Grammar level name to whether it pauses the run.</summary>
        public Dictionary<string, bool> syntaxLevelPauseMap = new Dictionary<string, bool>();
        /// <summary>The report of an earlier submit, as JSON; empty when there is none.</summary>
        public string OldReport = string.Empty;

        // Upload addresses of the files a run produces.
        public string userCourseUrl = string.Empty;
        public string webTempSendFileUrl = string.Empty;
        public string videoTempSendFileUrl = string.Empty;
        public string audioTempSendFileUrl = string.Empty;
        public string jsonTempSendUrl = string.Empty;

        /// <summary>The saved project bytes of the question, null when nothing was saved.</summary>
        public byte[] projectData;

        /// <summary>Called after a study report was submitted.</summary>
        public Action OnReportSubmit;

        /// <summary>
        /// Returns the stored array itself, so changes made by the caller show in projectData.
        /// </summary>
        public byte[] GetProjectData()
        {
            return projectData;
        }

        public void ReportSubmitCallback()
        {
            // Does nothing when no callback is set.
            OnReportSubmit?.Invoke();
        }

        /// <summary>
        /// Feeds IsJsCCScratchUseOjJudging, which also needs IsUseStageDecoupling and the
        /// GlobalDefine switch to be true.
        /// </summary>
        public bool IsJsScratchMode => ideType == PythonSoftIdeType.PtoS && !string.IsNullOrEmpty(sb3Url);

        /// <summary>
        /// Scratch的工程是否使用OJ判题标准(满足三个条件：1.选择使用解耦模式  2.sb3存在 3.设置了本地功能ReplaceScratchJudging_CppJSC)
        /// </summary>
        public bool IsJsCCScratchUseOjJudging => IsUseStageDecoupling && IsJsScratchMode && GlobalDefine.isCppJsCCReplaceScratchJudging;

        /// <summary>
        /// OJ是否能判题(自定义题目无法判题，故需要额外指出是否满足自定义题目形式)
        /// </summary>
        public bool IsJsCCScratchUseOJJudgingValid => IsJsCCScratchUseOjJudging && stageDecouplingType != 0 && ojProblemId > 0;

        #endregion

        public CppCodeRunInfo cppCodeRunInfo = new CppCodeRunInfo();
        /// <summary>
        /// A non-empty URL is one of the three conditions of IsExistStudyReport.
        /// </summary>
        public string runResultVideoUrl = string.Empty;
        public bool beforeCommitForceRun = true;//是否提交前强制运行

        public string JsRunPreRuleCode = string.Empty;//运行Js第一次输入的通过兼容特殊语法转化后的代码，用于运行时获取注释里的规则
        public string JsNoStudentRuleCode = string.Empty;//教师在自定义标准答题时，自动去掉一些脚手架和规则文本，将这些文本放至Js运行时使用

        public string JSExcludeStudentCode = string.Empty;//Js模式下，去掉学生代码后的规范代码(用于检查剩余需补充代码行数)


        /// <summary>
        /// Example: a homework with sb3Url set but no video URL yet has no study report.
        /// </summary>
        public bool IsExistStudyReport => !string.IsNullOrEmpty(runResultVideoUrl) && isHomework && !string.IsNullOrEmpty(sb3Url);

        public override void SetDataFromJson(string json, bool isByMorton = false)
        {

            // Adds nothing to the base parsing.
            base.SetDataFromJson(json, isByMorton);
        }

        /// <summary>
        /// Replaces any existing config with a new one whose rule and preset lists are all empty,
        /// so any filling must come after this call. With empty lists, both checks find nothing and
        /// return null.
        /// </summary>
        public override void InitRegConfigFromJSFile()
        {
            _codeCommonRegConfig = new CPPRegConfig();
            _codeCommonRegConfig.frontCode = new List<string>();
            _codeCommonRegConfig.rearCode = new List<string>();
            _codeCommonRegConfig.ruleRegN = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.ruleRegY = new List<CodeCommonRegItem>();
            // The 3 is only the initial capacity; the list can hold more.
            _codeCommonRegConfig.preRuleReg = new List<CodeCommonRegItem>(3);
            _codeCommonRegConfig.noticeRegN = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.noticeRegY = new List<CodeCommonRegItem>();
            _codeCommonRegConfig.errReg = new List<CodeCommonRegItem>();
        }

        /// <summary>
        /// Returns the tip of the first broken rule, or null when the code passes. Checks run in
        /// this order: preset front lines, preset rear lines, pre-rules, forbidden patterns, then
        /// required patterns.
        /// </summary>
        public override string CheckRegBeforePlay(string codes)
        {
            if (string.IsNullOrEmpty(codes))
            {
                // Null code is treated as empty. With a non-blank front preset, it then fails the
                // line-count check.
                codes = "";
            }
            try
            {
                // Without a config, any code passes.
                if (_codeCommonRegConfig != null)
                {
                    string[] rows = codes.SplitCodes();
                    List<string> standardCode = new List<string>();

                    for (int i = 0; i < rows.Length; i++)
                    {
                        var line = rows[i];
                        // Whitespace-only lines are dropped and line ends trimmed, so the preset
                        // checks ignore blank lines and trailing spaces; "int a; " and "int a;"
                        // compare equal.
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            standardCode.Add(line.TrimEnd());
                        }
                    }
                    for (int i = standardCode.Count - 1; i >= 0; i--)
                    {
                        if (string.IsNullOrEmpty(standardCode[i]))
                        {
                            standardCode.RemoveAt(i);
                        }
                        else
                        {
                            break;
                        }
                    }
                    CPPRegConfig regConfig = this._codeCommonRegConfig;
                    if (regConfig.frontCode != null)
                    {
                        // Blank preset lines are skipped so that they line up with the dropped
                        // blank student lines.
                        List<string> frontCode = regConfig.frontCode.FindAll(l => !string.IsNullOrWhiteSpace(l));
                        // Example: three non-blank preset lines against two student lines returns
                        // the tip together with the preset front code, its comments removed.
                        if (standardCode.Count < frontCode.Count)
                        {
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + regConfig.frontCodeStr.RemoveSingleAndMulComment();
                        }
                        for (int index = 0; index < frontCode.Count; index++)
                        {
                            if (!string.Equals(standardCode[index], frontCode[index]))
                            {
                                // A line that differs only in leading or trailing spaces still
                                // counts as the preset. Its preset text is then blanked, so only
                                // leftovers such as indentation remain.
                                if (standardCode[index].TrimStart().TrimEnd() == frontCode[index].TrimStart().TrimEnd()) 
                                {
                                    if(!string.IsNullOrEmpty(frontCode[index]))
                                        standardCode[index] = standardCode[index].Replace(frontCode[index].TrimStart().TrimEnd(), "");
                                }
                                else
                                {
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + regConfig.frontCodeStr.RemoveSingleAndMulComment();
                                }
                            }
                            else
                            {
                                // Unchanged preset lines are blanked too, leaving only student
                                // lines for the rule checks.
                                if (!string.IsNullOrEmpty(frontCode[index]))
                                    standardCode[index] = standardCode[index].Replace(frontCode[index].TrimStart().TrimEnd(), "");
                            }
                        }
                    }
                    if (regConfig.rearCode != null)
                    {
                        if (standardCode.Count < regConfig.rearCode.Count)
                        {
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + regConfig.rearCodeStr.RemoveSingleAndMulComment();
                        }
                        int index1 = standardCode.Count - regConfig.rearCode.Count;
                        for (int index = 0; index < regConfig.rearCode.Count; index++)
                        {
                            if (!string.Equals(standardCode[index1 + index], regConfig.rearCode[index]))
                            {
                                if (standardCode[index1 + index].TrimStart().TrimEnd() == regConfig.rearCode[index].TrimStart().TrimEnd())
                                {
                                    standardCode[index1 + index] = standardCode[index1 + index].Replace(regConfig.rearCode[index].TrimStart().TrimEnd(), "");
                                }
                                else
                                {
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + regConfig.rearCodeStr.RemoveSingleAndMulComment();
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(regConfig.rearCode[index]))
                                    standardCode[index1 + index] = standardCode[index1 + index].Replace(regConfig.rearCode[index].TrimStart().TrimEnd(), "");
                            }
                        }
                    }



                    //去除学生代码
                    var standardCodes = codes;
                    // Rebuilds the code from the kept lines. Blanked preset lines become empty
                    // rows, which RemoveWhiteRow removes below.
                    codes = string.Empty;
                    // The original text is trimmed only in a fake run; outside one,
                    // JSExcludeStudentCode is set to empty.
                    var hasStandardCode = !string.IsNullOrEmpty(standardCodes) && fakeRun;
                    for (int index = 0; index < standardCode.Count; index++)
                    {
                        codes += standardCode[index] + "\n";

                        if (fakeRun)
                        {
                            if (hasStandardCode && !string.IsNullOrEmpty(standardCode[index]))
                            {
                                // Each non-empty remaining line is cut from the original code text
                                // wherever it occurs.
                                standardCodes = standardCodes.Replace(standardCode[index], "");
                            }
                        }
                    }


                    JSExcludeStudentCode = fakeRun ? standardCodes : string.Empty;

                    //去除空行
                    codes = codes.RemoveWhiteRow();



                    //执行预规则检查，主要是去除预规则即可
                    JsRunPreRuleCode = string.Empty;
                    // JsRunPreRuleCode is reset first, so a config without pre-rules leaves it
                    // empty.
                    if (regConfig.preRuleReg != null && regConfig.preRuleReg.Count > 0)
                    {
                        JsRunPreRuleCode = CheckPreRegBeforePlay(codes);
                    }

                    if (regConfig.ruleRegN != null)
                    {
                        // Forbidden patterns: a match is rechecked after comments are removed, so
                        // text found only inside comments does not trigger the tip. Once stripped,
                        // codes stays without comments for the later items and for the required
                        // patterns.
                        foreach (var item in regConfig.ruleRegN)
                        {
                            CodeTimer.Start("Regex-ruleRegN-" + item.regExp, isTeacherMode);
                            var matchN1 = codes.ChechMatch_IL(item.regExp);
                            CodeTimer.Stop("Regex-ruleRegN-" + item.regExp, isTeacherMode);

                            if (matchN1 != null && matchN1.Success)
                            {
                                codes = codes.RemoveSingleAndMulComment();
                                CodeTimer.Start("Regex-ruleRegN-Success" + item.regExp, isTeacherMode);
                                var matchN2 = codes.ChechMatch_IL(item.regExp);
                                CodeTimer.Stop("Regex-ruleRegN-Success" + item.regExp, isTeacherMode);


                                if (matchN2 != null && matchN2.Success)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }
                    if (regConfig.ruleRegY != null)
                    {
                        // Required patterns: a miss is rechecked on the comment-free code, and the
                        // tip of the first pattern still missing is returned.
                        foreach (var item in regConfig.ruleRegY)
                        {
                            CodeTimer.Start("Regex-ruleRegY-" + item.regExp, isTeacherMode);
                            var matchY1 = codes.ChechMatch_IL(item.regExp, false);
                            CodeTimer.Stop("Regex-ruleRegY-" + item.regExp, isTeacherMode);
                            if (matchY1 != null && matchY1.Success == false)
                            {
                                codes = codes.RemoveSingleAndMulComment();
                                CodeTimer.Start("Regex-ruleRegY-Success-" + item.regExp, isTeacherMode);
                                var matchY2 = codes.ChechMatch_IL(item.regExp, false);
                                CodeTimer.Stop("Regex-ruleRegY-Success-" + item.regExp, isTeacherMode);
                                if (matchY2 != null && matchY2.Success == false)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }
                }
                // Null means every rule passed, or there was nothing to check.
                return null;
            }
            catch (Exception e)
            {
                // Any exception during the checks is logged and reported as null, the same as
                // passing.
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Converts a pattern in "/body/flag" form to a .NET match. An empty or null pattern gives
        /// null.
        /// </summary>
        protected override Match ChechMatch(string input, string pattern, bool exceptionJump = false)
        {
            if (string.IsNullOrEmpty(pattern))
                return null;

            var regexOption = RegexOptions.Singleline;
            string cRegularExp = pattern;

            if (cRegularExp.Length >= 1)
            {
                // Drops the first character, the opening delimiter, so "/abc/m" becomes "abc/m".
                cRegularExp = pattern.Remove(0, 1);
            }

            // A trailing "/m" selects Multiline and is cut off, so "abc/m" becomes "abc".
            if (cRegularExp.EndsWith("/m"))
            {
                regexOption = RegexOptions.Multiline;
                if (cRegularExp.Length >= 2)
                {
                    cRegularExp = cRegularExp.Substring(0, cRegularExp.Length - 2);
                }
                else
                {
                    cRegularExp = cRegularExp.Replace("/m", "");
                }
            }
            else if (cRegularExp.EndsWith("/s") || cRegularExp.EndsWith("/y"))
            {
                // Both "/s" and "/y" select Singleline, so "." also matches newlines, and the two
                // flag characters are cut off.
                regexOption = RegexOptions.Singleline;
                if (cRegularExp.Length >= 2)
                {
                    cRegularExp = cRegularExp.Substring(0, cRegularExp.Length - 2);
                }
                else
                {
                    if (cRegularExp.EndsWith("/s"))
                    {
                        cRegularExp = cRegularExp.Replace("/s", "");
                    }
                    else if (cRegularExp.EndsWith("/y"))
                    {
                        cRegularExp = cRegularExp.Replace("/y", "");
                    }
                }
            }
            else
            {
                // Without a known flag, no option is set and only the last character, the closing
                // "/", is removed; "/abc/" gives "abc".
                regexOption = RegexOptions.None;
                if (cRegularExp.Length >= 1)
                {
                    cRegularExp = cRegularExp.Substring(0, cRegularExp.Length - 1);
                }
            }

            // A match that runs longer than this many seconds throws RegexMatchTimeoutException,
            // which the catch below handles the same way as an invalid pattern.
            int cRegularTimeout = 8;
            Match cMatch = null;
            try
            {
                cMatch = Regex.Match(input, cRegularExp, regexOption | RegexOptions.Compiled, TimeSpan.FromSeconds(cRegularTimeout));
            }
            catch (Exception)
            {
                // The fallback pattern replaces the failed one. "(?!)" can never match, so the
                // result is unsuccessful, while ".* " succeeds whenever the input contains a
                // space.
                string cRegularExpTmp = exceptionJump ? "(?!)" : ".* ";
                // 故意构造错误的正则表达式得到一个返回false的Match.  !!!注意这里已经和直接全部不匹配有区别了
                cMatch = Regex.Match(input, cRegularExpTmp, regexOption);
                Debug.LogError(string.Format("正则表达式解析失败->原始正则:{0}->C#正则->{1}->检测超时时间->{2}秒->匹配内容->{3}->{4}", pattern, cRegularExp, cRegularTimeout, input, cureentNodeInfo));
            }
            return cMatch;


        }


        /// <summary>
        /// Returns the first error or notice tip for the code after a run, or null. Preset lines
        /// are stripped but never cause a tip: a count shortfall is only logged, and a changed
        /// preset line is left in the code.
        /// </summary>
        public override string CheckRegAfterPlay(string codes, bool isError)
        {
            if (string.IsNullOrEmpty(codes))
            {
                codes = "";
            }
            try
            {
                if (_codeCommonRegConfig != null)
                {
                    CPPRegConfig regConfig = this._codeCommonRegConfig;
                    string[] rows = codes.SplitCodes();
                    List<string> standardCode = new List<string>();
                    for (int i = 0; i < rows.Length; i++)
                    {
                        var line = rows[i];
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            standardCode.Add(line.TrimEnd());
                        }
                    }
                    if (regConfig.frontCode != null)
                    {
                        // Too few lines for the front preset logs an error and skips the
                        // stripping; checking continues with the lines as they are.
                        if (standardCode.Count < regConfig.frontCode.Count)
                        {
                            IL2Log.LogError($"CppCodeDef frontCode 越界: standardCode.Count={standardCode.Count} < frontCode.Count={regConfig.frontCode.Count}", "CppCodeDef");
                        }
                        else
                        {
                            for (int index = 0; index < regConfig.frontCode.Count; index++)
                            {
                                // Unlike the before-play check, frontCode is used as stored,
                                // including blank entries, and blank preset lines are never
                                // stripped.
                                var regCode = regConfig.frontCode[index].TrimStart().TrimEnd();
                                if (standardCode[index].TrimStart().TrimEnd() == regCode)
                                {
                                    if(!string.IsNullOrWhiteSpace(regCode))
                                        standardCode[index] = standardCode[index].Replace(regCode, "");
                                }
                            }
                        }
                    }
                    if (regConfig.rearCode != null)
                    {
                        if (standardCode.Count < regConfig.rearCode.Count)
                        {

                            IL2Log.LogError($"CppCodeDef rearCode 越界: standardCode.Count={standardCode.Count} < rearCode.Count={regConfig.rearCode.Count}", "CppCodeDef");
                        }
                        else
                        {
                            // Uses the same end alignment as before play: the last rearCode.Count
                            // lines are compared in order.
                            int index1 = standardCode.Count - regConfig.rearCode.Count;
                            for (int index = 0; index < regConfig.rearCode.Count; index++)
                            {
                                var regCode = regConfig.rearCode[index].TrimStart().TrimEnd();
                                if (standardCode[index1 + index].TrimStart().TrimEnd() == regCode)
                                {
                                    if (!string.IsNullOrWhiteSpace(regCode))
                                        standardCode[index1 + index] = standardCode[index1 + index].Replace(regCode, "");
                                }
                            }
                        }
                    }

                    codes = string.Empty;
                    for (int index = 0; index < standardCode.Count; index++)
                    {
                        codes += standardCode[index] + "\n";
                    }
                    //去除空行
                    codes = codes.RemoveWhiteRow();
                    // Error patterns are tried only when the run failed, and before the notice
                    // patterns, so an error tip takes priority.
                    if (isError)
                    {
                        if (regConfig.errReg != null)
                        {
                            foreach (var item in regConfig.errReg)
                            {
                                CodeTimer.Start("Regex-errReg-" + item.regExp, isTeacherMode);
                                var match1 = codes.ChechMatch_IL(item.regExp, false);
                                CodeTimer.Stop("Regex-errReg-" + item.regExp, isTeacherMode);

                                if (match1 != null && match1.Success)
                                {
                                    return item.tip;
                                }
                            }
                        }
                    }

                    // Notice patterns that must not appear; unlike the before-play rules, a match
                    // is not rechecked without comments.
                    if (regConfig.noticeRegN != null)
                    {
                        foreach (var item in regConfig.noticeRegN)
                        {
                            CodeTimer.Start("Regex-noticeRegN-" + item.regExp, isTeacherMode);
                            var match = codes.ChechMatch_IL(item.regExp);
                            CodeTimer.Stop("Regex-noticeRegN-" + item.regExp, isTeacherMode);
                            if (match != null && match.Success)
                            {
                                return item.tip;
                            }
                        }
                    }
                    // Notice patterns that must appear; the first one missing returns its tip.
                    if (regConfig.noticeRegY != null)
                    {
                        foreach (var item in regConfig.noticeRegY)
                        {
                            CodeTimer.Start("Regex-noticeRegY-" + item.regExp, isTeacherMode);
                            var match = codes.ChechMatch_IL(item.regExp, false);
                            CodeTimer.Stop("Regex-noticeRegY-" + item.regExp, isTeacherMode);
                            if (match != null && match.Success == false)
                            {
                                return item.tip;
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as no tip.
                Debug.LogErrorFormat("CheckRegAfterPlay exception {0}", e.ToString());
                return null;
            }
        }
    }
}
