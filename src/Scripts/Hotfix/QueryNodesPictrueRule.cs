namespace Scripts.Hotfix
{
    /// <summary>Asks for the rule that names the pictures of the blocks (answer: <see cref="NodesPictrueRuleResult"/>).</summary>
    public class QueryNodesPictrueRule
    {
        /// <summary>The command id of this request on the game server (see <see cref="Skynet"/>).</summary>
        public const int DbCmd = 10553;
    }
}
