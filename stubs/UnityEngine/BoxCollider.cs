// Stand-in for Unity's UnityEngine.BoxCollider (the engine is not here): a box shape in local space.
namespace UnityEngine
{
    /// <summary>A box-shaped collider.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                return transform.TransformBounds(new Bounds(center, size));
            }
        }
    }
}
