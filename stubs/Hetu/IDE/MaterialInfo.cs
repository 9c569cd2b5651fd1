// Stand-in for the block IDE's Hetu.IDE.MaterialInfo (the block IDE is not here): a material chosen
// from the library to add to a sprite.
namespace Hetu.IDE
{
    /// <summary>A material chosen from the library: its name and asset id.</summary>
    public class MaterialInfo
    {
        public string name;
        public int assetID;
    }
}
