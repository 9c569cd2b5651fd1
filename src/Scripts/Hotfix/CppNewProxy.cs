using System.Threading;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's proxy: its start-up notification and the load of the page's methods.</summary>
    public class CppNewProxy : VeryProxy
    {
        /// <summary>Sent when the C++ IDE registers, before the app side starts it.</summary>
        public const string CppNewBeforeAppStart = "CppNewBeforeAppStart";

        private CancellationTokenSource _loadMethods;

        /// <summary>Cancels a load of the page's methods still running from an earlier IDE, and completes.</summary>
        public FSTask IsLoadMethodsFinishAsyncCancel()
        {
            if (_loadMethods != null)
            {
                _loadMethods.Cancel();
                _loadMethods.Dispose();
                _loadMethods = null;
            }
            return FSTask.CompletedTask;
        }
    }
}
