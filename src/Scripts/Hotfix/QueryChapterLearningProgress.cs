namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for a learner's progress in a chapter (answer: <see cref="ChapterLearningProcess"/>).</summary>
    public class QueryChapterLearningProgress
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10506;

        public long UserId { get; set; }
        public int ClassId { get; set; }
        public int SubjectId { get; set; }
        public int TemplateId { get; set; }
        public int UnitId { get; set; }
        public int ChapterId { get; set; }
        public int TenantId { get; set; }
        public bool ExtendLesson { get; set; }

        /// <summary>Whether the answer should carry the number of gradings (clap info).</summary>
        public bool QueryGradingNum { get; set; }
    }
}
