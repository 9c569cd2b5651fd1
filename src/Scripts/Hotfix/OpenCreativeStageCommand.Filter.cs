using System;
using System.Collections.Generic;
using Hetu.IDE;

namespace Scripts.Hotfix
{
    public partial class OpenCreativeStageCommand
    {
        /// <summary>
        /// Goes through the storage entries whose file was not found under their hash and hands
        /// each hash to <paramref name="onUpdated"/>, which takes the entry only when a local file
        /// of the recorded size is there (the file was updated since it was first listed).
        /// Entries without a hash are skipped.
        /// </summary>
        private void FilterUpdated(List<ResourceNode> nodes, Action<string> onUpdated)
        {
            if (nodes == null || onUpdated == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                if (node != null && !string.IsNullOrEmpty(node.Hash))
                {
                    onUpdated(node.Hash);
                }
            }
        }
    }
}
