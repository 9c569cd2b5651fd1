/*
 * Wraps a tip component that has a description, an action button and a close button. The button
 * handlers are bound once in Init and call whatever callbacks SetClick stored last, so SetClick
 * can be called at any time after construction.
 */
using System;
using FairyGUI;
namespace Scripts.Hotfix
{
    internal class HardwareTipItem
    {
        private GComponent root;
        private GTextField mDesc;
        private GButton mBtn;
        private GButton mCloseBtn;
        private Action onClick;
        private Action onClickClose;

        public HardwareTipItem(GComponent c)
        {
            this.root = c;
            Init();
        }

        private void Init()
        {
            mBtn = root.GetChild("Btn").asButton;
            mDesc = root.GetChild("Desc").asTextField;
            // Set replaces any earlier listener, and the null-conditional call makes a click
            // before SetClick do nothing.
            mBtn.onClick.Set(() =>
            {
                onClick?.Invoke();
            });
            mCloseBtn = root.GetChild("CloseBtn").asButton;
            mCloseBtn.onClick.Set(() =>
            {
                onClickClose?.Invoke();
            });
        }

        public void SetDesc(string c)
        {
            mDesc.text = c;
        }
        public void SetButtonTitle(string t, bool showClose = false)
        {
            mBtn.title = t;
            // Index 0 of the closeBtn controller is used when showClose is true, and index 1
            // otherwise.
            root.GetController("closeBtn").SetSelectedIndex(showClose ? 0 : 1);
        }

        public void SetClick(Action c, Action closeCallback)
        {
            onClick = c;
            onClickClose = closeCallback;
        }
    }
}
