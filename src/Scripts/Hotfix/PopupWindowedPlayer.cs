/*
 * Windowed video popup built on PopupVideoPlayer. It switches between a normal size placed at an
 * anchor and a doubled, centred size. mIsMax is flipped by ToggleMax, which also updates the
 * state, popup-type and button controls together. The first toggle happens in OnRegister if the
 * window is already on stage, or in OnAddedToStage otherwise. When the video completes, the window
 * stays open and the "complete" page appears, with a replay button.
 */
using FairyGUI;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupWindowedVideoPlayer.Creation3D")]
    public class PopupWindowedPlayer : PopupVideoPlayer
    {
        private UIPopup mPopup;
        private Controller mStateCtrl;
        private Controller mCompleteCtrl;
        private Controller mIsPopupCtrl;
        private GButton mMinMaxBtn;
        private bool mIsOnStage;
        private bool mIsMax;

        /// <summary>
        /// Window size at creation; ShowAsMax doubles it and ShowAsMinimal restores it.
        /// </summary>
        private Vector2 mOriginSize;

        public override string MediatorName => "PopupWindowedPlayer";

        public override void OnCreate()
        {
            base.OnCreate();
            mIsMax = false;
            mOriginSize = Window.size;
            var winContent = Window.contentPane.GetChild("content");
            videoObject.xy = winContent.xy;
            // Replaces the size tracking set by the base class with a position anchor to the top
            // and left of the placeholder.
            videoObject.AddRelation(winContent, RelationType.Top_Top);
            videoObject.AddRelation(winContent, RelationType.Left_Left);

            var btnMaxMin = Window.contentPane.GetChild("btnMaxMin");
            btnMaxMin.onClick.Add(() => { mStateCtrl.selectedIndex = mStateCtrl.selectedIndex == 0 ? 1 : 0; });
            mMinMaxBtn = btnMaxMin.asButton;
            // Check mode lets the button keep a selected state, which ToggleMax sets to match
            // mIsMax.
            mMinMaxBtn.mode = ButtonMode.Check;

            Utils.AddListener(Window.contentPane, "btnMaxMin", OnMaxButtonClicked, true);
            mCompleteCtrl = Window.contentPane.GetController("complete");
            mStateCtrl = Window.contentPane.GetController("state");
            mIsPopupCtrl = controlBar.GetController("isPopup");
            Window.contentPane.GetChild("btnReplay").onClick.Add(() => { videoPlayer.Replay(); });

            videoPlayer.Setup(true, false);
            videoPlayer.DisableEndButtons();
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            mStateCtrl.selectedIndex = 0;
            // Starts as the inverse of maximizeWindow because ToggleMax flips it first. Example:
            // maximizeWindow true gives false here, and the toggle then makes it true.
            mIsMax = !videoData.maximizeWindow;
            if (mIsOnStage)
            {
                ToggleMax();
            }
        }

        protected override void OnAddedToStage()
        {
            mIsOnStage = true;
            ToggleMax();
        }

        protected override void OnRemovedFromStage()
        {
            mIsOnStage = false;
            base.OnRemovedFromStage();
        }

        /// <summary>
        /// Left empty so a finished video keeps the window open instead of hiding it as the base
        /// class does.
        /// </summary>
        protected override void HandleVideoComplete(string str)
        {
        }

        protected override void UpdateTopBarState()
        {
            base.UpdateTopBarState();

            // Shows the "complete" page only when the video state is 2.
            mCompleteCtrl.selectedIndex = mVideoStateCtrl.selectedIndex == 2 ? 1 : 0;
        }

        private void OnMaxButtonClicked()
        {
            ToggleMax();
        }

        private void ToggleMax()
        {
            mIsMax = !mIsMax;
            mStateCtrl.selectedIndex = mIsMax ? 1 : 0;
            // The isPopup controller gets page 2 when maximized and page 1 at normal size.
            mIsPopupCtrl.selectedIndex = mIsMax ? 2 : 1;
            mMinMaxBtn.selected = mIsMax;

            if (!mIsMax)
            {
                ShowAsMinimal();
            }
            else
            {
                ShowAsMax();
            }
        }

        private void ShowAsMax()
        {
            // Example: an original size of 640x360 becomes 1280x720 before centring.
            Window.size = mOriginSize * 2;
            Window.Center();
        }

        private void ShowAsMinimal()
        {
            GComponent parent;
            if (Window.parent != null)
                parent = Window.parent;
            else parent = Window.root;
            // Defaults to centred in the parent. Example: in a 1920x1080 parent with a 640x360
            // window this gives (640, 360). An anchor name not listed below keeps this position.
            Vector2 anchorPos = new Vector2((parent.width - mOriginSize.x) / 2,
                (parent.height - mOriginSize.y) / 2);
            Vector2 normalSize = mOriginSize;

            switch (videoData.anchor)
            {
                case "top left":
                    anchorPos = new Vector2(0, 0);
                    break;
                case "top":
                    anchorPos = new Vector2(anchorPos.x, 0);
                    break;
                case "top right":
                    // Right and bottom anchors measure from GRoot.inst, not from the parent; with
                    // a 1920-wide root, "top right" gives x = 1280.
                    anchorPos = new Vector2(GRoot.inst.width - normalSize.x, 0);
                    break;
                case "left":
                    anchorPos = new Vector2(0, anchorPos.y);
                    break;
                case "right":
                    anchorPos = new Vector2(GRoot.inst.width - normalSize.x, anchorPos.y);
                    break;
                case "bottom left":
                    anchorPos = new Vector2(0, GRoot.inst.height - normalSize.y);
                    break;
                case "bottom":
                    anchorPos = new Vector2(anchorPos.x, GRoot.inst.height - normalSize.y);
                    break;
                case "bottom right":
                    anchorPos = new Vector2(GRoot.inst.width - normalSize.x, GRoot.inst.height - normalSize.y);
                    break;
            }

            // The data's offset is added after the anchor position is chosen.
            Window.xy = anchorPos + videoData.offset;
            Window.size = mOriginSize;
        }
    }
}
