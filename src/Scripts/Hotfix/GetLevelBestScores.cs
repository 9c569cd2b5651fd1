namespace Scripts.Hotfix
{
    /// <summary>Asks the course database for a learner's best scores in the units of a level (answer: <see cref="LevelBestScore"/>).</summary>
    public class GetLevelBestScores
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10503;

        public long UserId { get; set; }
        public int LevelId { get; set; }
    }
}
