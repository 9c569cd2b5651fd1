using FairyGUI;

namespace Scripts.Hotfix
{
    public partial class CppCodeCommonQuickInput
    {
        /// <summary>The test-input rule shown last on the quick input panel.</summary>
        public string InputTestRuleText { get; private set; } = string.Empty;

        /// <summary>Shows the input rule of the failed test (e.g. "输入1 2进行测试") on the panel.</summary>
        public void updateInputTestRuleTxt(string text)
        {
            InputTestRuleText = text ?? string.Empty;
            GObject label = quickInputView?.GetChild("testRule");
            if (label != null)
                label.text = InputTestRuleText;
        }
    }
}
