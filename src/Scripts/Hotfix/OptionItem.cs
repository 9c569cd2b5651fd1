/*
 * Shows one option's result in the vote detail: whether it is a correct answer, how the local
 * user's pick compares, and a bar whose height is the option's share of all commits. Id is fixed
 * once in OnEnter. Each Refresh(anim) rereads the shared vote data. When anim is true the bar
 * restarts from zero, otherwise it moves from its current height. A per-frame timer moves the bar
 * toward its target, and StopTimer cancels any earlier animation first.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;
using System;
using FairyGUI;
using VeryFS.Framework.Utility;
using Hetu;

namespace Scripts.Hotfix
{
    public class OptionItem : UIBase
    {
        public int Id { get; private set; }
        private GButton btn;
        [UIName]
        private Controller isAnswer;
        [UIName]
        private Controller isSelfAnswer;
        [UIName]
        private GImage bg;
        [UIName]
        private GTextField rateTxt;
        [UIName]
        private GTextField title;
        private LiveDataQuestion m_Data;
        /// <summary>
        /// Handle of the running bar animation; 0 means none is running.
        /// </summary>
        private int m_Timer;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            btn = Component.asButton;
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            Id = (int)Datas[0];
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);

            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote);

            // Unlike Id, Datas here carries the animate flag, not the option id.
            var anim = (bool)Datas[0];

            // A non-empty Answers list is treated as the answers having been published.
            var hasCommit = m_Data.VoteData.Answers.Count > 0;
            var iAnswer = m_Data.VoteData.Answers.Contains(Id);
            var iCommit = m_Data.VoteData.SelfAnswers.Contains(Id);

            isAnswer.selectedIndex = iAnswer ? 1 : 0;
            // Before answers are published: 3 if the user picked this option, else 0. After: 1 if
            // the user picked it and it is correct, 2 if picked but wrong, 0 if not picked.
            // Example: Answers {1}, SelfAnswers {1}, Id 1 gives 1.
            isSelfAnswer.selectedIndex = hasCommit ? (iCommit ? (iAnswer ? 1 : 2) : 0) : (iCommit ? 3 : 0);

            if (m_Data.VoteData.Type == LiveVoteData.VoteType.YesOrNo)
            {
                title.text = Id == 0 ? "是" : "否";
            }
            else
                title.text = $"{LiveVoteData.Int2Char(Id)}";

            var commit = 0;
            // A missing entry leaves commit at 0, so options nobody chose show a zero rate.
            m_Data.VoteData.OptionCommitNumDic.TryGetValue(Id, out commit);
            var rate = MVCHelper.CalculateRate(commit, m_Data.VoteData.CommitNum);
            var orig = anim ? 0 : bg.height;
            bg.height = orig;
            // Rate is on a 0–100 scale, matching the "%" label below. Example: rate 25 with
            // initHeight 200 gives a target of 50.
            var height = rate * bg.initHeight * 0.01f;
            // The direction is chosen from the start height. Example: orig 80 and target 50 give
            // speed -2 per frame.
            float speed = height >= orig ? 1 : -1;
            speed *= 2;
            // Cancels any bar animation from an earlier Refresh, so two timers never move the same
            // bar.
            StopTimer();
            // A zero target is set at once with no timer.
            if (height > 0)
            {
                m_Timer = TimerSystem.Instance.FrameLoop(this, 1, -1, (times) =>
                {
                    var y = bg.height + speed;
                    var end = false;
                    // The clamp stops overshoot. Example: from 49 with target 50, 49 + 2 = 51
                    // clamps to 50 and the loop ends.
                    if (speed > 0)
                    {
                        y = Math.Min(y, height);
                        if (y >= height)
                        {
                            end = true;
                        }
                    }
                    else
                    {
                        y = Math.Max(y, height);
                        if (y <= height)
                        {
                            end = true;
                        }
                    }
                    bg.height = y;
                    if (end)
                    {
                        bg.height = y;
                        StopTimer();
                    }
                });
            }
            else
            {
                bg.height = height;
            }
            rateTxt.text = MVCHelper.ShowOneDecimal(rate) + "%";
        }

        private void StopTimer()
        {
            if (m_Timer > 0)
            {
                TimerSystem.Instance.Clear(m_Timer);
                m_Timer = 0;
            }
        }
    }
}
