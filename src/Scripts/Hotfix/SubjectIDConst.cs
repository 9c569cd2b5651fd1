namespace Scripts.Hotfix
{
    /// <summary>
    /// Subjects that some requests treat apart, each with its subject id (Code). The server's
    /// numbers are not known here; the codes follow on after <see cref="SubjectID"/>.
    /// </summary>
    public static class SubjectIDConst
    {
        /// <summary>The robot and new school-life course, left out of the recommend-quest subject map.</summary>
        public static readonly SubjectIDEntry RobotAndNewChineseSchoolLifeCourse = new SubjectIDEntry(26);
    }

    /// <summary>One named subject of <see cref="SubjectIDConst"/>.</summary>
    public class SubjectIDEntry
    {
        /// <summary>The subject id.</summary>
        public readonly int Code;

        public SubjectIDEntry(int code)
        {
            Code = code;
        }
    }
}
