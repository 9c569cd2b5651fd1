namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for the chapter to enter in a subject (answer: <see cref="ChapterEnterInfo"/>).</summary>
    public class QueryChapterEnterInfo
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10504;

        public int SubjectId { get; set; }
        public int ChapterId { get; set; }
    }
}
