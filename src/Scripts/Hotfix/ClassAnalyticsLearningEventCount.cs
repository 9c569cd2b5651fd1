namespace Scripts.Hotfix
{
    /// <summary>How many learning events of one kind a unit has.</summary>
    public class ClassAnalyticsLearningEventCount
    {
        public int count;
    }
}
