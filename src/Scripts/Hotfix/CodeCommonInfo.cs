/*
 * Holds the state of one coding exercise opened in the IDE, and checks learner code against rule
 * sets loaded for it. ParseAIJsonData reads the AI-generation settings from a question config and
 * picks one of three sub-parsers by argcType. Rule data reaches codeCommonRegConfig in two steps.
 * InitRegConfigFromJSFile must run first to create the empty lists, and then SetNoticeRegConfig,
 * GetDataFromJson or SetDataFromJson add to them. Before a run, CheckRegBeforePlay compares the
 * code with the preset front and rear lines and applies the forbid and require patterns, while
 * CheckPreRegBeforePlay turns pattern hits into C++ constant declarations.
 */
using Dravilix.Morton3D.Player.Config;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Abstract, so only subclasses are instantiated. They may override the virtual checking and
    /// loading members; here CheckRegAfterPlay only returns an empty string.
    /// </summary>
    public abstract class CodeCommonInfo
    {
        /// <summary>
        /// Log tag passed with the naming warning in CheckPreRegBeforePlay.
        /// </summary>
        private const string TAG = "[CodeCommonInfo.AI]";

        /// <summary>The Python code sent to a board when there is no code to send.</summary>
        public const string PY_CODE_DEFAULT = "";
        /// <summary>
        /// Static and read once from GlobalSettings when the type is first initialized.
        /// GetJsRegexFromWebJson uses it as the host for every rule download, so a later change to
        /// the setting does not reach it unless this field is reassigned.
        /// </summary>
        public static string WebRegexServerHost = Scripts.Application.Models.GlobalSettings.WebRegexServerUrl;
        #region [AIGC]

        /// <summary>
        /// Set by SetAIGCInfo from the config's argcType string. Each Parse method below returns at
        /// once unless this matches its own kind, so at most one of them reads appConfig per call
        /// of ParseAIJsonData.
        /// </summary>
        public ArgcType argcType;
        public bool enableAIGC;
        /// <summary>
        /// String form of appConfig's codeTemplates node, filled by either the Text2Text or the
        /// IntelligentAgent parser.
        /// </summary>
        public string codeStrTemplates;
        public string robotId;
        public ImageGenerationConfig text2ImageConfig;
        /// <summary>
        /// The whole appConfig node as a string; only ParseText2Image fills it.
        /// </summary>
        public string appConfigJson;
        public string selfProblemConfig;
        #endregion

        #region 题目信息

        public string templateName;
        public string title;
        public string description;
        public string descriptionSource;
        public string courseName;

        /// <summary>Id of the course the IDE was opened for (names the local project folder).</summary>
        public long courseId;
        public string projectUrl;
        public string grammarJudgementUrl;
        public string sb3Url;
        public string taskTargetContentJson;
        public string inputText;
        public string inputTextSource;
        public string outputText;
        public string outputTextSource;
        public string tips;
        public OJSample[] samplesSources;
        public List<string> inputSampleText;
        public List<string> inputSampleTextSource;
        public List<string> outputSampleText;
        public List<string> outputSampleTextSource;
        public string userTmeAndMemory;
        public string userTmeAndMemorySource;
        public string draftUrl;
        public bool showDebugMode;
        public H5ButtonConfig h5ButtonConfig;
        public bool isHomework;
        public string defaultOpenFile;
        public string runResultShowUrl;
        public bool isSupportH5;
        public string answerUrl;
        public bool isLargeStage;
        public bool isFreeCreation;
        public string freeCreationCover;
        public bool needMicrophone;
        public bool needFaceInput;
        public bool needPhoneVisit;
        public bool needExpressionRecognition;
        public bool enableMobileComment;
        public bool defaultMobileComment;
        public bool bulkDeleteEnabled;
        public StageType stageType;

        #endregion

        #region [Json配置key]

        private const string frontCode = "frontCode";
        private const string rearCode = "rearCode";
        private const string ruleRegN = "ruleRegN";
        private const string ruleRegY = "ruleRegY";
        private const string preRuleReg = "preRuleReg";
        private const string noticeRegN = "noticeRegN";
        private const string noticeRegY = "noticeRegY";
        private const string errReg = "errReg";
        private const string front_end_code = "front_end_code";
        private const string indent = "indent";
        private const string server_contact_code = "server_contact_code";
        private const string front_end_code_mobile = "front_end_code_mobile";

        #endregion

        /// <summary>
        /// When argcType is Text2Text, copies codeTemplates from appConfig.textGenerationConfig and
        /// robotId from appConfig. A missing node leaves the matching field as it was, so an
        /// earlier value survives a config that lacks it.
        /// </summary>
        public void ParseText2Text(Dravilix.Morton3D.Player.Config.IConfig questionConfig)
        {
            if (argcType != ArgcType.Text2Text) return;

            // AI生成相关
            if (questionConfig.Has("appConfig"))
            {
                var appConfig = questionConfig.Read("appConfig");
                if (appConfig.Has("textGenerationConfig"))
                {
                    var backAIGCConfig = appConfig.Read("textGenerationConfig");
                    if (backAIGCConfig.Has("codeTemplates"))
                    {
                        codeStrTemplates = backAIGCConfig.Read("codeTemplates").ToString();
                    }
                }


                if (appConfig.Has("robotId"))
                {
                    robotId = appConfig.ReadString("robotId");
                }
            }
        }

        /// <summary>
        /// Same as ParseText2Text, but runs only for IntelligentAgent and reads codeTemplates from
        /// appConfig.agentConfigCore. In both parsers robotId comes from appConfig itself.
        /// </summary>
        public void ParseIntelligentAgent(Dravilix.Morton3D.Player.Config.IConfig questionConfig)
        {
            if (argcType != ArgcType.IntelligentAgent) return;

            // AI生成相关
            if (questionConfig.Has("appConfig"))
            {
                var appConfig = questionConfig.Read("appConfig");
                if (appConfig.Has("agentConfigCore"))
                {
                    var backAIGCConfig = appConfig.Read("agentConfigCore");
                    if (backAIGCConfig.Has("codeTemplates"))
                    {
                        codeStrTemplates = backAIGCConfig.Read("codeTemplates").ToString();
                    }
                }


                if (appConfig.Has("robotId"))
                {
                    robotId = appConfig.ReadString("robotId");
                }
            }
        }


        /// <summary>
        /// 文生图配置解析
        /// </summary>
        /// <param name="questionConfig"></param>
        public void ParseText2Image(Dravilix.Morton3D.Player.Config.IConfig questionConfig)
        {
            if (argcType != ArgcType.Text2Image) return;

            // Keeps the entire appConfig as text instead of picking out codeTemplates. robotId is
            // then read from the same node in a second lookup.
            if (questionConfig.Has("appConfig"))
            {
                appConfigJson = questionConfig.Read("appConfig").ToString();
            }

            // AI生成相关
            if (questionConfig.Has("appConfig"))
            {
                var appConfig = questionConfig.Read("appConfig");
                if (appConfig.Has("robotId"))
                {
                    robotId = appConfig.ReadString("robotId");
                }
            }
        }

        /// <summary>
        /// 解析AI信息
        /// </summary>
        /// <param name="questionConfig"></param>
        public void ParseAIJsonData(Dravilix.Morton3D.Player.Config.IConfig questionConfig)
        {
            enableAIGC = questionConfig.ReadBool("enableAIGC");

            // If argcType is missing, or holds a string SetAIGCInfo does not recognize, argcType
            // keeps its earlier value and the parsers below act on that older kind.
            if (questionConfig.Has("argcType"))
            {
                string argcTypeStr = questionConfig.ReadString("argcType");
                SetAIGCInfo(argcTypeStr);
            }

            // The three calls exclude each other by argcType. For example, argcType Text2Image
            // makes the first two return at once, and only ParseText2Image fills appConfigJson and
            // robotId. SetAIGCInfo has to run ahead of these, since each one reads argcType.
            ParseText2Text(questionConfig);
            ParseIntelligentAgent(questionConfig);
            ParseText2Image(questionConfig);
        }

        /// <summary>
        /// Maps the exact, case-sensitive names Text2Text, IntelligentAgent and Text2Image onto
        /// ArgcType. Any other string, null included, is ignored and argcType stays unchanged.
        /// </summary>
        public void SetAIGCInfo(string argcTypeStr)
        {
            if (argcTypeStr == "Text2Text")
            {
                argcType = ArgcType.Text2Text;
            }
            else if (argcTypeStr == "IntelligentAgent")
            {
                argcType = ArgcType.IntelligentAgent;
            }
            else if (argcTypeStr == "Text2Image")
            {
                argcType = ArgcType.Text2Image;
            }

        }

        private PythonSoftIdeType _ideType;
        public PythonSoftIdeType ideType
        {
            get => _ideType;
            // Setting CC stores PtoS and raises ptoSUseCCMode. Assigning CC and then reading
            // ideType gives PtoS with ptoSUseCCMode true. Any other value is stored as is and
            // clears the flag.
            set
            {
                ptoSUseCCMode = value == PythonSoftIdeType.CC;
                _ideType = value == PythonSoftIdeType.CC ? PythonSoftIdeType.PtoS : value;
            }
        }

        /// <summary>
        /// 是否用CC模式
        /// </summary>
        public bool ptoSUseCCMode { get; private set; }
        public string  projectExtendJson { get; set; } // 项目的初始化参数，用于横轮，抬头显示@作品摘要, H5存储的扩展字段
        public string  projectDefaultExtendJson { get; set; } // 记录打开时用到的默认值，用于恢复默认值时对比
        public string  projectExtendJsonMD5 { get; set; } // 记录打开时用到的默认值的md5 用户上传云存储标记与默认值的差异
        public string  projectDraftExtendJsonMD5 { get; set; } // 记录打开时项目背后草稿数据的已有的扩展字段md5用于判断是否是变化过得内容
        public string  originProjectExtendJson { get; set; } 

        #region 语法图解正则检测
        public virtual List<CodeCommonTemplate> codeTemplates { get; set; }

        /// <summary>
        /// Rule store that the loaders fill and the check methods read. It stays null until
        /// InitRegConfigFromJSFile or a subclass assigns it. While it is null, CheckRegBeforePlay
        /// passes every code and CheckPreRegBeforePlay returns an empty string.
        /// </summary>
        public virtual CodeCommonRegConfig codeCommonRegConfig { get; set; }
        //Json配置文件，用于记录课程配置
        public string ConfigJsonContent { get; set; }
        // 播放之前进行正则检测
        public virtual string CheckRegBeforePlay(string codes)
        {
            // Null becomes an empty string, so the splitting and matching below get a valid input.
            if (string.IsNullOrEmpty(codes))
            {
                codes = "";
            }

            try
            {
                // With no rule config there is nothing to check, and the method falls through to
                // return null, the same value it returns when every rule passes.
                if (codeCommonRegConfig != null)
                {

                    // 规则(禁用)检测
                    string[] allCodes = IL2CppUtility.SplitCodes(codes);
                    List<string> 处理后的代码集合 = new List<string>();
                    for (int i = 0; i < allCodes.Length; i++)
                    {
                        string lineCode = allCodes[i];
                        if (!string.IsNullOrWhiteSpace(lineCode))
                        {
                            处理后的代码集合.Add(lineCode.TrimEnd());
                        }
                    }

                    var con = codeCommonRegConfig;
                    int codeCount = 0;
                    // The learner's first non-blank lines must equal the preset front lines, which
                    // get the same blank filter and trim. Each matched line is then emptied, not
                    // removed, so it keeps its slot. Example: code lines a, b, c with front line a
                    // become an empty line, b, c, which is later rebuilt as a leading newline
                    // followed by b and c.
                    if (con.frontCode != null)
                    {
                        List<string> frontCodeLines = con.frontCode.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.TrimEnd()).ToList();
                        // Fewer code lines than preset lines means preset code was deleted. The
                        // warning carries the full original front text from frontCodeStr.
                        if (处理后的代码集合.Count < frontCodeLines.Count)
                        {
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + con.frontCodeStr;
                        }
                        else
                        {
                            for (int i = 0; i < frontCodeLines.Count; i++)
                            {
                                if (!string.Equals(处理后的代码集合[i], frontCodeLines[i]))
                                {
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + con.frontCodeStr;
                                }
                                else
                                {
                                    处理后的代码集合[i] = 处理后的代码集合[i].Replace(frontCodeLines[i], "");
                                }
                            }
                        }
                    }

                    // The rear block is checked at the end of the list. With 5 code lines and 2
                    // rear lines, codeCount is 3 and indices 3 and 4 must match. These preset
                    // lines are compared as stored, without the blank filter or trim the front
                    // lines get, and a match again empties the slot.
                    if (con.rearCode != null)
                    {
                        if (处理后的代码集合.Count < con.rearCode.Count)
                        {
                            return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + con.rearCodeStr;
                        }
                        else
                        {
                            codeCount = 处理后的代码集合.Count - con.rearCode.Count;
                            for (int i = 0; i < con.rearCode.Count; i++)
                            {
                                if (!string.Equals(处理后的代码集合[codeCount + i], con.rearCode[i]))
                                {
                                    return "注意规则：不要修改预设代码哦\n点击【重做】按钮，可以恢复预设代码\n" + con.rearCodeStr;
                                }
                                else
                                {
                                    处理后的代码集合[codeCount + i] = 处理后的代码集合[codeCount + i].Replace(con.rearCode[i], "");
                                }
                            }
                        }
                    }


                    // Joins the remaining lines with a newline after each. Preset text no longer
                    // takes part in the pattern checks, so only the learner's own code can trigger
                    // or satisfy them.
                    codes = string.Empty;
                    for (int i = 0; i < 处理后的代码集合.Count; i++)
                    {
                        codes += 处理后的代码集合[i] + "\n";
                    }

                    // Forbid rules: the first pattern that matches returns its tip, with rules
                    // tried in list order. An empty pattern gives a null match and is skipped. A
                    // pattern that fails to parse falls back to one that needs a space, so that
                    // rule fires whenever the code contains a space.
                    if (con.ruleRegN != null)
                    {
                        foreach (var r in con.ruleRegN)
                        {
                            Match match = ChechMatch(codes, r.regExp);
                            if (match != null && match.Success)
                            {
                                return r.tip;
                            }
                        }
                    }

                    // Require rules: the first pattern that finds nothing returns its tip. With
                    // the same fallback, an unparsable pattern passes only when the code contains
                    // a space.
                    if (con.ruleRegY != null)
                    {
                        foreach (var r in con.ruleRegY)
                        {
                            Match match = ChechMatch(codes, r.regExp);
                            if (match != null && !match.Success)
                            {
                                return r.tip;
                            }
                        }
                    }
                }


                // Null means every check passed; otherwise the result is the tip or warning of the
                // first check that failed.
                return null;
            }
            catch (Exception e)
            {
                // Any exception is logged and answered with null, the same result as a pass.
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// <see cref="CodeCommonRegConfig.preRuleReg"/>
        /// 对配置的每条规则，把命中结果(matched / count / matchedTexts[i])按 C++ 标准拼为代码
        /// </summary>
        public virtual string CheckPreRegBeforePlay(string codes)
        {
            // An empty string comes back when there is no config, no preRuleReg list, or an empty
            // list.
            if (!(codeCommonRegConfig != null && codeCommonRegConfig.preRuleReg != null)) return "";
            if (codeCommonRegConfig.preRuleReg.Count == 0) return "";
            var sb = new System.Text.StringBuilder();
            try
            {
                // Example: tip loop with hits for and while emits const bool loop_matched=
                // true;const int loop_count= 2; and then loop_matchedTexts_0 and
                // loop_matchedTexts_1 holding the escaped texts. Everything runs together on one
                // line, with only the semicolons between declarations.
                foreach (var reg in codeCommonRegConfig.preRuleReg)
                {
                    // Null entries and entries with an empty tip are skipped, because tip becomes
                    // the prefix of every identifier emitted for the rule.
                    if (reg == null) continue;

                    //防御: 命名不规范的 key 会让生成代码编译失败
                    if (string.IsNullOrEmpty(reg.tip)) continue;
                    // A tip that fails IsCStandards is only logged; declarations are still emitted
                    // for it.
                    if (!IL2CppUtility.IsCStandards(reg.tip))
                    {
                        IL2Log.LogError("CheckPreRegBeforePlay: reg.tip \"" + reg.tip + "\" 不符合 C++ 变量命名规范(只能字母/数字/下划线,且不能以数字开头),生成的代码可能编译不过", TAG);
                    }

                    MatchCollection matches = IL2CppUtility.ChechMatches(codes, reg.regExp);
                    // A null matches gives a count of 0. The array is sized to the whole
                    // collection, but m counts only successful non-null matches, and only m drives
                    // the output.
                    int matchCount = matches?.Count ?? 0;
                    string[] matchedTexts = matchCount > 0 ? new string[matchCount] : null;
                    int m = 0;
                    if (matchedTexts != null)
                    {
                        foreach (Match one in matches)
                        {
                            if (one == null || !one.Success) continue;
                            matchedTexts[m++] = one.Value;
                        }
                    }

                    // 声明 matched / count
                    sb.Append("const bool ").Append(reg.tip).Append("_matched= ").Append(m > 0 ? "true" : "false").Append(';');
                    sb.Append("const int ").Append(reg.tip).Append("_count= ").Append(m).Append(';');
                    
                    // 描述 matchedText_n
                    if (m == 0)
                    {
                        // With no hits, a single empty _matchedTexts_0 is still declared, so the
                        // index-0 name exists whether or not anything matched.
                        sb.Append("const string ").Append(reg.tip).Append("_matchedTexts_0=\"\";");
                    }
                    else
                    {
                        for (int i = 0; i < m; i++)
                        {
                            // Each text goes through EscapeCppStringLiteral before it is placed
                            // between the quotes.
                            sb.Append("const string ").Append(reg.tip)
                              .Append("_matchedTexts_").Append(i).Append("=\"")
                              .Append(IL2CppUtility.EscapeCppStringLiteral(matchedTexts[i])).Append("\";");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception, the declarations built so far are still returned, because sb
                // is read after the catch.
                Debug.LogErrorFormat("CheckPreRegBeforePlay exception {0}", e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads a slash-delimited pattern. The first character is dropped. Then a trailing /m
        /// selects Multiline, and a trailing /s or /y selects Singleline. Otherwise one closing
        /// character is removed and no options apply. Examples: /abc/m becomes abc with Multiline,
        /// and /abc/ becomes abc with None. An empty pattern returns null, which callers skip.
        /// </summary>
        protected virtual Match ChechMatch(string input, string pattern, bool exceptionJump = false)
        {
            if (string.IsNullOrEmpty(pattern)) return null;
            RegexOptions regexOptions = RegexOptions.Singleline;

            string checkReg = pattern;
            if (checkReg.Length >= 1)
            {
                checkReg = pattern.Remove(0, 1);
            }

            if (checkReg.EndsWith("/m"))
            {
                regexOptions = RegexOptions.Multiline;
                if (checkReg.Length >= 2)
                {
                    checkReg = checkReg.Substring(0, checkReg.Length - 2);
                }
                else
                {
                    checkReg = checkReg.Replace("/m", "");
                }
            }
            else if (checkReg.EndsWith("/s") || checkReg.EndsWith("/y"))
            {
                regexOptions = RegexOptions.Singleline;
                if (checkReg.Length >= 2)
                {
                    checkReg = checkReg.Substring(0, checkReg.Length - 2);
                }
                else
                {
                    if (checkReg.EndsWith("/s"))
                    {
                        checkReg = checkReg.Replace("/s", "");
                    }
                    else if (checkReg.EndsWith("/y"))
                    {
                        checkReg = checkReg.Replace("/y", "");
                    }
                }
            }
            else
            {
                //拒绝添加参数
                regexOptions = RegexOptions.None;
                if (checkReg.Length >= 1)
                {
                    checkReg = checkReg.Substring(0, checkReg.Length - 1);
                }
            }

            // timeout only appears in the log text; Regex.Match is called without a time limit.
            int timeout = 8;
            Match match = null;
            try
            {
                // The options here are exactly one of Multiline, Singleline or None, never a
                // combination.
                match = Regex.Match(input, checkReg, regexOptions);
            }
            catch (Exception e)
            {
                // When the pattern does not parse, exceptionJump picks the fallback. (?!) can
                // never match, while .* followed by a space matches as soon as the input holds a
                // space. The original pattern, the converted pattern and the whole input are
                // logged.
                var errorReg = exceptionJump ? "(?!)" : ".* ";
                match = Regex.Match(input, errorReg, regexOptions);
                Debug.LogError($"正则表达式解析失败->原始正则:{pattern}->C#正则->{checkReg}->检测超时时间->{timeout}秒->匹配内容->{input}" + e?.ToString());
            }

            return match;
        }

        // 使用运行时代码检测
        public virtual string CheckRegAfterPlay(string codes, bool isError)
        {
            // The base version reports nothing; subclasses may override it to check code after it
            // has run.
            return "";
        }

        /// <summary>
        /// Replaces any earlier rule config with one whose eight lists are empty. The loaders only
        /// add to these lists, and GetCommonRegItems reads the config without a null check, so this
        /// must run before them. Calling it again drops every rule loaded so far.
        /// </summary>
        public virtual void InitRegConfigFromJSFile()
        {
            codeCommonRegConfig = new CodeCommonRegConfig();
            codeCommonRegConfig.frontCode = new List<string>();
            codeCommonRegConfig.rearCode = new List<string>();
            codeCommonRegConfig.ruleRegN = new List<CodeCommonRegItem>();
            codeCommonRegConfig.ruleRegY = new List<CodeCommonRegItem>();
            codeCommonRegConfig.preRuleReg = new List<CodeCommonRegItem>();
            codeCommonRegConfig.noticeRegN = new List<CodeCommonRegItem>();
            codeCommonRegConfig.noticeRegY = new List<CodeCommonRegItem>();
            codeCommonRegConfig.errReg = new List<CodeCommonRegItem>();
        }

        /// <summary>
        /// Loads one rule list from a URL-encoded string. Entries are separated by valuePattern,
        /// and key and value by keyPattern; both are regular expressions handed to Regex.Split.
        /// There is no await, so the work is done before the task is returned. The result is false
        /// when anything throws, for example when codeCommonRegConfig is unset.
        /// </summary>
        public async FSTask<bool> SetNoticeRegConfig(string content, string jsFileKey, string keyPattern = "_k=_", string valuePattern = "_v=_")
        {
            try
            {
                // Decoding comes before splitting, so separators that arrive percent-encoded still
                // split.
                content = WebUtility.UrlDecode(content);
                var contents = Regex.Split(content, valuePattern);
                foreach (var c in contents)
                {
                    if (string.IsNullOrEmpty(c))
                    {
                        continue;
                    }

                    var cs = Regex.Split(c, keyPattern);
                    var test = GetCommonRegItems(jsFileKey);
                    // An entry without a key marker is a code block. For frontCode or rearCode its
                    // lines are appended to the preset list and the raw text replaces frontCodeStr
                    // or rearCodeStr. With several such entries the lines accumulate, but only the
                    // last text is kept.
                    if (cs.Length == 1)
                    {
                        if (test is List<string> comStrs)
                        {
                            var csStr = cs[0];
                            if (jsFileKey == frontCode || jsFileKey == rearCode)
                            {
                                SetCodeStr(jsFileKey, GetMultiLineCodeStr(csStr, comStrs));
                            }
                            else
                            {
                                comStrs.Add(csStr);
                            }
                        }
                    }
                    else if (cs.Length >= 2)
                    {
                        // An entry with a key marker becomes a rule, with the text before the
                        // marker as tip and the text after it as pattern. For example,
                        // noLoop_k=_/while/ gives tip noLoop and regExp /while/. Parts beyond the
                        // second are ignored. Unknown keys, for which GetCommonRegItems returns
                        // null, are skipped.
                        if (test == null) continue;
                        if (test is List<CodeCommonRegItem> ccri)
                        {
                            ccri.Add(new CodeCommonRegItem() { regExp = cs[1].ToString(), tip = cs[0].ToString() });
                        }
                        else if (test is List<string> strs)
                        {
                            strs.Add(cs[1].ToString());
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects, in order, the text after the key marker of each entry and drops entries
        /// without a marker; codeCommonRegConfig is not touched. Example: a_k=_X_v=_b_k=_Y gives X
        /// and Y. The capacity of 3 is only a starting size.
        /// </summary>
        public async FSTask<string[]> SetFrontRearCodeConfig(string content, string keyPattern = "_k=_", string valuePattern = "_v=_")
        {
            List<string> result = new List<string>(3);
            content = WebUtility.UrlDecode(content);
            var contents = Regex.Split(content, valuePattern);
            foreach (var c in contents)
            {
                if (string.IsNullOrEmpty(c))
                {
                    continue;
                }

                var cs = Regex.Split(c, keyPattern);
                if (cs.Length >= 2)
                    result.Add(cs[1]);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads only the first entry, so a_k=_4 yields 4. The result is 0 when the marker is
        /// missing, when the first entry is empty because content begins with the separator, or
        /// when int.Parse rejects the number; the last case is logged first.
        /// </summary>
        public async FSTask<int> SetCodeIndentConfig(string content, string keyPattern = "_k=_", string valuePattern = "_v=_")
        {
            content = WebUtility.UrlDecode(content);
            var contents = Regex.Split(content, valuePattern);
            if (contents.Length > 0)
            {
                var cs = Regex.Split(contents[0], keyPattern);
                if (cs.Length >= 2)
                {
                    int indent = 0;
                    try
                    {
                        indent = int.Parse(cs[1]);
                    }
                    catch (Exception e)
                    {
                        IL2Log.LogError(e.ToString(), "SetCodeIndentConfig");
                    }

                    return indent;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same extraction as SetFrontRearCodeConfig: each entry's text after the key marker, in
        /// order, with unmarked entries dropped and nothing stored on the instance.
        /// </summary>
        public async FSTask<string[]> SetConcatServerCodeConfig(string content, string keyPattern = "_k=_", string valuePattern = "_v=_")
        {
            content = WebUtility.UrlDecode(content);
            var contents = Regex.Split(content, valuePattern);
            List<string> result = new List<string>();
            foreach (var c in contents)
            {
                if (string.IsNullOrEmpty(c))
                {
                    continue;
                }

                var cs = Regex.Split(c, keyPattern);
                if (cs.Length >= 2)
                    result.Add(cs[1]);
            }

            return result.ToArray();
        }

        /// <summary>
        /// 从标准结构的json里拉取正则表达式相关的字段
        /// </summary>
        /// <param name="jsPath"></param>
        /// <returns></returns>
        public async FSTask<string> GetJsRegexFromWebJson(string jsPath)
        {
            // Fetches the rule script at jsPath from WebRegexServerHost through the shared WebAPI
            // instance and returns its JSON text unchanged.
            WebAPI webAPI = WebAPI.Instance;
            string json = await webAPI.GetJSToJsonFromWeb(WebRegexServerHost, jsPath);
            return json;
        }

        /// <summary>
        /// Splits source on CRLF, or on LF when that gives a single piece, and appends the pieces
        /// to codes. It then removes empty strings from the end of the whole list, counting entries
        /// that were already there; interior empty lines stay. Example: a LF b LF LF adds a, b and
        /// two empty strings, then trims to a, b. Returns source untouched, and callers store it as
        /// frontCodeStr or rearCodeStr.
        /// </summary>
        public string GetMultiLineCodeStr(string source, List<string> codes)
        {
            string[] lineCodes = source.Split("\r\n");
            if (lineCodes.Length == 1)
            {
                lineCodes = source.Split("\n");
            }

            // An empty source adds nothing instead of one empty line.
            if (lineCodes.Length == 1 && string.IsNullOrEmpty(lineCodes[0]))
            {
            }
            else
            {
                codes.AddRange(lineCodes);
            }

            for (var i = codes.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(codes[i]))
                {
                    codes.RemoveAt(i);
                }
                else break;
            }

            return source;
        }

        /// <summary>
        /// Returns the list behind a rule key as a non-generic IList: List&lt;string&gt; for
        /// frontCode and rearCode, and List&lt;CodeCommonRegItem&gt; for the six pattern keys, so
        /// callers choose the add path by type test. Any other key, indent included, yields null.
        /// </summary>
        public IList GetCommonRegItems(string key)
        {
            switch (key)
            {
                case ruleRegN:
                    return codeCommonRegConfig.ruleRegN;
                case ruleRegY:
                    return codeCommonRegConfig.ruleRegY;
                case preRuleReg:
                    return codeCommonRegConfig.preRuleReg;
                case noticeRegN:
                    return codeCommonRegConfig.noticeRegN;
                case noticeRegY:
                    return codeCommonRegConfig.noticeRegY;
                case errReg:
                    return codeCommonRegConfig.errReg;
                case frontCode:
                    return codeCommonRegConfig.frontCode;
                case rearCode:
                    return codeCommonRegConfig.rearCode;
            }

            return null;
        }

        /// <summary>
        /// Stores the raw text of a preset block; keys other than frontCode and rearCode are
        /// ignored.
        /// </summary>
        private void SetCodeStr(string key, string content)
        {
            switch (key)
            {
                case frontCode:
                    codeCommonRegConfig.frontCodeStr = content;
                    break;
                case rearCode:
                    codeCommonRegConfig.rearCodeStr = content;
                    break;
            }
        }

        /// <summary>
        /// Loads only the part of the grammar JSON named by key, so callers invoke it once per key.
        /// Being async void, it cannot be awaited; its exceptions are logged here. Every rule key
        /// appends, so repeating a key duplicates its entries.
        /// </summary>
        public virtual async void GetDataFromJson(string key, ICodeIdeViewController codeIdeViewController = null, bool isByMorton = false)
        {
            try
            {
                JsonData data = null;
                // Without a controller nothing is fetched and the cache stays null, so a later
                // call that passes one still fetches. Once set, the cache is reused for every key
                // and is not refreshed here.
                if (grammarJsonData == null)
                {
                    if (codeIdeViewController != null)
                        data = await codeIdeViewController.GetGrammarJsonData();
                    grammarJsonData = data;
                }
                else
                {
                    data = grammarJsonData;
                }

                string nodeNamekey = string.Empty;

                // Every key is handled only when noticeDict exists, including front_end_code,
                // indent and server_contact_code, which sit beside it.
                if (data != null && data.ContainsKey("noticeDict"))
                {
                    JsonData noticeDictConfig = null;
                    JsonData dictConfig = null;
                    // With isByMorton the rules sit one level deeper, under the first key of
                    // noticeDict. That key's name is kept in nodeNamekey and later selects the
                    // same node inside front_end_code and the other arrays. An empty noticeDict
                    // leaves dictConfig null, and the rule cases then do nothing.
                    if (isByMorton)
                    {
                        JsonData tempData = data["noticeDict"];
                        List<string> keyTemps = tempData.Keys.ToList<string>();
                        if (keyTemps.Count > 0)
                        {
                            nodeNamekey = keyTemps[0];
                            dictConfig = tempData[nodeNamekey];
                        }
                    }
                    else
                    {
                        noticeDictConfig = data;
                        dictConfig = noticeDictConfig["noticeDict"];
                    }

                    switch (key)
                    {
                        case frontCode:
                            string frontCodeStr = string.Empty;
                            if ((dictConfig != null && dictConfig.ContainsKey(frontCode)))
                            {
                                frontCodeStr = ((JsonData)dictConfig).ReadString(frontCode);
                                codeCommonRegConfig.frontCodeStr = GetMultiLineCodeStr(frontCodeStr, codeCommonRegConfig.frontCode);
                            }

                            break;
                        case rearCode:
                            string rearCodeStr = string.Empty;
                            if ((dictConfig != null && dictConfig.ContainsKey(rearCode)))
                            {
                                rearCodeStr = ((JsonData)dictConfig).ReadString(rearCode);
                                codeCommonRegConfig.rearCodeStr = GetMultiLineCodeStr(rearCodeStr, codeCommonRegConfig.rearCode);
                            }

                            break;
                        // A pattern map becomes CodeCommonRegItem entries, with the JSON key as
                        // tip and the value as regExp. For example, a key holding a warning text
                        // with value /goto/ gives that tip and pattern.
                        case ruleRegN:
                            if (dictConfig != null && dictConfig.ContainsKey(ruleRegN))
                            {
                                var ruleRegnConfig = dictConfig[ruleRegN].ToJson();
                                Dictionary<string, string> ruleRegNDict = JsonMapper.ToObject<Dictionary<string, string>>(ruleRegnConfig);
                                foreach (var ruleReg in ruleRegNDict)
                                {
                                    codeCommonRegConfig.ruleRegN.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case ruleRegY:
                            if (dictConfig != null && dictConfig.ContainsKey(ruleRegY))
                            {
                                var ruleRegyConfig = dictConfig[ruleRegY].ToJson();
                                Dictionary<string, string> ruleRegYDict = JsonMapper.ToObject<Dictionary<string, string>>(ruleRegyConfig);
                                foreach (var ruleReg in ruleRegYDict)
                                {
                                    codeCommonRegConfig.ruleRegY.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case preRuleReg:
                            if (dictConfig != null && dictConfig.ContainsKey(preRuleReg))
                            {
                                var preRuleRegConfig = dictConfig[preRuleReg].ToJson();
                                Dictionary<string, string> preRuleRegDict = JsonMapper.ToObject<Dictionary<string, string>>(preRuleRegConfig);
                                foreach (var ruleReg in preRuleRegDict)
                                {
                                    codeCommonRegConfig.preRuleReg.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case errReg:
                            if (dictConfig != null && dictConfig.ContainsKey(errReg))
                            {
                                var errRegStr = dictConfig[errReg].ToJson();
                                Dictionary<string, string> errRegDict = JsonMapper.ToObject<Dictionary<string, string>>(errRegStr);
                                foreach (var ruleReg in errRegDict)
                                {
                                    codeCommonRegConfig.errReg.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case noticeRegN:
                            if (dictConfig != null && dictConfig.ContainsKey(noticeRegN))
                            {
                                var noticeRegNStr = dictConfig[noticeRegN].ToJson();
                                Dictionary<string, string> noticeRegNJsonDict = JsonMapper.ToObject<Dictionary<string, string>>(noticeRegNStr);
                                foreach (var ruleReg in noticeRegNJsonDict)
                                {
                                    codeCommonRegConfig.noticeRegN.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case noticeRegY:
                            if (dictConfig != null && dictConfig.ContainsKey(noticeRegY))
                            {
                                var noticeRegYStr = dictConfig[noticeRegY].ToJson();
                                Dictionary<string, string> noticeRegYJsonDict = JsonMapper.ToObject<Dictionary<string, string>>(noticeRegYStr);
                                foreach (var ruleReg in noticeRegYJsonDict)
                                {
                                    codeCommonRegConfig.noticeRegY.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                                }
                            }

                            break;
                        case front_end_code:

                            if (data.ContainsKey(front_end_code))
                            {
                                JsonData frontEndCode = data[front_end_code];
                                if (isByMorton)
                                {
                                    frontEndCode = data[front_end_code][nodeNamekey];
                                }

                                // The array is stored in full. With a controller, element 0
                                // becomes its frontCode and element 1 its endCode, both after
                                // JsCodePreprocessing. Element 2 is passed as studentCodeRetract
                                // without preprocessing, so a two-element array leaves
                                // studentCodeRetract as it was.
                                if (frontEndCode.IsArray)
                                {
                                    codeCommonRegConfig.frontRearCode = JsonMapper.ToObject<string[]>(frontEndCode.ToJson());
                                    if (codeIdeViewController != null)
                                    {
                                        if (codeCommonRegConfig.frontRearCode != null && codeCommonRegConfig.frontRearCode.Length >= 1)
                                        {
                                            codeIdeViewController.frontCode = codeIdeViewController.JsCodePreprocessing(codeCommonRegConfig.frontRearCode[0]);
                                        }

                                        if (codeCommonRegConfig.frontRearCode != null && codeCommonRegConfig.frontRearCode.Length >= 2)
                                        {
                                            codeIdeViewController.endCode = codeIdeViewController.JsCodePreprocessing(codeCommonRegConfig.frontRearCode[1]);
                                        }

                                        if (codeCommonRegConfig.frontRearCode != null && codeCommonRegConfig.frontRearCode.Length >= 3)
                                        {
                                            codeIdeViewController.studentCodeRetract = codeCommonRegConfig.frontRearCode[2];
                                        }
                                    }
                                }
                            }

                            // Makes frontRearCode non-null after this case, even when the key is
                            // missing or not an array.
                            if (codeCommonRegConfig.frontRearCode == null)
                                codeCommonRegConfig.frontRearCode = Array.Empty<string>();
                            break;
                        // indent comes from the top level of data, not from the node chosen by
                        // isByMorton. A value int.Parse rejects is logged and leaves the old
                        // indent.
                        case indent:
                            if (data.ContainsKey(indent))
                            {
                                string indentStr = data[indent].ToString();
                                try
                                {
                                    codeCommonRegConfig.indent = int.Parse(indentStr);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError("解析Json[indent]字段异常" + e?.ToString());
                                }
                            }

                            break;
                        // Same shape as front_end_code, but the array is only stored and no
                        // controller field is set.
                        case server_contact_code:
                            if (data.ContainsKey(server_contact_code))
                            {
                                JsonData serverContactCode = data[server_contact_code];
                                if (isByMorton)
                                {
                                    serverContactCode = data[server_contact_code][nodeNamekey];
                                }

                                if (serverContactCode.IsArray)
                                {
                                    codeCommonRegConfig.serverContactCode = JsonMapper.ToObject<string[]>(serverContactCode.ToJson());
                                }
                            }

                            if (codeCommonRegConfig.serverContactCode == null)
                                codeCommonRegConfig.serverContactCode = Array.Empty<string>();
                            break;

                        // The mobile variant copies elements into the controller only when it is a
                        // CppNewHardwareViewController. Unlike the other array cases, it falls
                        // back to an empty array only when the key exists, so a missing key can
                        // leave frontRearCodeMobile null.
                        case front_end_code_mobile:
                            if (data.ContainsKey(front_end_code_mobile))
                            {
                                JsonData frontEndCodeMobile = data[front_end_code_mobile];
                                if (isByMorton)
                                {
                                    frontEndCodeMobile = data[front_end_code_mobile][nodeNamekey];
                                }

                                if (frontEndCodeMobile.IsArray)
                                {
                                    codeCommonRegConfig.frontRearCodeMobile = JsonMapper.ToObject<string[]>(frontEndCodeMobile.ToJson());
                                    if (codeIdeViewController != null && codeIdeViewController is CppNewHardwareViewController)
                                    {
                                        var cpphardwareViewController = codeIdeViewController as CppNewHardwareViewController;
                                        if (codeCommonRegConfig.frontRearCodeMobile != null && codeCommonRegConfig.frontRearCodeMobile.Length >= 1)
                                        {
                                            cpphardwareViewController.frontCodeMobile = codeIdeViewController.JsCodePreprocessing(codeCommonRegConfig.frontRearCodeMobile[0]);
                                        }

                                        if (codeCommonRegConfig.frontRearCodeMobile != null && codeCommonRegConfig.frontRearCodeMobile.Length >= 2)
                                        {
                                            cpphardwareViewController.endCodeMobile = codeIdeViewController.JsCodePreprocessing(codeCommonRegConfig.frontRearCodeMobile[1]);
                                        }

                                        if (codeCommonRegConfig.frontRearCodeMobile != null && codeCommonRegConfig.frontRearCodeMobile.Length >= 3)
                                        {
                                            cpphardwareViewController.studentCodeRetractMobile = codeCommonRegConfig.frontRearCodeMobile[2];
                                        }
                                    }
                                }

                                if (codeCommonRegConfig.frontRearCodeMobile == null)
                                    codeCommonRegConfig.frontRearCodeMobile = Array.Empty<string>();
                            }

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("服务器解析Json字段异常" + e?.ToString());
            }
        }

        //解析的Json数据
        public string grammarJsonContent = string.Empty;

        #region[Json数据的顶级key]
        /// <summary>
        /// The eight rule keys read from noticeDict, spelled the same as the private key constants.
        /// </summary>
        public static string[] GetGrammarJSNoticdeDictKeys = new[]
            { "frontCode", "rearCode", "ruleRegN", "ruleRegY", "preRuleReg", "noticeRegN", "noticeRegY", "errReg" };
        #endregion
        /// <summary>
        /// Same parsing as GetDataFromJson, but from a JSON string and for all keys in one pass.
        /// front_end_code, indent, server_contact_code and front_end_code_mobile are read even
        /// without noticeDict. Nothing is cached and no controller is updated. Lists are appended
        /// to, so InitRegConfigFromJSFile must have created them, and a second call on the same
        /// data duplicates the rules.
        /// </summary>
        public virtual void SetDataFromJson(string json, bool isByMorton = false)
        {
            try
            {
                JsonData data = JsonMapper.ToObject(json);
                string nodeNamekey = string.Empty;
                if (data.ContainsKey("noticeDict"))
                {
                    JsonData noticeDictConfig = null;
                    JsonData dictConfig = null;
                    // With isByMorton and an empty noticeDict, dictConfig stays null and the first
                    // ContainsKey below throws. The catch logs it, and none of the remaining keys
                    // are read.
                    if (isByMorton)
                    {
                        JsonData tempData = data["noticeDict"];
                        List<string> keyTemps = tempData.Keys.ToList<string>();
                        if (keyTemps.Count > 0)
                        {
                            nodeNamekey = keyTemps[0];
                            dictConfig = tempData[nodeNamekey];
                        }
                    }
                    else
                    {
                        noticeDictConfig = data;
                        dictConfig = noticeDictConfig["noticeDict"];
                    }

                    if (dictConfig.ContainsKey(frontCode))
                    {
                        var frontCodeStr = dictConfig.ReadString(frontCode);
                        codeCommonRegConfig.frontCodeStr = GetMultiLineCodeStr(frontCodeStr, codeCommonRegConfig.frontCode);
                    }

                    if (dictConfig.ContainsKey(rearCode))
                    {
                        var rearCodeStr = dictConfig.ReadString(rearCode);
                        codeCommonRegConfig.rearCodeStr = GetMultiLineCodeStr(rearCodeStr, codeCommonRegConfig.rearCode);
                    }

                    if (dictConfig.ContainsKey(ruleRegN))
                    {
                        var ruleRegnConfig = dictConfig[ruleRegN].ToJson();
                        Dictionary<string, string> ruleRegNDict = JsonMapper.ToObject<Dictionary<string, string>>(ruleRegnConfig);
                        foreach (var ruleReg in ruleRegNDict)
                        {
                            codeCommonRegConfig.ruleRegN.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }

                    if (dictConfig.ContainsKey(ruleRegY))
                    {
                        var ruleRegyConfig = dictConfig[ruleRegY].ToJson();
                        Dictionary<string, string> ruleRegYDict = JsonMapper.ToObject<Dictionary<string, string>>(ruleRegyConfig);
                        foreach (var ruleReg in ruleRegYDict)
                        {
                            codeCommonRegConfig.ruleRegY.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }

                    if (dictConfig.ContainsKey(preRuleReg))
                    {
                        var preRuleRegConfig = dictConfig[preRuleReg].ToJson();
                        Dictionary<string, string> preRuleRegDict = JsonMapper.ToObject<Dictionary<string, string>>(preRuleRegConfig);
                        foreach (var ruleReg in preRuleRegDict)
                        {
                            codeCommonRegConfig.preRuleReg.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }

                    if (dictConfig.ContainsKey(errReg))
                    {
                        var errRegStr = dictConfig[errReg].ToJson();
                        Dictionary<string, string> errRegDict = JsonMapper.ToObject<Dictionary<string, string>>(errRegStr);
                        foreach (var ruleReg in errRegDict)
                        {
                            codeCommonRegConfig.errReg.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }

                    if (dictConfig.ContainsKey(noticeRegN))
                    {
                        var noticeRegNStr = dictConfig[noticeRegN].ToJson();
                        Dictionary<string, string> noticeRegNJsonDict = JsonMapper.ToObject<Dictionary<string, string>>(noticeRegNStr);
                        foreach (var ruleReg in noticeRegNJsonDict)
                        {
                            codeCommonRegConfig.noticeRegN.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }

                    if (dictConfig.ContainsKey(noticeRegY))
                    {
                        var noticeRegYStr = dictConfig[noticeRegY].ToJson();
                        Dictionary<string, string> noticeRegYJsonDict = JsonMapper.ToObject<Dictionary<string, string>>(noticeRegYStr);
                        foreach (var ruleReg in noticeRegYJsonDict)
                        {
                            codeCommonRegConfig.noticeRegY.Add(new CodeCommonRegItem() { tip = ruleReg.Key, regExp = ruleReg.Value });
                        }
                    }
                }

                // Under isByMorton, the element picked is the one named by the first noticeDict
                // key, and that name stays empty when noticeDict is absent.
                if (data.ContainsKey(front_end_code))
                {
                    JsonData frontEndCode = data[front_end_code];
                    if (isByMorton)
                    {
                        frontEndCode = data[front_end_code][nodeNamekey];
                    }

                    if (frontEndCode.IsArray)
                    {
                        codeCommonRegConfig.frontRearCode = JsonMapper.ToObject<string[]>(frontEndCode.ToJson());
                    }
                }

                if (data.ContainsKey(indent))
                {
                    var indentStr = data[indent].ToString();
                    try
                    {
                        codeCommonRegConfig.indent = int.Parse(indentStr);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("解析Json[indent]字段异常" + e?.ToString());
                    }
                }

                // frontRearCode, serverContactCode and frontRearCodeMobile are each made non-null
                // here, whether or not their keys were present.
                if (codeCommonRegConfig.frontRearCode == null)
                    codeCommonRegConfig.frontRearCode = Array.Empty<string>();

                if (data.ContainsKey(server_contact_code))
                {
                    JsonData serverContactCode = data[server_contact_code];
                    if (isByMorton)
                    {
                        serverContactCode = data[server_contact_code][nodeNamekey];
                    }

                    if (serverContactCode.IsArray)
                    {
                        codeCommonRegConfig.serverContactCode = JsonMapper.ToObject<string[]>(serverContactCode.ToJson());
                    }
                }

                if (codeCommonRegConfig.serverContactCode == null)
                    codeCommonRegConfig.serverContactCode = Array.Empty<string>();

                if (data.ContainsKey(front_end_code_mobile))
                {
                    JsonData frontEndCodeMobile = data[front_end_code_mobile];
                    if (isByMorton)
                    {
                        frontEndCodeMobile = data[front_end_code_mobile][nodeNamekey];
                    }

                    if (frontEndCodeMobile.IsArray)
                    {
                        codeCommonRegConfig.frontRearCodeMobile = JsonMapper.ToObject<string[]>(frontEndCodeMobile.ToJson());
                    }
                }

                if (codeCommonRegConfig.frontRearCodeMobile == null)
                    codeCommonRegConfig.frontRearCodeMobile = Array.Empty<string>();
            }
            catch (Exception e)
            {
                // Invalid JSON, or any failure part way through, is only logged; rules added
                // before the failure remain in the lists.
                Debug.LogError("服务器解析Json字段异常" + e?.ToString());
            }
        }

        // 保存[老师演示用] 翻译或播放中的节点信息 用于演示其他题型还原场景
        public string cureentNodeInfo = string.Empty;
        #endregion

        #region IDE操作相关变量

        // IDE操作信息的当前数据基线版本
        public long ideActionBaseVersion = 0;
        // IDE操作信息的当前点位版本
        public long ideActionContentVersion = 0;

        // 是否为新OJ题目
        public bool IsNewOJJudge = false;

        // OJ题目ID
        public int ojProblemId = -1;

        // 题目ID
        public int questionId = -1;
        public bool isExam = false;
        // 是否为老师模式
        public bool isTeacherMode = false;

        // 是否为Pro首次
        public bool isPrepython = false;

        // 是否为默认快捷输入模式
        public bool UseQuickInputDefault = false;

        // 是否伪运行
        public bool fakeRun = false;

        // 硬件类型
        public int hardwareMode = 0;

        // 控制板类型
        public string controlBoardType = null;

        // 窗口中执行UI
        public bool runInWindow = false;

        // 锁英文输入
        public bool lockEnglishInput = false;

        // 草稿箱录题支持输入状态
        public bool inputCursorEnableInDraft = false;

        // 是否处于运行窗口的状态，用于上报是否处于多窗口运行状态
        public runInWindowState RunInWindowState = runInWindowState.None;

        // 虚拟键盘
        public bool virtualKey = false;

        // 是否开箱课程
        public bool isFunnyC = false;

        //手动放行
        public bool manualPassThrough = false;
        public string preFileUrl = "";

        #endregion

        #region 其他
        //动态加载之前使用。直接把用不变数据放到CodeCommonInfo
        public JsonData grammarJsonData;
        #endregion

        public enum runInWindowState
        {
            None,    // 普通运行状态
            Open,    // 多窗口运行中
            Hide     // 多窗口运行隐藏
        }
    }
}
