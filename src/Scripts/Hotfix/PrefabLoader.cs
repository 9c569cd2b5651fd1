using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Loads the app's sprites by their path (e.g. "My_code/canel"): a PNG under the downloaded or
    /// shipped resources (ResourceModule.GetResourceFullPath), path plus ".png".
    /// </summary>
    public class PrefabLoader
    {
        /// <summary>The one loader of the app.</summary>
        public static PrefabLoader Instance { get; } = new PrefabLoader();

        private static string SpriteFile(string path)
        {
            return path + ".png";
        }

        /// <summary>Whether a sprite file exists for <paramref name="path"/>.</summary>
        public bool SpriteExist(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            return ResourceModule.GetResourceFullPath(SpriteFile(path), false, out _) != ResourceModule.ResourceLocation.None;
        }

        /// <summary>Loads the sprite of <paramref name="path"/>: (true, sprite), or (false, null) when it is missing or unreadable.</summary>
        public FSTask<(bool, Sprite)> LoadSprite(string path)
        {
            if (string.IsNullOrEmpty(path)
                || ResourceModule.GetResourceFullPath(SpriteFile(path), false, out var fullPath) == ResourceModule.ResourceLocation.None)
            {
                return FSTask.FromResult<(bool, Sprite)>((false, null));
            }
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(File.ReadAllBytes(fullPath)))
            {
                return FSTask.FromResult<(bool, Sprite)>((false, null));
            }
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return FSTask.FromResult<(bool, Sprite)>((true, sprite));
        }
    }
}
