// Stand-in for the block IDE's Hetu.IDE.UtilsTool (the block IDE is not here): the IDE's helpers
// that the hot-update assembly calls.
namespace Hetu.IDE
{
    /// <summary>Helpers of the block IDE.</summary>
    public static class UtilsTool
    {
        /// <summary>
        /// The server's class id of a material type. Here, with no server's table of ids, the id
        /// is the type's own number, as the asset library (Hetu.IDE.ProjectProxy) writes it.
        /// </summary>
        public static int MaterialTypeToServerType(MaterialType type)
        {
            return (int)type;
        }
    }
}
