// Stand-in for the root element of the block IDE's UI document (the block IDE is not here): it hands
// the command events sent to it to its listeners.
using System;

namespace IDEGUI
{
    /// <summary>The root element of the IDE's UI document: hands command events to its listeners.</summary>
    public class UIRootElement
    {
        /// <summary>Raised with every command event sent to this element.</summary>
        public event Action<ExecuteCommandEvent> CommandReceived;

        /// <summary>Sends <paramref name="evt"/> to this element's listeners.</summary>
        public void SendEvent(ExecuteCommandEvent evt)
        {
            CommandReceived?.Invoke(evt);
        }
    }
}
