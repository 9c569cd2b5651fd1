namespace Scripts.Hotfix
{
    /// <summary>The data model of a code question.</summary>
    public class CodeQuestion
    {
        /// <summary>Whether the question is a worked example rather than an exercise.</summary>
        public bool is_example;
    }
}
