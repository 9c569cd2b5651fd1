// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer (the engine is not here): a mesh bound to bones (nothing is drawn).
namespace UnityEngine
{
    /// <summary>Draws a mesh deformed by bones.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        internal override Mesh DrawnMesh
        {
            get { return sharedMesh; }
        }
    }
}
