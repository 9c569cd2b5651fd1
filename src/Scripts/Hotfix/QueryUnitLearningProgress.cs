namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for a learner's progress in a unit (answer: <see cref="UnitLearningProgress"/>).</summary>
    public class QueryUnitLearningProgress
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10505;

        public long UserId { get; set; }
        public int ClassId { get; set; }
        public int SubjectId { get; set; }
        public int TemplateId { get; set; }
        public int UnitId { get; set; }
        public int TenantId { get; set; }
        public bool ExtendLesson { get; set; }
    }
}
