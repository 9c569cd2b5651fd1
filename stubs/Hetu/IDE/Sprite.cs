// Stand-in for the block IDE's Hetu.IDE.Sprite (the block IDE is not here): the editor's view of one
// object of the project: its panel rows, assets, script and which blocks it may use.
using System;
using System.Collections.Generic;
using Hetu.Block.Instructions;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>
    /// The editor's view of one object: its property panel rows, its asset list, its script and
    /// the blocks it may use. Kinds of object override the parts that differ.
    /// </summary>
    public partial class Sprite
    {
        /// <summary>The built-in rows of the property panel.</summary>
        protected PropertyDefine[] properties = Array.Empty<PropertyDefine>();

        /// <summary>Names of extra properties whose change rebuilds the property panel.</summary>
        protected readonly List<string> mUpdateExtendPropertiesOnChanged = new List<string>();

        public Sprite(Object obj)
        {
            Object = obj;
            Script = new SpriteScript();
            ExtendProperties = Array.Empty<Property>();
        }

        /// <summary>The object this sprite shows.</summary>
        public Object Object { get; }

        /// <summary>The sprite's script.</summary>
        public SpriteScript Script { get; }

        /// <summary>The extra (type-specific) properties shown in the panel.</summary>
        public Property[] ExtendProperties { get; protected set; }

        /// <summary>The object this sprite shows.</summary>
        public Object GetObject()
        {
            return Object;
        }

        public virtual bool IsSceneSprite => false;
        public virtual bool GlobalIsMarkable => true;
        public virtual string Icon => string.Empty;

        public virtual bool IsVisible { get; set; } = true;
        public virtual bool IsDisable { get; set; }
        public virtual float RotationX { get; set; }
        public virtual float RotationZ { get; set; }
        public virtual float Scale { get; set; } = 100f;
        public virtual float UnityScale => Scale * 0.01f;
        public virtual float UnityRotation => RotationZ;

        /// <summary>Adds the object's property named <paramref name="name"/> to <paramref name="list"/>, when it has one.</summary>
        protected void AddExtendProperty(string name, List<Property> list)
        {
            var p = Object?.GetProperty(name);
            if (p != null)
            {
                list.Add(p);
            }
        }

        /// <summary>Whether the panel shows <paramref name="property"/>.</summary>
        public virtual bool ShouldShowPropertyOnPanel(Property property)
        {
            return Object == null || Object.IsActiveProperty(property);
        }

        /// <summary>Whether a change of <paramref name="property"/> rebuilds the panel.</summary>
        public virtual bool ShouldUpdatePropertyPanel(Property property)
        {
            return property != null && mUpdateExtendPropertiesOnChanged.Contains(property.Name);
        }

        /// <summary>The options of a property chosen from a list (none by default).</summary>
        public virtual DropListItem BuildOptions(Property property)
        {
            return new DropListItem();
        }

        /// <summary>The sprite's asset list (none by default).</summary>
        public virtual AssetData[] BuildAssets()
        {
            return Array.Empty<AssetData>();
        }

        /// <summary>Removes an asset object of the sprite; true when it was one.</summary>
        public virtual bool DeleteAsset(Object asset)
        {
            if (asset == null || asset.Parent != Object)
            {
                return false;
            }
            asset.Destroy();
            return true;
        }

        /// <summary>Whether the sprite may use <paramref name="block"/>.</summary>
        public virtual bool IsValidBlock(Hetu.Block.Block block)
        {
            return block?.define != null && block.define.IsValidObjectType(Object?.GetType());
        }

        /// <summary>The categories of the asset list.</summary>
        public virtual List<string> BuildAssetCategories()
        {
            return new List<string> { "Costumes", "Sounds", "Animations" };
        }

        /// <summary>The library categories offered when adding assets.</summary>
        public virtual MaterialCategoryData[] BuildMaterialCategoryDatas(AssetLibrary library)
        {
            return library.AllCategories();
        }

        /// <summary>The material kind of an asset list category.</summary>
        public virtual MaterialType Category2MaterialType(string category)
        {
            return Enum.TryParse(category, out MaterialType type) ? type : MaterialType.Unknown;
        }

        protected virtual bool HandleAddAsset(Project project, MaterialInfo material, MaterialAsset asset, HashSet<string> updateCategories)
        {
            return false;
        }

        protected virtual Sprite CloneImpl()
        {
            var copy = Object.Clone();
            copy.StartInitialize();
            return new Sprite(copy);
        }

        /// <summary>
        /// The variable (custom property) named <paramref name="name"/> of <paramref name="obj"/>;
        /// when it has none and <paramref name="searchParents"/> is set, that of its parents.
        /// </summary>
        public static Property GetVariable(Object obj, string name, bool searchParents = true)
        {
            for (var o = obj; o != null; o = searchParents ? o.Parent : null)
            {
                var p = o.GetCustomProperty(name);
                if (p != null)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
