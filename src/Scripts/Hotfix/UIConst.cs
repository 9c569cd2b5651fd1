using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Names of the popups that the code IDE controllers open by a constant.
    /// </summary>
    public static class UIConst
    {

        /// <summary>The popup shown when a question is completed.</summary>
        public const string PopupComplete = HotViewName.PopupQuestionComplete;
    }
}
