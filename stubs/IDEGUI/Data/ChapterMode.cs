// Stand-in for the block IDE's IDEGUI.Data.ChapterMode (the block IDE is not here): who opens a
// chapter in the IDE.
namespace IDEGUI.Data
{
    /// <summary>Who opens a chapter in the IDE.</summary>
    public enum ChapterMode
    {
        STUDENT,
        TEACHER,
        AUTHOR,
    }
}
