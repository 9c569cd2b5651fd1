/*
 * A full-screen loading popup with two states, Loading and Fail. Callers pass an optional retry
 * callback, close callback and mask flag when registering. A fail notification switches it to
 * Fail, and a success notification hides the window. Retry runs the callback and returns to
 * Loading. RefreshUI maps the state and callbacks onto the controllers and buttons.
 */
using FairyGUI;
using System;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupLoadingCommon.Exam")]
    public class PopupLoadingCommon : VeryMediator
    {
        private static readonly string[] notificationInterests = new[]
        {
            CommandList.CMD_LOADING_COMMON_FAIL,
            CommandList.CMD_LOADING_COMMON_SUCCESS,
        };

        //加载特效
        private GLoader3D mEffectLoader;

        /// <summary>
        /// Spine loading effect placed in the EffectLoader slot at scale 0.65.
        /// </summary>
        protected UISpineLoader mEFfectSpine;

        //加载文本
        private GTextField mLoadingText;
        //重试按钮
        private GButton mAgainBtn;
        //现在的声明
        private PopupLoadingCommonState mCurState;
        /// <summary>
        /// Set to the numeric value of mCurState, so the order of the enum must match the
        /// controller's pages.
        /// </summary>
        private Controller mStateController;

        /// <summary>
        /// Page 1 shows the mask; it is used only in Fail and only when the caller asked for it.
        /// </summary>
        private Controller mMaskController;

        public override string MediatorName
        {
            get { return "PopupLoadingCommon"; }
        }

        /// <summary>
        /// 得到绑定的窗口
        /// </summary>
        private PopupWindow Window { get { return (ViewComponent as PopupWindow); } }

        private System.Action mAgainCallback;
        private System.Action mCloseCallback;

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            if (notification.Name == CommandList.CMD_LOADING_COMMON_FAIL)
            {
                //加载失败
                mCurState = PopupLoadingCommonState.Fail;
                RefreshUI();
            }
            else if (notification.Name == CommandList.CMD_LOADING_COMMON_SUCCESS)
            {
                Window.Hide();
            }
        }

        private GLoader mClose;

        private bool mShowMask = false;

        //创建界面
        public override void OnCreate()
        {
            mEffectLoader = Window.contentPane.GetChild("EffectLoader").asLoader3D;
            mLoadingText = Window.contentPane.GetChild("LoadingText").asTextField;
            mAgainBtn = Window.contentPane.GetChild("AgainBtn").asButton;
            mStateController = Window.contentPane.GetController("state");
            mMaskController = Window.contentPane.GetController("show_mask");
            mClose = Window.contentPane.GetChild("Close").asLoader;
            mClose.onClick.Set(OnCloseClick);
            //添加按钮事件
            mAgainBtn.onClick.Set(OnAgainBtnClick);

            //加载spine
            mEFfectSpine = UISpineLoader.LoadSpine(mEffectLoader, "prefab/eff_loading_common.prefab", 0.65f,
                null, isAlign: true);

            Window.SetSize(GRoot.inst.width, GRoot.inst.height);

            mMaskController.SetSelectedIndex(0);

        }

        /// <summary>
        /// 点击了重试按钮
        /// </summary>
        private void OnAgainBtnClick()
        {
            if (mAgainCallback != null)
            {
                // Does nothing without a callback; otherwise it runs the retry and goes back to
                // Loading.
                mAgainCallback();
                mCurState = PopupLoadingCommonState.Loading;
                RefreshUI();
            }
        }

        private void OnCloseClick()
        {
            if (mCloseCallback != null)
            {
                mCloseCallback();
            }
            // The window hides even when no close callback was given.
            Window.Hide();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            //设置触摸
            ViewComponent.touchable = true;
            //默认为加载状态
            mCurState = PopupLoadingCommonState.Loading;
            mShowMask = false;
            // Args are positional: [0] retry Action, [1] close Action, [2] mask bool. Each is
            // optional from the end, and a wrong type throws on the cast.
            if (args != null && args.Length > 0)
            {
                mAgainCallback = (System.Action)args[0];
                if (args.Length >= 2)
                {
                    mCloseCallback = (Action)args[1];
                }
                if (args.Length >= 3)
                {
                    mShowMask = (bool)args[2];
                }
            }
            RefreshUI();
        }

        private void RefreshUI()
        {
            mStateController.SetSelectedIndex((int)mCurState);
            // The retry button shows in both states whenever a retry callback exists; the close
            // button and the mask show only in Fail.
            mAgainBtn.visible = mAgainCallback != null;
            mClose.visible = mCloseCallback != null && mCurState==PopupLoadingCommonState.Fail;
            mMaskController.SetSelectedIndex(mShowMask && mCurState==PopupLoadingCommonState.Fail ? 1 : 0);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            // Clears the callbacks so a later registration without args does not run the previous
            // caller's actions.
            mAgainCallback = null;
            mCloseCallback = null;
        }
    }
}
