namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for one level of a subject with its units (answer: <see cref="CourseLevel"/>).</summary>
    public class QueryCourseLevel
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10501;

        public long UserId { get; set; }
        public int Subject { get; set; }
        public int Level { get; set; }
    }
}
