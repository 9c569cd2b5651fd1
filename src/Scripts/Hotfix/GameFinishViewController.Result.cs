using System;

namespace Scripts.Hotfix
{
    public partial class GameFinishViewController
    {
        /// <summary>Whether the finished question was right.</summary>
        public bool _isRight;

        /// <summary>Called when the finish view is confirmed.</summary>
        public Action onConfirm;

        public ScoreArea scoreArea = new ScoreArea();

        /// <summary>The score of the right state shown (1 full, 0 none).</summary>
        public int RightStateScore { get; private set; }

        public void OnUpdateRightState(int score)
        {
            RightStateScore = score;
        }
    }
}
