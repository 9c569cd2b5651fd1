// Stand-in for Unity's UnityEngine.Collider (the engine is not here): a shape for ray tests; the
// stand-in takes the box of the object's renderer (or a BoxCollider's own box) as the shape.
namespace UnityEngine
{
    /// <summary>Base class of colliders.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World-space box of the shape.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Renderer r = GetComponent<Renderer>();
                return r != null ? r.bounds : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>Distance along the ray to the box, if it is hit within maxDistance.</summary>
        internal bool IntersectRay(Ray ray, float maxDistance, out float distance)
        {
            Bounds b = bounds;
            Vector3 min = b.min;
            Vector3 max = b.max;
            float tMin = 0f;
            float tMax = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis];
                float d = ray.direction[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            distance = tMin;
            return true;
        }
    }
}
