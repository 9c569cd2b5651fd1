// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.UnityNativeObject (the engine is not
// here): an object of the project made from an engine prefab.
namespace VeryFS.Creation.Runtime
{
    /// <summary>An object made from an engine prefab.</summary>
    public class UnityNativeObject : Part
    {
        /// <summary>The prefab used for avatars' capsules ("" for the default).</summary>
        public static string avatarCapsulePrefab = string.Empty;

        public UnityNativeObject(ObjectDefine define, string id)
            : base(define, id)
        {
        }
    }
}
