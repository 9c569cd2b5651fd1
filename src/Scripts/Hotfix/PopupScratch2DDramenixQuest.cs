/*
 * Places the quest widget beside the Scratch 2D popup's btnTask button, and repositions it
 * whenever a TECH_KEY_ENTER notification arrives.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupScratch2DDramenix.Dramenix")]
    public class PopupScratch2DDramenixQuest : CourseQuestInjectMediator
    {
        private static string[] notifications = new string[]
        {
            "TECH_KEY_ENTER",
        };

        private GObject _btnTask;

        public override string MediatorName
        {
            get { return "PopupScratch2DDramenixQuest"; }
        }

        public override string[] ListNotificationInterests()
        {
            return notifications;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "TECH_KEY_ENTER")
            {
                if (_btnTask != null)
                {
                    // If btnTask is on stage, the widget sits 20 pixels past the button's right
                    // edge; for example, x 300 with width 80 gives 400. Otherwise the widget takes
                    // btnTask's own x.
                    _questWidgets[0].Component.x = _btnTask.onStage ? (_btnTask.x + _btnTask.width + 20) : _btnTask.x;
                }
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            _btnTask = Window.contentPane.GetChild("btnTask");
            _questWidgets[0].AddAsSibling(_btnTask, Window.contentPane);
        }
    }
}
