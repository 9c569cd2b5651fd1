// Stand-in for Unity's UnityEngine.Random (the engine is not here): pseudo-random numbers from
// System.Random, with the engine's ranges (float max inclusive, int max exclusive).
using System;

namespace UnityEngine
{
    /// <summary>Pseudo-random numbers.</summary>
    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>A float in [0, 1].</summary>
        public static float value
        {
            get { return (float)(rng.Next(0, 16777217) / 16777216.0); }
        }

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>An int in [minInclusive, maxExclusive) (minInclusive when the range is empty).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return maxExclusive == minInclusive ? minInclusive : maxExclusive + 1 + rng.Next(minInclusive - maxExclusive);
            }
            return rng.Next(minInclusive, maxExclusive);
        }

        [Obsolete("Use Random.Range instead")]
        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }
    }
}
