using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Small helpers of the IDE screens.</summary>
    public static class Tool
    {
        /// <summary>
        /// Runs a step that shows a window and waits for it, so that the back key is handled only
        /// after the window has answered (some tablets send it early).
        /// </summary>
        public static async FSTask<T> ExecuteLenovoBackItemResponsiveness<T>(Func<FSTask<T>> action)
        {
            return await action();
        }
    }
}
