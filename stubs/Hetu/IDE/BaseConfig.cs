// Stand-in for the block IDE's Hetu.IDE.BaseConfig (the block IDE is not here): the settings of one
// material of the asset library.
using ScratchIDE;

namespace Hetu.IDE
{
    /// <summary>The settings of one material: id, name, kind, category, icon.</summary>
    public class BaseConfig
    {
        public BaseConfig(JsonConfig config)
        {
            Config = config ?? new JsonConfig(null);
            ID = Config.ReadInt("iD");
            Name = Config.ReadString("name");
            Icon = Config.ReadString("icon");
            Category = Config.ReadString("category");
            Type = (MaterialType)Config.ReadInt("classID");
        }

        /// <summary>The JSON the settings were read from.</summary>
        public JsonConfig Config { get; }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }
        public MaterialType Type { get; set; }

        /// <summary>The id of the asset the material stands for.</summary>
        public virtual int GetAssetID()
        {
            return ID;
        }
    }
}
