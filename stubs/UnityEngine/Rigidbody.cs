// Stand-in for Unity's UnityEngine.Rigidbody (the engine is not here): a body for physics (there is no simulation).
namespace UnityEngine
{
    /// <summary>A physics body (no simulation runs).</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public float mass { get; set; } = 1f;

        public Vector3 velocity { get; set; }
    }
}
