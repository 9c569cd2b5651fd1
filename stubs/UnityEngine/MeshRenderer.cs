// Stand-in for Unity's UnityEngine.MeshRenderer (the engine is not here): draws the MeshFilter's mesh (nothing is drawn).
namespace UnityEngine
{
    /// <summary>Draws the mesh of the object's MeshFilter.</summary>
    public class MeshRenderer : Renderer
    {
    }
}
