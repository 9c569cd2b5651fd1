/*
 * Mediator for a two-button child-protection consent popup; it listens to no notifications, and
 * its only work is binding the buttons to popup results when the view is created.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    [View("PopupChildProtect.Common")]
    public class PopupChildProtectMediator : VeryMediator
    {
        public override string MediatorName
        {
            get { return "PopupChildProtectMediator"; }
        }

        /// <summary>
        /// Empty, so HandleNotification is reached only as a trace.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {};

        /// <summary>
        /// Links the agree button to result 1 and the disagree button to result 0 on the popup
        /// window.
        /// </summary>
        override public void OnCreate()
        {
            (ViewComponent as PopupWindow).LinkButtonResult("agreeButton", 1);
            (ViewComponent as PopupWindow).LinkButtonResult("disagreeButton", 0);
        }
        
        override public void OnRegister(object[] args)
        {
            base.OnRegister(args);
        }

        override public void OnRemove()
        {
            base.OnRemove();
        }
        
        override public string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        
        override public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
