// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Video (the engine is not here): a
// video asset of a sprite.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A video asset of a sprite: its resource id. Nothing is played.</summary>
    public class Video : Object
    {
        private readonly IntProperty mAssetId = new IntProperty("AssetId", 0);

        public Video(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.General, mAssetId);
        }
    }
}
