/*
 * Holds the options a challenge-complete popup is opened with; through the constructor's optional
 * parameters, every field defaults to null or false.
 */
using System;
using VeryFS.Utilities.Async;
using FairyGUI;

namespace Scripts.Hotfix
{
    public class PopupChallengeCompleteArgs
    {
        public GoldRewardDataItem goldReward;
        public bool isHomework;
        public string titleText;
        /// <summary>
        /// Takes a GComponent and returns an FSTask; stays null when the caller gives none.
        /// </summary>
        public Func<GComponent, FSTask> onCountDownCompleted;

        public PopupChallengeCompleteArgs(
            GoldRewardDataItem goldReward = null,
            bool isHomework = false,
            string titleText = null,
            Func<GComponent, FSTask> onCountDownCompleted = null)
        {
            this.goldReward = goldReward;
            this.isHomework = isHomework;
            this.titleText = titleText;
            this.onCountDownCompleted = onCountDownCompleted;
        }
    }
}
