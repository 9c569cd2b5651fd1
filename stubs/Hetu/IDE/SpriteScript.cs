// Stand-in for the block IDE's script of one sprite (the block IDE is not here): the blocks of the
// sprite, and its script view.
using System.Collections.Generic;
using Hetu.Block;

namespace Hetu.IDE
{
    /// <summary>The blocks of one sprite. Nothing is drawn; UpdateUI counts refreshes.</summary>
    public class SpriteScript
    {

        /// <summary>How many times the script view was refreshed.</summary>
        public int UpdateCount { get; private set; }

        /// <summary>Refreshes the script view (the block palette and scripts).</summary>
        public void UpdateUI()
        {
            UpdateCount++;
        }
    }
}
