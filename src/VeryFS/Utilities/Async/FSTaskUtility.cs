using System;

namespace VeryFS.Utilities.Async
{
    /// <summary>Helpers around <see cref="FSTask"/>.</summary>
    public static class FSTaskUtility
    {
        /// <summary>Completes on the first frame on which the condition holds.</summary>
        public static FSTask WaitUntil(Func<bool> condition)
        {
            return FSTask.WaitUntil(condition);
        }
    }
}
