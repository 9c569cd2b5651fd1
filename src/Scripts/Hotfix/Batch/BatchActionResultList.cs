using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The answers of a batch, one for each action in order.</summary>
    public class BatchActionResultList : List<BatchActionResult>
    {
        /// <summary>The answer at <paramref name="index"/>, null when there is none.</summary>
        public BatchActionResult TryGet(int index)
        {
            return index >= 0 && index < Count ? this[index] : null;
        }
    }
}
