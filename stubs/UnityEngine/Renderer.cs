// Stand-in for Unity's UnityEngine.Renderer (the engine is not here): materials and visibility of a
// drawn object; bounds come from the mesh where there is one; nothing is drawn.
namespace UnityEngine
{
    /// <summary>Base class of components that draw something.</summary>
    public class Renderer : Component
    {
        private Material[] materialList = new Material[0];
        private bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set { enabledFlag = value; }
        }

        public Material sharedMaterial
        {
            get { return materialList.Length > 0 ? materialList[0] : null; }
            set { materialList = value == null ? new Material[0] : new[] { value }; }
        }

        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materialList.Clone(); }
            set { materialList = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        /// <summary>The mesh this renderer draws, if any (used for bounds).</summary>
        internal virtual Mesh DrawnMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        /// <summary>World-space bounds of the drawn mesh (a point at the position without a mesh).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = DrawnMesh;
                if (mesh == null || mesh.vertexCount == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return transform.TransformBounds(mesh.bounds);
            }
        }
    }
}
