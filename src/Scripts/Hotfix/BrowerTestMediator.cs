/*
 * Mediator for the "TestBrowser.Debug" view. It renders an EmbeddedBrowser into an image and takes
 * the URL to open as the first registration argument. The first registration creates the browser
 * and wires the back, refresh, forward and re-show buttons. Later registrations reuse the same
 * browser and only load the new URL.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("TestBrowser.Debug", 0)]
    public class BrowerTestMediator : VeryMediator
    {
        #region return value of the MediatorName property
        public override String MediatorName { get { return "BrowerTestMediator"; } }
        #endregion

        #region declarations of local variables to store references to actors
        private AppProxy mProxy;
        private EmbeddedBrowser mBrowser;
        #endregion

        public override void OnCreate()
        {
            HotLog.Trace("{0}.OnCreate()", this.MediatorName);
            MVCHelper.InitBtnNavBack(ViewComponent);
        }
        public override void OnRegister(object[] args)
        {
            // args[0] must exist, because it is read before any check. Convert.ToString turns it
            // into the URL string.
            HotLog.Trace("{0}.OnRegister(), url={1}", this.MediatorName, args[0]);
            string url = Convert.ToString(args[0]);
            // Reusing the browser means the button handlers in InitBrower are attached only once.
            if (mBrowser == null) { InitBrower(url); }
            else { mBrowser.LoadURL(url); }
        }
        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", this.MediatorName);
        }


        #region return value of the NotificationInterests property
        private static readonly String[] notificationInterests = new String[] { };

        public override String[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        #endregion

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
        }

        private void InitBrower(string url)
        {
            // The target image is a child named "imageBrowser" nested inside a component of the
            // same name.
            GObject imgObj = this.ViewComponent.GetChild("imageBrowser").asCom.GetChild("imageBrowser");
            if (imgObj == null){HotLog.Error("graph is null"); return;}
            
            GImage image = imgObj.asImage;
            if(image == null){HotLog.Error("Image is Null"); return;}
            
            // The browser draws its page into this image.
            mBrowser = VeryFS.Framework.Runtime.EmbeddedBrowser.Create(url, image);

            this.ViewComponent.GetChild("btnBack").asButton.onClick.Add(()=>{
                mBrowser.GoBack();
            });


            this.ViewComponent.GetChild("btnRefresh").asButton.onClick.Add(()=>{
                mBrowser.Reload(false);
            });

            this.ViewComponent.GetChild("btnForward").asButton.onClick.Add(()=>{
                mBrowser.GoForward();
            });

            // This button always loads a fixed start page, whatever URL the mediator was
            // registered with.
            this.ViewComponent.GetChild("btnReShow").asButton.onClick.Add(()=>{
                mBrowser.LoadURL("https://makecode.microbit.org/");
            });
        }
    }
}
