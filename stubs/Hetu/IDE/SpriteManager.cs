// Stand-in for the block IDE's Hetu.IDE.SpriteManager (the block IDE is not here): the sprites of a
// project, one for each object that the registered project helpers make a sprite for.
using System.Collections.Generic;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>The sprites of a project.</summary>
    public class SpriteManager
    {
        private readonly Project mProject;
        private readonly List<Sprite> mSprites = new List<Sprite>();

        public SpriteManager(Project project)
        {
            mProject = project;
        }

        /// <summary>The sprites made so far.</summary>
        public Sprite[] Sprites => mSprites.ToArray();

        /// <summary>The sprite of <paramref name="obj"/>; made by the first project helper that makes one, or null.</summary>
        public Sprite FindSpriteFromObject(Object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var sprite = mSprites.Find(s => s.Object == obj);
            if (sprite != null)
            {
                return sprite;
            }
            foreach (var helper in ExtensionManager.GetProjectHelpers())
            {
                sprite = helper.CreateSprite(obj);
                if (sprite != null)
                {
                    mSprites.Add(sprite);
                    return sprite;
                }
            }
            return null;
        }
    }
}
