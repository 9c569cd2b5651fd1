/*
 * Confirms unlocking a role. OnRegister fills the popup with the role's picture, name and price,
 * and the OK button starts the purchase through the role view. Cancel only hides the window.
 */
using FairyGUI;
using IDEGUI;
using PureMVC.Interfaces;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupBuyRole.Morton")]
    public class PopupBuyRoleMediator : VeryMediator
    {
        public override string MediatorName => "PopupBuyRoleMediator";

        private PopupWindow window => ViewComponent as PopupWindow;

        private GButton mBtnOk;
        private GButton mBtnCancel;
        private GLoader mImageLoader;
        private GTextField mName;
        private GTextField mPrice;
        private RoleItemView mRoleItemView;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            mBtnOk = window.contentPane.GetChild("btn_ok").asButton;
            mBtnCancel = window.contentPane.GetChild("btn_cancel").asButton;
            mImageLoader = window.contentPane.GetChild("image").asLoader;
            mName = window.contentPane.GetChild("name").asTextField;
            // The price is shown in the OK button's own title field, not in a separate label.
            mPrice = mBtnOk.GetChild("title").asTextField;

            mBtnOk.onClick.Set(OnConfrim);
            mBtnCancel.onClick.Set(OnHide);
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            // The arguments are expected in order: texture, display name, RoleItemView. With fewer
            // than three, nothing is filled in.
            if (args.Length > 2)
            {
                Texture2D texture = args[0] as Texture2D;
                string name = args[1] as string;
                mRoleItemView = args[2] as RoleItemView;
                if (texture != null)
                {
                    mImageLoader.texture = new NTexture(texture);
                }
                mName.text = name;
                // Reads the price from the passed role view, so args[2] must be a RoleItemView
                // that has ProductInfo.
                mPrice.text = $"{mRoleItemView.ProductInfo.price}解锁";
            }
        }

        /// <summary>
        /// Logs the confirmation and starts the purchase without waiting for it, then closes the
        /// popup straight away.
        /// </summary>
        private void OnConfrim()
        {
            IDEProxy.TrackIDEPurchaseConfirm(true);
            mRoleItemView.PurchaseAsync();
            window.Hide();
        }

        private void OnHide()
        {
            HotLog.LogTrack(MediatorName, "OnHide");
            window.Hide();
        }
    }
}
