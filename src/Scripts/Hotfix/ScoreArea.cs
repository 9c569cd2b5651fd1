namespace Scripts.Hotfix
{
    /// <summary>The score area of the finish view: the score, the points just added, the upgrade text.</summary>
    public class ScoreArea
    {
        public int Score { get; private set; }
        public bool IsNewlyAdded { get; private set; }
        public int AddLabel { get; private set; }
        public int UpgradeValue { get; private set; }

        public void SetNewlyAdded(bool newlyAdded)
        {
            IsNewlyAdded = newlyAdded;
        }

        public void SetAddLabel(int added)
        {
            AddLabel = added;
        }

        public void SetUpgradeText(int value)
        {
            UpgradeValue = value;
        }

        /// <summary>Shows <paramref name="score"/>; <paramref name="immediately"/> skips the count-up.</summary>
        public void UpdateScoreView(int score, bool immediately)
        {
            Score = score;
        }
    }
}
