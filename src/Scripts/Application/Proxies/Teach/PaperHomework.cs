namespace Scripts.Application.Proxies.Teach
{
    /// <summary>
    /// A homework paper (its layout file): which homework it is, its data group, and whether the
    /// answers written into it are kept in the cache (not for a paper read in debug mode).
    /// </summary>
    public class PaperHomework
    {
        public int homeworkId;
        public string lType;
        public bool SaveAnswerToCache { get; set; } = true;
    }
}
