namespace Scripts.Hotfix
{
    /// <summary>The course data that the C++ debugger is given.</summary>
    public class CppCodeCommonCourseInfo
    {
        public string chapterName;
        public string lessonId;
        public string classId;
        public bool isHomework;

        /// <summary>Takes the lesson's data and returns itself.</summary>
        public CppCodeCommonCourseInfo SetCppNewCommonInfo(CPPNewCommonInfo info)
        {
            if (info != null)
            {
                chapterName = info.chapterName;
                lessonId = info.lessonId;
                classId = info.classId;
                isHomework = info.isHomework;
            }
            return this;
        }
    }
}
