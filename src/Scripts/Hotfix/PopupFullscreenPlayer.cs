/*
 * Full-screen video popup built on PopupVideoPlayer. While it is shown, its mode-switch combo box
 * is lent to the main popup's right toolbar through ON_ATTACH_RIGHTBARITEM, and the top bar is
 * hidden or shown to follow the video controls. When the popup is removed the combo box is put
 * back in its own content pane. Type 1 videos get the normal control bar; other types use the "cg"
 * page, where the control bar is hidden.
 */
using FairyGUI;
using UnityEngine;
using Hetu.IDE;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupFullscreenVideoPlayer.Creation3D")]
    public class PopupFullscreenPlayer : PopupVideoPlayer
    {
        private Controller typeCtrl;

        public override string MediatorName => "PopupFullscreenPlayer";

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            base.HandleNotification(notification);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            typeCtrl = Window.contentPane.GetController("type");
            Window.contentPane.GetChild("btnSkip").onClick.Add(SkipVideo);
            ViewComponent.MakeFullScreen();
            Window.bringToFontOnClick = false;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            videoPlayer.Setup(false, false);
            videoPlayer.DisableEndButtons();
            // The control bar is visible only for type 1.
            controlBar.visible = (videoData.type == 1);
            typeCtrl.SetSelectedPage((videoData.type == 1) ? "normal" : "cg");

            mComboVideoPlayers.visible = true;
            mComboVideoPlayers.y = 0;
            // Sending the combo box moves it into the main popup's right list, so OnRemove has to
            // add it back to this content pane.
            Facade.SendNotification("ON_ATTACH_RIGHTBARITEM", mComboVideoPlayers);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            mComboVideoPlayers.visible = false;
            Window.contentPane.AddChild(mComboVideoPlayers);
            Facade.SendNotification("ON_HIDE_TOPBAR", true);
            Facade.SendNotification("ON_DETACH_RIGHTBARITEM", mComboVideoPlayers);
        }

        protected override void UpdateTopBarState()
        {
            base.UpdateTopBarState();

            if (videoData.type == 1)
            {
                // Sent immediately so the main popup's top bar hides as soon as this window's
                // top-bar controller is on page 1.
                Facade.SendNotificationImmediately("ON_HIDE_TOPBAR",
                    mTopBarCtrl.selectedIndex == 1);
            }
        }
    }
}
