/*
 * Defines BaseViewMediator, a shared base whose OnCreate wires the back button in an optional
 * "base" title bar to VeryFacade.NavigateBack, and whose OnRegister fetches the "AppProxy" proxy
 * into mProxy. BlankMediator is a concrete mediator that listens to no notifications and passes
 * each lifecycle call to the base.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    public abstract class BaseViewMediator : VeryMediator {
        protected AppProxy mProxy;

        public override void OnCreate() {
            HotLog.Trace("{0}.OnCreate()", this.MediatorName);
            // The "base" child is optional. When it is present, it must contain a "btnNavBack"
            // button.
            GComponent titleBar = this.ViewComponent.GetChild("base")?.asCom;
            if(titleBar != null){
                GButton btnBack =  titleBar.GetChild("btnNavBack").asCom.asButton;
                        btnBack.onClick.Add(()=>{
                            VeryFacade.Instance.NavigateBack();
                        });
                }
        }
        public override void OnRegister(object[] args) {
            // The as cast leaves mProxy null when no proxy with that name is registered or its
            // type differs.
            this.mProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
        }
        public override void OnRemove() {
            HotLog.Trace("{0}.OnRemove()", this.MediatorName);
        }
    }


    public class BlankMediator : BaseViewMediator {
        #region return value of the MediatorName property
        public override String MediatorName { get { return "BlankMediator"; } }
        #endregion

        public override void OnCreate() {
            base.OnCreate();
        }
        public override void OnRegister(object[] args) {
            base.OnRegister(args);
        }
        public override void OnRemove() {
            base.OnRemove();
        }
        
        #region return value of the NotificationInterests property
        /// <summary>
        /// With no interests, HandleNotification is not expected to receive anything and only logs.
        /// </summary>
        private static readonly String[] notificationInterests = new String[] { };

        public override String[] ListNotificationInterests() {
            return notificationInterests;
        }
        #endregion

        public override void HandleNotification(INotification notification) {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
        }
    }
}
