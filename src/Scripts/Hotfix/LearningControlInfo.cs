namespace Scripts.Hotfix
{
    /// <summary>How the current question is learned: its extra parameters (JSON) and whether it is an IDE mission.</summary>
    public class LearningControlInfo
    {
        public bool ideMission;
    }
}
