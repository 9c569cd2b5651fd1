// Stand-in for Unity's UnityEngine.Pool.ListPool (the engine is not here): reuses List<T> instances.
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>A pool of lists: Get an empty list, Release it when done.</summary>
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Get()
        {
            lock (pool)
            {
                return pool.Count > 0 ? pool.Pop() : new List<T>();
            }
        }

        public static void Release(List<T> toRelease)
        {
            if (toRelease == null)
            {
                return;
            }
            toRelease.Clear();
            lock (pool)
            {
                pool.Push(toRelease);
            }
        }
    }
}
