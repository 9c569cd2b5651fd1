/*
 * Declares a PureMVC mediator that ViewAttribute binds to the "Mistake.Morton" view. It reports a
 * fixed mediator name and subscribes to no notifications. Its lifecycle hooks do nothing, and
 * HandleNotification only writes a trace line naming the mediator.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [ViewAttribute("Mistake.Morton")]
    public class PopupMortonMistake_All : VeryMediator
    {
        private Controller pageController;
        private Controller answerController;
        private GComponent allTopNumCom; 
        private GList allTopNumList;
        private GProgressBar gProgressBar_leftNum;
        private GTextField gText_leftNum;
        
        
        private MistakeCombox mMistakeCombox;
        private MistakeLeftCombox mMistakeLeftCombox;
        
        /// <summary>
        /// 其开始的页面
        /// </summary>
        private MistakePageType pageType = MistakePageType.unCorrect;

        public override string MediatorName
        {
            get { return "PopupMortonMistake_All"; }
        }

        /// <summary>
        /// Because this array is empty, ListNotificationInterests subscribes the mediator to no
        /// notifications.
        /// </summary>
        private static readonly string[] notificationInterests = {
        };

        /// <summary>
        /// The view component is cast with as, so this is null whenever the view is not a
        /// PopupWindow.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
        }

        public override void OnRegister(object[] args)
        {
        }

        public override void OnRemove()
        {
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
