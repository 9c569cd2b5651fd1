// Stand-in for the block IDE's IDEGUI.Data.CorrectType (the block IDE is not here): how a chapter's
// answers are checked.
namespace IDEGUI.Data
{
    /// <summary>How a chapter's answers are checked.</summary>
    public enum CorrectType
    {
        NONE,
        DEBUG,
        RELEASE,
    }
}
