/*
 * Mediator for the quit-confirmation popup. OnCreate links btnOK to result 1 and btnCancel to
 * result 0 through the window, so whoever opened the popup can tell which button closed it. It
 * subscribes to no notifications, and its register and remove hooks do nothing.
 */
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using UnityEngine;
namespace Scripts.Hotfix
{
    [View("PopupExamQuit.Morton")]
    public class PopupMortonExamQuitMediator : VeryMediator
    {
        public override string MediatorName => "PopupMortonExamQuitMediator";
        private PopupWindow Window => ViewComponent as PopupWindow;
        /// <summary>
        /// The list is empty, so HandleNotification below is reached only if notifications are
        /// routed here some other way, and it only logs.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] {
        };
        public override void OnCreate()
        {
            Window.LinkButtonResult("btnOK", 1);
            Window.LinkButtonResult("btnCancel", 0);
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
        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
