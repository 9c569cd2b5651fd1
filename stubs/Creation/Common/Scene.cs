// Stand-in for the 3D creation engine's VeryFS.Creation.Common.Scene (the engine is not here): the
// object that holds one scene of a project and its variables.
using VeryFS.Creation.Runtime;

namespace VeryFS.Creation.Common
{
    /// <summary>One scene of a project; its custom properties are the scene's variables.</summary>
    public class Scene : Object
    {
        private readonly IntProperty mAssetId = new IntProperty("AssetId", 0);

        public Scene(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.General, mAssetId);
        }

        /// <summary>The id of the scene asset (the 3D world) the scene is built on.</summary>
        public int AssetId { get => mAssetId.Value; set => mAssetId.Value.Assign(value); }
    }
}
