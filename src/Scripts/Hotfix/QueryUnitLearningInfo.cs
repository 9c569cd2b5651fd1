namespace Scripts.Hotfix
{
    /// <summary>Asks for a learner's learning info of a unit (answer: <see cref="UnitLearningInfo"/>).</summary>
    public class QueryUnitLearningInfo
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10511;

        public long UserId { get; set; }
        public int ClassId { get; set; }
        public int SubjectId { get; set; }
        public int TemplateId { get; set; }
        public int UnitId { get; set; }
        public string VersionKey { get; set; }
        public string Module { get; set; }
    }
}
