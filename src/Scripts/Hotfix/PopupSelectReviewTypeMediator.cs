/*
 * Shows a full-screen choice between restarting and opening saved work, handing the pressed
 * button's number back as the window's result.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupSelectReviewType.Scratch", 0)]
    public class PopupSelectReviewTypeMediator : VeryMediator
    {
        public override string MediatorName => "PopupSelectReviewTypeMediator";

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            var contentPane = ViewComponent as PopupWindow;
            // "restart" yields result 1 and "saved" yields result 0.
            contentPane.LinkButtonResult("restart", 1);
            contentPane.LinkButtonResult("saved", 0);
        }

        public override void OnRegister(object[] args)
        {
        }

        public override void OnRemove()
        {
        }
    }
}
