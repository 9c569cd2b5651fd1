using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Runs an action while the app waits on it (the waiting state lasts as long as the action).</summary>
    public static class LoadingView
    {
        /// <summary>True while an action started through WaitingAction is running.</summary>
        public static bool IsWaiting { get; private set; }

        public static async FSTask WaitingAction(Func<FSTask> action)
        {
            if (action == null)
            {
                return;
            }
            IsWaiting = true;
            try
            {
                await action();
            }
            finally
            {
                IsWaiting = false;
            }
        }
    }
}
