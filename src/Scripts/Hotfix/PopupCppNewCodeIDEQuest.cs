/*
 * Two mediators with identical logic inject the course quest widget into two C++ IDE popups. On
 * creation each finds the Task-Area component, places the first quest widget at its gold child,
 * and keeps the showGold controller. Entering a quest switches the controller to page 1 and hides
 * gold while the widget is visible. Leaving restores page 0 and shows gold, so the widget and the
 * gold display are never shown together.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupCppNewCodeIDE.CppNewIDE")]
    public class PopupCppNewCodeIDEQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupCppNewCodeIDEQuestMediator"; }
        }

        Controller _showGoldCtrl = null;
        GObject _gold = null;
        public override void OnCreate()
        {
            base.OnCreate();
            GComponent contentPane = Window.contentPane.GetChild("Task-Area").asCom;
            _gold = contentPane.GetChild("gold");
            _showGoldCtrl = contentPane.GetController("showGold");

            // This relies on base.OnCreate having filled _questWidgets, since index 0 is assumed
            // to be present.
            _questWidgets[0].AnchorTo(_gold, contentPane);
        }

        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            // If the widget is hidden, the gold display is left as it was.
            if (_questWidgets[0].Component.visible)
            {
                _showGoldCtrl.selectedIndex = 1;
                _gold.visible = false;
            }
        }

        protected override void OnLeaveQuest()
        {
            // These are restored before base.OnLeaveQuest and unconditionally, whether or not
            // entering changed them.
            _showGoldCtrl.selectedIndex = 0;
            _gold.visible = true;
            base.OnLeaveQuest();
        }
    }

    [View("PopupCppNewHardwareCodeIDE.CppNewIDE")]
    public class PopupCppNewHardwareCodeIDEQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupCppNewHardwareCodeIDEQuestMediator"; }
        }

        Controller _showGoldCtrl = null;
        GObject _gold = null;
        public override void OnCreate()
        {
            base.OnCreate();
            GComponent contentPane = Window.contentPane.GetChild("Task-Area").asCom;
            _gold = contentPane.GetChild("gold");
            _showGoldCtrl = contentPane.GetController("showGold");

            _questWidgets[0].AnchorTo(_gold, contentPane);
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
