// Stand-in for the block IDE's Hetu.IDE.AssetConfig (the block IDE is not here): a material backed
// by one resource file.
using ScratchIDE;

namespace Hetu.IDE
{
    /// <summary>A material backed by one resource file.</summary>
    public class AssetConfig : BaseConfig
    {
        public AssetConfig(JsonConfig config)
            : base(config)
        {
            if (config != null && config.Has("resource"))
            {
                Node = ResourceNode.FromJson(config.Json["resource"]);
            }
        }

        /// <summary>The resource file, or null.</summary>
        public ResourceNode Node { get; set; }
    }
}
