// Stand-in for the block IDE's IDEGUI.Data.ModuleData (the block IDE is not here): one creation
// module of the collection: a sample project unlocked by owning all of its sprites.
using System;

namespace IDEGUI.Data
{
    /// <summary>A creation module: a sample project unlocked by owning all of its sprites (material ids).</summary>
    public class ModuleData
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string desc = string.Empty;
        public string cover = string.Empty;

        /// <summary>The URL of the module's sample project.</summary>
        public string sb3 = string.Empty;

        public string[] tags = Array.Empty<string>();

        /// <summary>The material ids of the sprites the module needs.</summary>
        public string[] sprites = Array.Empty<string>();

        /// <summary>Whether the learner owns every sprite of the module (per the shop's products).</summary>
        public bool IsUnlocked()
        {
            foreach (var materialId in sprites)
            {
                var product = DataManager.Instance.Materials.GetProductByMaterialId(materialId);
                if (product == null || !product.isHad)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
