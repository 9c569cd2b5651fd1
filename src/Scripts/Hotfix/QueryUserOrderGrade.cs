namespace Scripts.Hotfix
{
    /// <summary>Asks for the grade of the learner's order in a class unit (answer: <see cref="UserOrderGrade"/>).</summary>
    public class QueryUserOrderGrade
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10512;

        public long UserId { get; set; }
        public int ClassId { get; set; }
        public int UnitId { get; set; }
    }
}
