namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The study report of the code question being done: where it is (course, chapter,
    /// question), the student's code and its line count, how often it was checked, and whether
    /// the student is done and has a file to upload.
    /// </summary>
    public class StudyReport
    {
        public int courseId;
        public int chapterId;
        public int questionId;
        public string studentCode = string.Empty;
        /// <summary>The lines of code counted at the last save (-1: not counted yet).</summary>
        public int codeLineNum = -1;
        /// <summary>How many times the code was checked for a submit.</summary>
        public int submitCount;
        public bool isDone;
        public bool hasUploadFile;
        /// <summary>True when the project's data must be built again (counts as a change of the code).</summary>
        public bool rebuildProjectData;
        /// <summary>The id of the work uploaded for this question (0: none).</summary>
        public int workId;
        /// <summary>The title of the uploaded work.</summary>
        public string workTitle = string.Empty;
    }
}
