// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Vector2Property (the engine is not
// here): a property holding a 2D vector.
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a 2D vector (saved as [x, y]).</summary>
    public class Vector2Property : Property<Vector2>
    {
        public Vector2Property(string name, Vector2 defaultValue)
            : base(name, defaultValue)
        {
        }

        protected override bool TryConvert(object value, out Vector2 result)
        {
            if (value is float[] a && a.Length >= 2)
            {
                result = new Vector2(a[0], a[1]);
                return true;
            }
            result = default;
            return false;
        }
    }
}
