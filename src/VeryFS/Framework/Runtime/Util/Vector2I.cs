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

        public bool Equals(Vector2I other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2I && this == (Vector2I)obj;
        }

        public override int GetHashCode()
        {
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
