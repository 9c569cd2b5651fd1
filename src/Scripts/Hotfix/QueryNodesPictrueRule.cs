namespace Scripts.Hotfix
{
    /// <summary>Asks for the rule that names the pictures of the blocks (answer: <see cref="NodesPictrueRuleResult"/>).</summary>
    public class QueryNodesPictrueRule
    {
    }
}
