// Stand-in for the Spine runtime's Spine.ExposedList (the library is not here): a list whose
// backing array is open to the caller, as Spine hands out its data.
using System;

namespace Spine
{
    /// <summary>A growable list that exposes its backing array as <see cref="Items"/>.</summary>
    public class ExposedList<T>
    {
        /// <summary>The backing array; only the first <see cref="Count"/> entries are used.</summary>
        public T[] Items = new T[0];

        /// <summary>How many entries are used.</summary>
        public int Count;

        /// <summary>Adds an entry at the end.</summary>
        public void Add(T item)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Math.Max(4, Items.Length * 2));
            }
            Items[Count++] = item;
        }
    }
}
