// Stand-in for Unity's UnityEngine.RaycastHit (the engine is not here): what a ray hit.
namespace UnityEngine
{
    /// <summary>The result of a ray test.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }
}
