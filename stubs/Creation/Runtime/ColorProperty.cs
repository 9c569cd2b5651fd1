// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ColorProperty (the engine is not
// here): a property holding a colour.
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a colour of bytes (saved as [r, g, b, a], 0 to 1 each).</summary>
    public class ColorProperty : Property<Color32>
    {
        public ColorProperty(string name, Color32 defaultValue)
            : base(name, defaultValue)
        {
        }

        protected override bool TryConvert(object value, out Color32 result)
        {
            if (value is float[] a && a.Length >= 3)
            {
                result = new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1f);
                return true;
            }
            result = default;
            return false;
        }
    }
}
