/*
 * Mediates a popup whose agree and disagree buttons are linked to the Yes and No values of
 * EAgreement as window results; it registers interest in no notifications.
 */
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application.Models;
using Scripts.Hotfix.Proxies;
using VeryFS.Creation;
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupParentAgree.Common", 0)]
    public class PopupParentAgreeMediator : VeryMediator
    {
        /// <summary>
        /// Empty, so PureMVC routes no notifications to this mediator.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
        };

        public override string MediatorName => "PopupParentAgreeMediator";

        /// <summary>
        /// Expects the view to be a PopupWindow; the as cast gives null for any other view type.
        /// </summary>
        public override void OnCreate()
        {

            (ViewComponent as PopupWindow).LinkButtonResult("agreeButton", (int)EAgreement.Yes);
            (ViewComponent as PopupWindow).LinkButtonResult("disagreeButton", (int)EAgreement.No);

        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            base.OnRemove();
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
