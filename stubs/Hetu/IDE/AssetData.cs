// Stand-in for the block IDE's Hetu.IDE.AssetData (the block IDE is not here): one entry of a
// sprite's asset list (its sounds, videos, costumes).
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>An entry of a sprite's asset list.</summary>
    public class AssetData
    {
        public string name;
        public string icon;
        public string category;
        public Object child;
        public bool canDelete;
        public bool canDuplicate = true;
        public bool canPlay;
    }
}
