// Stand-in for Unity's UnityEngine.MeshFilter (the engine is not here): holds the mesh of an object.
namespace UnityEngine
{
    /// <summary>Holds the mesh a MeshRenderer draws.</summary>
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
