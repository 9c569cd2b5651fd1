/*
 * Wraps the FairyGUI components of the top bars: each constructor looks up named children and
 * controllers once and exposes them as readonly fields for other code to drive. TipsButton wraps a
 * button that shows a "+N" count, and LeftTopBar builds one from its "tabPrompt" child.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    public class TipsButton {
        public readonly GButton button;
        public readonly GTextField numText;
        public readonly Controller existTipsCtrl;

        public TipsButton(GButton button) {
            this.button = button;
            numText = button.GetChild("num").asTextField;
            existTipsCtrl = button.GetController("showTipsNum");
        }

        public void SetNumTips(int numTips) {
            // Page 0 is chosen for any positive count, and page 1 for zero or negative counts.
            existTipsCtrl.selectedIndex = numTips > 0 ? 0 : 1;

            // The text changes only for positive counts, so after a count of 0 the field still
            // holds the last "+N". For example, 3 gives "+3".
            if (numTips > 0) {
                numText.text = $"+{numTips}";
            }
        }
    }

    internal class LeftTopBar {
        public readonly Controller tabContentCtrl;
        public readonly Controller existExitCtrl;
        public readonly GButton btnReplay;
        public readonly GTextField tabStemText;
        public readonly GObject btnExit;
        public readonly TipsButton tipsButton;
        public readonly GButton btnStem;

        public LeftTopBar(GComponent component) {
            tabContentCtrl = component.GetController("tabContent");
            existExitCtrl = component.GetController("existExit");
            btnReplay = component.GetChild("btnReplay").asButton;
            btnExit = component.GetChild("btnExit");
            btnStem = component.GetChild("tabStem").asButton;
            // The title field is read from btnStem, so btnStem must be assigned on the line above
            // first.
            tabStemText =  btnStem.GetChild("title").asTextField;
            tipsButton = new TipsButton(component.GetChild("tabPrompt").asButton);
        }
    }
    
    internal class RightTopBar
    {
        public readonly GList codeList;
        public readonly GButton btnChooseStage;
        public readonly GButton btnSetting;
        public Controller settingCtrl;

        public RightTopBar(GComponent component)
        {
            codeList = component.GetChild("codes").asList;
            btnChooseStage = component.GetChild("btnChooseStage").asButton;
            btnSetting = component.GetChild("btnSetting").asButton;
            settingCtrl = component.GetController("setting");
        }
    }
}
