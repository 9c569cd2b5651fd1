// Stand-in for the block IDE's Hetu.IDE.ProjectHelper (the block IDE is not here): what an
// extension adds to projects: sprites for its objects, its materials, its resources.
using System.Collections.Generic;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>What an extension adds to projects. The defaults add nothing.</summary>
    public abstract class ProjectHelper
    {
        /// <summary>The asset ids of resources that <paramref name="obj"/> needs, or null.</summary>
        public virtual int[] VisitResourceIds(Object obj)
        {
            return null;
        }

        /// <summary>The sprite for <paramref name="obj"/>, or null when the extension does not show it.</summary>
        public virtual Sprite CreateSprite(Object obj)
        {
            return null;
        }

        /// <summary>Adds to <paramref name="targets"/> the materials made from <paramref name="configs"/>.</summary>
        public virtual void CreateAssets(List<BaseConfig> configs, List<MaterialAsset> targets)
        {
        }
    }
}
