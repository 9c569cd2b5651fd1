namespace Scripts.Hotfix
{
    /// <summary>The kinds of course. Values follow the natural order (the server's are not known).</summary>
    public enum CourseType
    {
        /// <summary>A regular class.</summary>
        KTBJ,
        /// <summary>A small class.</summary>
        XZB,
    }
}
