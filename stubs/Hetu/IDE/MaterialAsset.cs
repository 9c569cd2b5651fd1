// Stand-in for the block IDE's Hetu.IDE.MaterialAsset (the block IDE is not here): one material of
// the asset library, able to make an object of the project.
using System.Collections.Generic;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.IDE
{
    /// <summary>A material of the asset library; Create makes the object it stands for.</summary>
    public abstract class MaterialAsset
    {
        /// <summary>The material's settings.</summary>
        public readonly BaseConfig config;

        /// <summary>The text key of the material's kind.</summary>
        protected string typeName;

        protected MaterialAsset(BaseConfig config)
        {
            this.config = config;
        }

        /// <summary>The material's id.</summary>
        public int ID => config != null ? config.ID : 0;

        /// <summary>The material's name.</summary>
        public string Name => config?.Name;

        /// <summary>The material's kind.</summary>
        public MaterialType Type => config != null ? config.Type : MaterialType.Unknown;

        /// <summary>The icon URL.</summary>
        public virtual string Icon => config?.Icon;

        /// <summary>The group the library shows it in.</summary>
        public virtual string GroupName => config?.Category;

        /// <summary>Whether the material becomes a sprite of the stage.</summary>
        public virtual bool IsSpriteAsset => false;

        /// <summary>Makes the object the material stands for under <paramref name="parent"/>.</summary>
        public abstract Object Create(Object parent, string name);

        /// <summary>The resource files the material needs.</summary>
        public abstract ResourceNode[] GetResources();

        /// <summary>The materials this one holds (itself for a plain material).</summary>
        public virtual List<MaterialAsset> Unpack()
        {
            return new List<MaterialAsset>();
        }

        public override string ToString()
        {
            return $"{GetType().Name}({Name}#{ID})";
        }
    }
}
