// Stand-in for the block IDE's IDEGUI.ProjectLoader (the block IDE is not here): loads a saved
// sprite (sb2 project text) into the open project.
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IDEGUI
{
    /// <summary>Loads saved sprites into the open project.</summary>
    public static class ProjectLoader
    {
        /// <summary>Adds the sprite saved as <paramref name="project"/> to <paramref name="context"/>'s project; true when added.</summary>
        public static UniTask<bool> LoadProjectSb2(JObject project, Context context)
        {
            if (project == null || context == null)
            {
                return new UniTask<bool>(false);
            }
            context.targetManager.Sprites.Add(project);
            return new UniTask<bool>(true);
        }
    }
}
