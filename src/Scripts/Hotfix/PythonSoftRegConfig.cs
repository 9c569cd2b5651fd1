/*
 * Python soft-version rule types: an item type that adds nothing to the shared one, and a config
 * that overrides the five rule lists with plain settable auto-properties that callers fill.
 */
using System.Collections.Generic;
using VeryFS.Framework.App;


namespace Scripts.Hotfix
{
    /// <summary>软件版校验规则条目；复用通用层校验条目结构。</summary>
    public class PythonSoftRegItem : CodeCommonRegItem
    {
    }

    /// <summary>软件版规则配置；复用通用层校验配置结构。</summary>
    public class PythonSoftRegConfig : CodeCommonRegConfig
    {
        public override List<CodeCommonRegItem> ruleRegN { get; set; }
        public override List<CodeCommonRegItem> noticeRegY { get; set; }
        public override List<CodeCommonRegItem> errReg { get; set; }
        public override List<CodeCommonRegItem> noticeRegN { get; set; }
        public override List<CodeCommonRegItem> ruleRegY { get; set; }
    }
}
