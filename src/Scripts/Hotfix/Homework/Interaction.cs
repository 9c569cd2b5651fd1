namespace Scripts.Hotfix
{
    /// <summary>
    /// An interaction of a question-bank board: the part of a question the learner acts on.
    /// </summary>
    public class Interaction
    {
        /// <summary>The question the interaction belongs to.</summary>
        public int questionId;
    }
}
