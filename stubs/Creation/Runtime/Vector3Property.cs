// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Vector3Property (the engine is not
// here): a property holding a 3D vector.
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a 3D vector (saved as [x, y, z]).</summary>
    public class Vector3Property : Property<Vector3>
    {
        public Vector3Property(string name, Vector3 defaultValue)
            : base(name, defaultValue)
        {
        }

        protected override bool TryConvert(object value, out Vector3 result)
        {
            if (value is float[] a && a.Length >= 3)
            {
                result = new Vector3(a[0], a[1], a[2]);
                return true;
            }
            result = default;
            return false;
        }
    }
}
