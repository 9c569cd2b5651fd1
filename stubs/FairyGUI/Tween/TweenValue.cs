// Stand-in for FairyGUI's TweenValue (the UI library is not here): up to four numbers a tween moves.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The current, start or end value of a tween.</summary>
    public class TweenValue
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public double d;

        public Vector2 vec2
        {
            get { return new Vector2(x, y); }
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public Vector3 vec3
        {
            get { return new Vector3(x, y, z); }
            set
            {
                x = value.x;
                y = value.y;
                z = value.z;
            }
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    // Any index but 0, 1 or 2 reads w here, and the setter below writes w.
                    // FairyGUI's TweenValue throws for an index above 3.
                    default: return w;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: w = value; break;
                }
            }
        }

        internal void CopyFrom(TweenValue v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
            w = v.w;
            d = v.d;
        }
    }
}
