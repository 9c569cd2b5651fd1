// Stand-in for the block IDE's IDEGUI.Data.DataChapter (the block IDE is not here): the chapter the
// IDE has open.
namespace IDEGUI.Data
{
    /// <summary>The chapter the IDE has open.</summary>
    public class DataChapter
    {
        public long subjectId = -1;
        public long courseId = -1;
        public long unitId = -1;
        public long chapterId = -1;
        public long projectId = -1;
        public long classId = -1;
        public string chapterUrl = string.Empty;
        public bool useKeypad;
        public string title = string.Empty;
        public string desc = string.Empty;
        public ChapterMode mode = ChapterMode.STUDENT;
        public CorrectType correctType = CorrectType.RELEASE;
    }
}
