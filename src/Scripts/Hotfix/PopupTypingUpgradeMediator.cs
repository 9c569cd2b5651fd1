/*
 * Shows a typing-upgrade popup whose close and OK buttons hand results back through the window.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupTypingUpgrade.Universal", 0)]
    public class PopupTypingUpgradeMediator : VeryMediator
    {
        public override string MediatorName => "PopupTypingUpgradeMediator";

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            // Close yields result 0 and OK yields result 1.
            Window.LinkButtonResult("btnClose", 0);
            Window.LinkButtonResult("btnOK", 1);
        }

        public override void OnRegister(object[] args)
        {
        }

        public override void OnRemove()
        {
        }
    }
}
