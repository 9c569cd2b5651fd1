namespace Scripts.Hotfix
{
    /// <summary>
    /// Subject ids of the children's click-works and fun courses, which the gold reward and the
    /// fun-lesson checks compare unit subject ids against. The server's numbers are not known
    /// here; these follow on after the ids in <see cref="SubjectsDefine"/> (AIGC = 22).
    /// </summary>
    public static class SubjectID
    {
        /// <summary>Click-works course.</summary>
        public const int CLICKWORKS = 23;

        /// <summary>Fun course.</summary>
        public const int FUNNY = 24;

        /// <summary>Fun click-works course.</summary>
        public const int FUNNY_CLICKWORK = 25;
    }
}
