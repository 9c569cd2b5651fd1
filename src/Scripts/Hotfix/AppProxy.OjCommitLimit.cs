namespace Scripts.Hotfix
{
    public partial class AppProxy
    {
        /// <summary>
        /// Set once a commit was judged under the commit limit; sent with every OJ run so the
        /// judge knows the limit was already met.
        /// </summary>
        public bool IsLimitCommitJudged { get; set; }
    }
}
