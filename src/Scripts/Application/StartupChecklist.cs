using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// Checks that run at every ordinary start, before the automatic sign-in or the login screen
    /// (for example, that a permission was granted or a notice was read). Each check is awaited in
    /// the order it was added; one that fails is logged and the next one runs.
    /// </summary>
    public static class StartupChecklist
    {
        private static readonly List<Func<FSTask>> Items = new List<Func<FSTask>>();

        /// <summary>Runs every check, one after the other.</summary>
        public static async FSTask Check()
        {
            foreach (Func<FSTask> check in Items.ToArray())
            {
                try
                {
                    await check();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
