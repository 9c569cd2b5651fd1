// Stand-in for Unity's UnityEngine.CombineInstance (the engine is not here): one piece for Mesh.CombineMeshes.
namespace UnityEngine
{
    /// <summary>A submesh and its transform, to be combined into a mesh.</summary>
    public struct CombineInstance
    {
        private Matrix4x4 m_Transform;
        private bool hasTransform;

        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform
        {
            get { return hasTransform ? m_Transform : Matrix4x4.identity; }
            set
            {
                m_Transform = value;
                hasTransform = true;
            }
        }
    }
}
