namespace Scripts.Hotfix
{
    /// <summary>How the current question is learned: its extra parameters (JSON) and whether it is an IDE mission.</summary>
    public class LearningControlInfo
    {
        public string extra_property;
        public bool ideMission;
    }
}
