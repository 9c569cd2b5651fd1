// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Sound (the engine is not here): a
// sound asset of a sprite.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A sound asset of a sprite: its resource id. Nothing is played.</summary>
    public class Sound : Object
    {
        private readonly IntProperty mAssetId = new IntProperty("AssetId", 0);

        public Sound(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.General, mAssetId);
        }
    }
}
