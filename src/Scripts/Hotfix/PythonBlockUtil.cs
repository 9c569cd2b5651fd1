using System;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for the block data of the Python IDE.</summary>
    public static class PythonBlockUtil
    {
        /// <summary>
        /// Asks <paramref name="getBlocks"/> for the IDE's block data and gives its MD5 hash (hex,
        /// lower case); empty when there is no bridge.
        /// </summary>
        public static async FSTask<string> GetBlocksMd5Hash(Func<FSTask<string>> getBlocks)
        {
            if (getBlocks == null)
            {
                return string.Empty;
            }
            string blocks = await getBlocks();
            return UtilityHelper.GetMD5(blocks);
        }
    }
}
