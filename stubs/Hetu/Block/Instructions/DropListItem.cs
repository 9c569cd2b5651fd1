// Stand-in for the block IDE's Hetu.Block.Instructions.DropListItem (the block IDE is not here):
// the entries a drop list shows and the values they stand for.
using System;

namespace Hetu.Block.Instructions
{
    /// <summary>Drop list entries: shown names and, for each, the value it stands for.</summary>
    public class DropListItem
    {
        /// <summary>The shown names.</summary>
        public string[] keys;

        /// <summary>The values, one per name (the names themselves when none are given).</summary>
        public string[] values;

        public DropListItem()
        {
            keys = Array.Empty<string>();
            values = keys;
        }

        public DropListItem(string[] keys, string[] values = null)
        {
            this.keys = keys ?? Array.Empty<string>();
            this.values = values ?? this.keys;
        }
    }
}
