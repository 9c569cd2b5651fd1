// Stand-in for the block IDE's Hetu.IDE.ProjectType (the block IDE is not here): the kinds of
// creative project.
namespace Hetu.IDE
{
    /// <summary>The kinds of creative project.</summary>
    public enum ProjectType
    {
        Creative,
        Creative3D,
        Creation3D,
        Scratch3D,
        Morton,
        Stage,
    }
}
