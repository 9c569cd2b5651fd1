/*
 * Mediator for the view bound to SchoolSchedule.Main. Each lifecycle override only calls its base,
 * so all behaviour comes from BaseViewMediator.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using FairyGUI;
using DG.Tweening;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课程表弹窗
    /// </summary>
    [View("SchoolSchedule.Main") ]
    public class SchoolScheduleMediator : BaseViewMediator 
    {
        public override string MediatorName => "SchoolScheduleMediator";
        
        /// <summary>
        /// Empty, so ListNotificationInterests subscribes the mediator to no notifications.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            
        };
        
        public override void OnCreate()
        {
            base.OnCreate();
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
            // Only logs the mediator name; no notification is acted on.
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }

}
