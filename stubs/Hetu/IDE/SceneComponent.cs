// Stand-in for the block IDE's Hetu.IDE.SceneComponent (the block IDE is not here): the editor's
// state of the scene: which sprite is selected, and which scene roots are shown.
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>The editor's state of the scene: the selected sprite and the shown scene roots.</summary>
    public class SceneComponent
    {
        private static readonly Dictionary<string, bool> sShownRoots = new Dictionary<string, bool>();

        /// <summary>The sprite selected in the editor (null: none).</summary>
        public Sprite currentSprite;

        /// <summary>Shows or hides the root objects of the loaded scene named <paramref name="sceneName"/>.</summary>
        public static void ShowRootObjects(string sceneName, bool show)
        {
            sShownRoots[sceneName ?? string.Empty] = show;
        }
    }
}
