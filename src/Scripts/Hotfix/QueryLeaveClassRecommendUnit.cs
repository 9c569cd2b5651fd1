namespace Scripts.Hotfix
{
    /// <summary>Asks which unit to recommend when the learner leaves a class (answer: <see cref="LeaveClassRecommendUnit"/>).</summary>
    public class QueryLeaveClassRecommendUnit
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10509;

        public long UserId { get; set; }
        public int SubjectId { get; set; }
        public int TemplateId { get; set; }
        public int LevelSequence { get; set; }
        public int UnitSequence { get; set; }
        public int CcId { get; set; }
        public bool IsFinish { get; set; }
    }
}
