namespace Scripts.Hotfix
{
    /// <summary>What the screens currently show (see <see cref="APP.uIModel"/>).</summary>
    public class AppUIModel
    {
        /// <summary>The question screen's model, or null when no question is open.</summary>
        public object QuestionModel;
    }
}
