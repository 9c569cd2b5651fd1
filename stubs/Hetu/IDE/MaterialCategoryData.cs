// Stand-in for the block IDE's Hetu.IDE.MaterialCategoryData (the block IDE is not here): one
// category of the asset library and its materials.
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>A category of the asset library and its materials.</summary>
    public class MaterialCategoryData
    {
        public string name;
        public MaterialType type;
        public List<MaterialAsset> assets = new List<MaterialAsset>();
    }
}
