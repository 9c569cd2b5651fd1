using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Look-ups over a transform's whole subtree.</summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// The first transform named <paramref name="name"/> below <paramref name="parent"/>, at any
        /// depth (a child before its children, breadth first), or null.
        /// </summary>
        public static Transform FindRecursive(this Transform parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            var queue = new System.Collections.Generic.Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                for (int i = 0; i < current.childCount; i++)
                {
                    Transform child = current.GetChild(i);
                    if (child.name == name)
                    {
                        return child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>Puts <paramref name="transform"/> back at its parent's origin: no offset, no rotation, scale 1.</summary>
        public static void Reset(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }
}
