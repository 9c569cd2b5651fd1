/*
 * Wraps a FairyGUI top bar whose "state" controller page indices are the State constants, and
 * exposes its skip, choose-stage and exit buttons. Outside mobile mode, rolling the pointer over
 * shows the bar and rolling out hides it. ShowAndHide shows it and schedules a hide, which only
 * happens if the owner calls Update each frame.
 */
namespace Scripts.Hotfix
{
    using FairyGUI;
    using UnityEngine;

    class RecordTopBar
    {
        public const int StateInit = 0;
        public const int StateShow = 1;
        public const int StateHide = 2;
        public const int StateShowImmediate = 3;

        private Controller mStateCtrl;

        /// <summary>
        /// Zero or below means no hide is pending. Update sets it to -1 after hiding, so each
        /// ShowAndHide hides once. For example, ShowAndHide(3) at Time.time 10 hides on the first
        /// Update after 13.
        /// </summary>
        private float mNextHideTime;

        public readonly GButton btnSkip;
        public readonly GButton btnChooseStage;
        public readonly GButton btnExit;

        public RecordTopBar(GComponent root)
        {
            mStateCtrl = root.GetController("state");
            btnSkip = root.GetChild("btnSkip").asButton;
            btnExit = root.GetChild("btnExit").asButton;
            btnChooseStage = root.GetChild("btnChooseStage").asButton;
            root.GetTransition("show").invalidateBatchingEveryFrame = true;
            root.GetController("uiStyle").selectedIndex = UINewVideoPlayer.MobileMode ? 1 : 0;
            if (!UINewVideoPlayer.MobileMode)
            {
                root.onRollOver.Add(OnRollOver);
                root.onRollOut.Add(OnRollOut);
            }
        }

        public void ShowAndHide(float delay)
        {
            mNextHideTime = Time.time + delay;
            ChangeState(StateShow);
        }

        public void ChangeState(int state)
        {
            // StateInit also hides the skip button, and no state here makes it visible again.
            mStateCtrl.selectedIndex = state;
            if (state == StateInit)
            {
                btnSkip.visible = false;
            }
        }

        public void Update()
        {
            if (mNextHideTime > 0 && Time.time > mNextHideTime)
            {
                ChangeState(StateHide);
                mNextHideTime = -1;
            }
        }

        public int GetState()
        {
            return mStateCtrl.selectedIndex;
        }

        private void OnRollOver(EventContext context)
        {
            ChangeState(StateShow);
        }

        private void OnRollOut(EventContext context)
        {
            ChangeState(StateHide);
        }
    }
}
