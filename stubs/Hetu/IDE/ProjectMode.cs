// Stand-in for the block IDE's Hetu.IDE.ProjectMode (the block IDE is not here): how a creative
// project is opened.
namespace Hetu.IDE
{
    /// <summary>How a creative project is opened.</summary>
    public enum ProjectMode
    {
        Coding,
        Play,
        Story,
        Student,
        Test,
        FreeClimb_Normal,
        FreeClimb_New,
    }
}
