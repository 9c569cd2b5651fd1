// Stand-in for the block IDE's IDEGUI.Context (the block IDE is not here): where the IDE opens its
// project from.
namespace IDEGUI
{
    /// <summary>Where the IDE takes the project to open: a local file or the chapter's URL.</summary>
    public static class Context
    {
        /// <summary>Whether the project is opened from <see cref="projectLocalPath"/> rather than the chapter's URL.</summary>
        public static bool isOpenLocal;

        /// <summary>The local project file opened when <see cref="isOpenLocal"/> is set.</summary>
        public static string projectLocalPath;
    }
}
