// Stand-in for FairyGUI's PackageItem (the UI library is not here): one resource of a package; a
// component's layout is its layout file res/ui/<Package>/<Name>.json.
using Newtonsoft.Json.Linq;

namespace FairyGUI
{
    /// <summary>A resource of a UI package.</summary>
    public class PackageItem
    {
        public UIPackage owner;
        public PackageItemType type;
        public ObjectType objectType;
        public string id;
        public string name;
        public int width;
        public int height;
        public string file;
        public NTexture texture;
        public UIObjectFactory.GComponentCreator extensionCreator;

        /// <summary>The layout of a component (null when it has no layout file).</summary>
        internal JObject layout;

        /// <summary>The asset of the item: its texture for an image, else null.</summary>
        public object Load()
        {
            return texture;
        }

        public override string ToString()
        {
            return "ui://" + (owner != null ? owner.name : string.Empty) + "/" + name;
        }
    }
}
