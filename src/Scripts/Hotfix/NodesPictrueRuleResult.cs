namespace Scripts.Hotfix
{
    /// <summary>The answer to <see cref="QueryNodesPictrueRule"/>: the rule that names the blocks' pictures.</summary>
    public class NodesPictrueRuleResult
    {
        public string Rule { get; set; }

        /// <summary>The rule's text.</summary>
        public override string ToString()
        {
            return Rule ?? string.Empty;
        }
    }
}
