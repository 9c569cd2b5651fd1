// Stand-in for the block IDE's Hetu.Block.Instructions.DropListItem (the block IDE is not here):
// the entries a drop list shows and the values they stand for.
using System;

namespace Hetu.Block.Instructions
{
    /// <summary>Drop list entries: shown names and, for each, the value it stands for.</summary>
    public class DropListItem
    {
        /// <summary>The shown names.</summary>
        public readonly string[] names;

        /// <summary>The values, one per name (the names themselves when none are given).</summary>
        public readonly string[] values;

        public DropListItem(string[] names, string[] values = null)
        {
            this.names = names ?? Array.Empty<string>();
            this.values = values ?? this.names;
        }

        /// <summary>The value shown as <paramref name="name"/>, or null.</summary>
        public string GetValue(string name)
        {
            int i = Array.IndexOf(names, name);
            return i >= 0 && i < values.Length ? values[i] : null;
        }
    }
}
