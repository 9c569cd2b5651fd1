// Stand-in for the block IDE's platform service (the block IDE is not here): the app's answers to
// the IDE's requests.
using System;

namespace IDEGUI
{
    /// <summary>What the IDE asks of the app it runs in.</summary>
    public class IDEPlatformService
    {
        /// <summary>Called when the IDE is rebuilt from its project (redo).</summary>
        public Action onRedoIDE;

        /// <summary>Tells the app that the IDE is being rebuilt.</summary>
        public void RedoIDE()
        {
            onRedoIDE?.Invoke();
        }
    }
}
