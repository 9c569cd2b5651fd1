/*
 * Checks a learner's Python code against a per-level rule set, both before a run and after it, and
 * returns the first matching tip or null. Both checks split the editor text into lines, drop blank
 * lines and trailing spaces, and strip the preset leading and trailing lines held in the config.
 * They then rebuild the remaining lines into one newline-joined string before any regex runs.
 * InitRegConfigFromJSFile must run first: until it sets the config, both checks return null. Any
 * exception is logged and also yields null, so a null result means either a pass or a check that
 * could not complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;


namespace Scripts.Hotfix
{
    /// <summary>Python 软件版通用能力入口；提供软件版规则校验。</summary>
    public class PythonCommonInfo : CodeCommonInfo
    {
        /// <summary>
        /// Backing store for codeCommonRegConfig, which returns this same object, so rules placed
        /// into that object are what both checks read.
        /// </summary>
        private PythonSoftRegConfig _pythonSoftRegConfig;

        /// <summary>软件版规则配置对象。</summary>
        public override CodeCommonRegConfig codeCommonRegConfig { get { return _pythonSoftRegConfig; } }

        /// <summary>运行只读校验：不改编辑器，只返回校验结果。</summary>
        public override string CheckRegBeforePlay(string codes)
        {
            // Null is turned into empty text before splitting.
            if (string.IsNullOrEmpty(codes)) codes = "";
            try
            {
                if (_pythonSoftRegConfig != null)
                {
                    // 不回写编辑器源码，仅返回校验结果给调用方展示
                    string[] _splitCodes = IL2CppUtility.SplitCodes(codes);
                    var _newCodes = new List<string>();
                    for (int i = 0; i < _splitCodes.Length; ++i)
                    {
                        string str = _splitCodes[i];
                        // Blank lines are dropped and only trailing whitespace is trimmed, so
                        // indentation survives and the preset comparisons below index non-blank
                        // lines only.
                        if (string.IsNullOrWhiteSpace(str))
                        {
                            continue;
                        }
                        _newCodes.Add(str.TrimEnd());
                    }

                    var conf = _pythonSoftRegConfig;
                    if (conf.frontCode != null)
                    {
                        // Preset lines get the same cleaning as the learner's lines so both sides
                        // compare alike; e.g. presets ['import x', '', 'x.go()  '] become ['import
                        // x', 'x.go()'], which must equal the first two kept lines.
                        List<string> frontCodeLines = conf.frontCode.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.TrimEnd()).ToList();
                        // Fewer kept lines than preset lines means a preset line was deleted; the
                        // tip appends frontCodeStr to show the expected text.
                        if (_newCodes.Count < frontCodeLines.Count)
                        {
                            return "注意规则：不要修改预设代码哦" + "\n" + "点击【重做】按钮，可以恢复预设代码" + "\n" + conf.frontCodeStr;
                        }
                        for (int i = 0; i < frontCodeLines.Count; ++i)
                        {
                            if (!string.Equals(_newCodes[i], frontCodeLines[i]))
                            {
                                return "注意规则：不要修改预设代码哦" + "\n" + "点击【重做】按钮，可以恢复预设代码" + "\n" + conf.frontCodeStr;
                            }
                            // The line already equals the preset, so Replace empties it and the
                            // rebuild below drops it.
                            _newCodes[i] = _newCodes[i].Replace(frontCodeLines[i], "");
                        }
                    }

                    if (conf.rearCode != null)
                    {
                        if (_newCodes.Count < conf.rearCode.Count)
                        {
                            return "注意规则：不要修改预设代码哦" + "\n" + "点击【重做】按钮，可以恢复预设代码" + "\n" + conf.rearCodeStr;
                        }
                        // Trailing presets are matched against the last rearCode.Count kept lines:
                        // with 10 kept lines and 2 rear lines, indexes 8 and 9 are checked.
                        int index = _newCodes.Count - conf.rearCode.Count;
                        for (int i = 0; i < conf.rearCode.Count; ++i)
                        {
                            if (!string.Equals(_newCodes[index + i], conf.rearCode[i]))
                            {
                                return "注意规则：不要修改预设代码哦" + "\n" + "点击【重做】按钮，可以恢复预设代码" + "\n" + conf.rearCodeStr;
                            }
                            _newCodes[index + i] = _newCodes[index + i].Replace(conf.rearCode[i], "");
                        }
                    }

                    // Rebuild with the emptied preset lines skipped, each remaining line ending in
                    // a newline, so the rules see only learner-written code.
                    codes = string.Empty;
                    for (int i = 0; i < _newCodes.Count; i++)
                    {
                        if (string.IsNullOrEmpty(_newCodes[i])) continue;
                        codes += _newCodes[i] + "\n";
                    }

                    // ruleRegN holds forbidden patterns: the first one that matches returns its
                    // tip.
                    if (conf.ruleRegN != null)
                    {
                        foreach (var reg in conf.ruleRegN)
                        {
                            Match ma = ChechMatch(codes, reg.regExp, false);
                            if (ma != null && ma.Success)
                            {
                                return reg.tip;
                            }
                        }
                    }

                    // ruleRegY holds required patterns: the first one that fails to match returns
                    // its tip; a null Match from ChechMatch skips the rule in both loops.
                    if (conf.ruleRegY != null)
                    {
                        foreach (var reg in conf.ruleRegY)
                        {
                            Match ma = ChechMatch(codes, reg.regExp, true);
                            if (ma != null && !ma.Success)
                            {
                                return reg.tip;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", e.ToString());
                return null;
            }
        }


        /// <summary>运行后校验：去掉预设代码后，出错时先查错误规则，再查提示规则。</summary>
        public override string CheckRegAfterPlay(string codes, bool isError)
        {
            if (string.IsNullOrEmpty(codes)) codes = "";
            try
            {
                if (_pythonSoftRegConfig != null)
                {
                    var conf = _pythonSoftRegConfig;
                    string[] _splitCodes = IL2CppUtility.SplitCodes(codes);
                    var _newCodes = new List<string>();
                    for (int i = 0; i < _splitCodes.Length; ++i)
                    {
                        string str = _splitCodes[i];
                        if (string.IsNullOrWhiteSpace(str))
                        {
                            continue;
                        }
                        _newCodes.Add(str.TrimEnd());
                    }

                    // Unlike the pre-run check, a mismatching preset line is kept rather than
                    // rejected, and the config line is compared untrimmed, so an edited preset
                    // line still reaches the regexes.
                    if (conf.frontCode != null)
                    {
                        for (int i = 0; i < conf.frontCode.Count; ++i)
                        {
                            if (string.Equals(_newCodes[i], conf.frontCode[i]))
                            {
                                _newCodes[i] = "";
                            }
                        }
                    }

                    if (conf.rearCode != null)
                    {
                        // Same tail alignment as the pre-run check: only the last rearCode.Count
                        // kept lines are compared.
                        int index = _newCodes.Count - conf.rearCode.Count;
                        for (int i = 0; i < conf.rearCode.Count; ++i)
                        {
                            if (string.Equals(_newCodes[index + i], conf.rearCode[i]))
                            {
                                _newCodes[index + i] = "";
                            }
                        }
                    }
                    codes = string.Empty;
                    for (int i = 0; i < _newCodes.Count; i++)
                    {
                        if (string.IsNullOrEmpty(_newCodes[i])) continue;
                        codes += _newCodes[i] + "\n";
                    }
                    // Error rules are consulted only when the run failed: the config's errReg
                    // first, then the shared GeneralError list, whose entries carry their own
                    // regex options; the first hit wins.
                    if (isError)
                    {
                        if (conf.errReg != null)
                        {
                            foreach (var reg in conf.errReg)
                            {
                                Match ma = ChechMatch(codes, reg.regExp, false);
                                if (ma != null && ma.Success)
                                {
                                    return reg.tip;
                                }
                            }
                        }
                        foreach (var errorRegex in GeneralError.errorList)
                        {
                            if (Regex.Matches(codes, errorRegex.pattern, errorRegex.options).Count > 0)
                                return errorRegex.tip;
                        }
                    }
                    // Notice rules run for both outcomes, but only when no error tip was returned;
                    // N means a tip on match and Y a tip on no match, as in the pre-run check.
                    if (conf.noticeRegN != null)
                    {
                        foreach (var reg in conf.noticeRegN)
                        {
                            Match ma = ChechMatch(codes, reg.regExp, false);
                            if (ma != null && ma.Success)
                            {
                                return reg.tip;
                            }
                        }
                    }
                    if (conf.noticeRegY != null)
                    {
                        foreach (var reg in conf.noticeRegY)
                        {
                            Match ma = ChechMatch(codes, reg.regExp, true);
                            if (ma != null && !ma.Success)
                            {
                                return reg.tip;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CheckRegAfterPlay exception {0}", e.ToString());
                return null;
            }
        }

        /// <summary>初始化空的 Python 软件版本地规则容器。</summary>
        public override void InitRegConfigFromJSFile()
        {
            // Replaces any earlier config with empty lists; with all lists empty the pre-run check
            // returns null for any code, and the post-run check can only return GeneralError tips
            // for failed runs.
            _pythonSoftRegConfig = new PythonSoftRegConfig();
            _pythonSoftRegConfig.frontCode = new List<string>();
            _pythonSoftRegConfig.rearCode = new List<string>();
            _pythonSoftRegConfig.ruleRegN = new List<CodeCommonRegItem>();
            _pythonSoftRegConfig.ruleRegY = new List<CodeCommonRegItem>();
            _pythonSoftRegConfig.noticeRegN = new List<CodeCommonRegItem>();
            _pythonSoftRegConfig.noticeRegY = new List<CodeCommonRegItem>();
            _pythonSoftRegConfig.errReg = new List<CodeCommonRegItem>();
        }

        public bool beforeCommitForceRun = true;
    }
}
