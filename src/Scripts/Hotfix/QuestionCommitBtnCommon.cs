namespace Scripts.Hotfix
{
    /// <summary>The commit button of the question screens.</summary>
    public class QuestionCommitBtnCommon
    {
        /// <summary>The button's styles: pages of its screen's "commitStyle" controller.</summary>
        public static class QuestionCommitBtnType
        {
            /// <summary>The blue button of work not yet submitted: the first page, which the screens start on.</summary>
            public const int Blue = 0;
        }
    }
}
