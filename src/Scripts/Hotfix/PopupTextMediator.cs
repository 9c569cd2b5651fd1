/*
 * Shows a popup with a title and body text taken from args[0] and args[1], with placeholder text
 * when they are missing. The window height is fitted to the body text within fixed bounds, and the
 * window is then centred.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UIPackage = FairyGUI.UIPackage;
using GRoot = FairyGUI.GRoot;
using GObject = FairyGUI.GObject;
using GComponent = FairyGUI.GComponent;

namespace Scripts.Hotfix
{
    [View("PopupTextView.Universal", 0)]
    public class PopupTextMediator : VeryMediator
    {
        /// <summary>
        /// Height bounds for the whole window; BOTTOM_MARGIN is the space left under the text's
        /// container.
        /// </summary>
        private const int MIN_HEIGHT = 320;
        private const int MAX_HEIGHT = 806;
        private const int BOTTOM_MARGIN = 64;

        public override string MediatorName => "PopupTextMediator";

        private VeryFS.Framework.Runtime.PopupWindow window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
        private GTextField mDesc;
        private GTextField mTitle;
        public override void OnCreate()
        {
            mDesc = window.contentPane.GetChildByPath("content.content").asTextField;
            mTitle = window.contentPane.GetChild("title").asTextField;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            var title = "标题";
            if (args != null && args.Length > 0)
            {
                // A non-string argument becomes null through the as cast.
                title = args[0] as string;
            }
            var desc = "内容";
            if (args != null && args.Length > 1)
            {
                desc = args[1] as string;
            }
            // The title is shortened by UniversalUtils.GetConstrainedString with a limit of 32.
            mTitle.text = UniversalUtils.GetConstrainedString(title, 32);
            mDesc.text = desc;
            // Desired height is the text container's y plus the text height plus the margin. For
            // example, y 100 and text height 500 give 664, which lies within bounds and is used
            // unchanged.
            var height = mDesc.parent.y + mDesc.height + BOTTOM_MARGIN;
            // The container takes input only when the text reaches the maximum height, so only
            // overflowing text can be touched.
            mDesc.parent.touchable = height >= MAX_HEIGHT;
            window.height = Mathf.Clamp(height, MIN_HEIGHT, MAX_HEIGHT);
            // The container is resized to fill the clamped window. With y 100 and text height 900,
            // the height of 1064 is clamped to 806, and the container becomes 806 - 100 - 64 =
            // 642.
            mDesc.parent.height = window.height - mDesc.parent.y - BOTTOM_MARGIN;
            window.Center();
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }
    }
}
