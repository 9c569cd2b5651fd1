/*
 * An integer x/y pair with value equality, a zero value and an implicit conversion to the engine's
 * float vector.
 */
using System;

namespace VeryFS.Framework.Runtime
{
    /// <summary>A pair of whole numbers: a size or position in pixels.</summary>
    [Serializable]
    public struct Vector2I : IEquatable<Vector2I>
    {
        public int x;
        public int y;

        public Vector2I(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2I zero
        {
            get { return new Vector2I(0, 0); }
        }

        public static bool operator ==(Vector2I a, Vector2I b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2I a, Vector2I b)
        {
            return !(a == b);
        }

        /// <summary>The same point as an engine vector.</summary>
        public static implicit operator UnityEngine.Vector2(Vector2I v)
        {
            // Exact for magnitudes up to 2^24; larger ints may round in the float.
            return new UnityEngine.Vector2(v.x, v.y);
        }

        public bool Equals(Vector2I other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Any object that isn't a Vector2I, null included, is unequal.
            return obj is Vector2I && this == (Vector2I)obj;
        }

        public override int GetHashCode()
        {
            // Multiplying x by 397 before the XOR keeps swapped pairs apart: (1,2) hashes to 397^2
            // = 399, (2,1) to 794^1 = 795.
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
