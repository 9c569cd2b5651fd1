namespace Scripts.Hotfix
{
    /// <summary>Asks whether the learner is a member of the given subjects (comma-separated ids); no answer content is read.</summary>
    public class QueryIsMember
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10507;

        public long UserId { get; set; }
        public string SubjectIds { get; set; }
    }
}
