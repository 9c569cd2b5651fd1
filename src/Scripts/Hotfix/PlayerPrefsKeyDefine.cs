using UnityEngine;

namespace Scripts.Hotfix
{
    public class PlayerPrefsKeyDefine
    {
        /// <summary>
        /// 显示切换OSS SDK开关
        /// </summary>
        public const string UseOldOssSdkKey = "UseOldOssSdk";
        
        /// <summary>
        /// 新聊天 第一次输入引导输入
        /// </summary>
        public const string IMEntryTutorial = "IMEntryTutorial";
        /// <summary>
        /// 新聊天 第一次输入引导输入 移动端
        /// </summary>
        public const string IMEntryMobileTutorial = "IMEntryMobileTutorial";
        /// <summary>
        /// 打字小鱼需求升级弹窗
        /// </summary>
        public const string TypingGameUpgrade = "TypingGameUpgrade";
        /// <summary>
        /// 提示保活的引导弹窗
        /// </summary>
        public const string PromptTipTutorialKey = "PromptTipTutorialKey";
        /// <summary>
        /// 切换键盘类型的标志，用于保证键盘类型在图形化界面中保持一致
        /// </summary>
        public const string LowAgeIMInputType = "LowAgeIMInputType";
        /// <summary>
        /// IM入口代码资产包初始化预加载资产包介入， 埋点使用。 以及弹窗留用
        /// </summary>
        public const string IsIMEntryClicked = "IsIMEntryClicked";
    }
}
