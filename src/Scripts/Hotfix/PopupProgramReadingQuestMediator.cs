/*
 * Anchors the first quest widget to the gold object in the program-reading popup's leftContainer.
 * While a quest is active and the widget is visible, it switches showGold to page 1 and hides
 * gold. Leaving the quest restores page 0 and shows gold again.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupProgramReading.Dramenix")]
    public class PopupProgramReadingQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupProgramReadingQuestMediator"; }
        }

        Controller _showGoldCtrl = null;
        GObject _gold = null;
        public override void OnCreate()
        {
            base.OnCreate();
            GComponent contentPane = Window.contentPane.GetChild("leftContainer").asCom;
            // The anchor target and _gold are the same gold child, so the widget takes the
            // position of the gold display.
            GObject titlbar = contentPane.GetChild("gold");
            _gold = contentPane.GetChild("gold");
            _showGoldCtrl = contentPane.GetController("showGold");

            _questWidgets[0].AnchorTo(titlbar, contentPane);
        }

        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            if (_questWidgets[0].Component.visible)
            {
                _showGoldCtrl.selectedIndex = 1;
                _gold.visible = false;
            }
        }

        protected override void OnLeaveQuest()
        {
            _showGoldCtrl.selectedIndex = 0;
            _gold.visible = true;
            base.OnLeaveQuest();
        }
    }
}
