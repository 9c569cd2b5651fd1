namespace Scripts.Hotfix
{
    /// <summary>
    /// Subject ids of the middle- and high-school courses. The server's numbers are not known
    /// here: the ids follow on after the highest id in <see cref="SubjectsDefine"/>.
    /// </summary>
    public static class SubjectDefine
    {
        /// <summary>Middle-school course.</summary>
        public const int SUBJECT_CHUZHONG = 23;

        /// <summary>Middle-school Python course.</summary>
        public const int SUBJECT_CHUZHONG_PYTHON = 24;

        /// <summary>High-school course.</summary>
        public const int SUBJECT_HIGHTSCHOOL = 25;
    }
}
