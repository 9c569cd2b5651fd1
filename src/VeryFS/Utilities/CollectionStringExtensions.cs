using System.Collections.Generic;
using System.Text;

namespace VeryFS.Utilities
{
    /// <summary>
    /// Writes collections out as text for the logs.
    /// </summary>
    public static class CollectionStringExtensions
    {
        /// <summary>
        /// The items' own text, comma-separated in brackets, e.g. "[1, 2, 3]"; "null" for a null
        /// collection or item.
        /// </summary>
        public static string ConvertToString<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return "null";
            }
            var builder = new StringBuilder("[");
            bool first = true;
            foreach (T item in items)
            {
                if (!first)
                {
                    builder.Append(", ");
                }
                builder.Append(item == null ? "null" : item.ToString());
                first = false;
            }
            return builder.Append(']').ToString();
        }
    }
}
