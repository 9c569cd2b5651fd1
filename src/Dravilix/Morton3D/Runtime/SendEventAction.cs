/*
 * Leaf node that dispatches one event, with a fixed type and fixed data, on the given dispatcher
 * each time it runs. It passes itself as the sender and succeeds in the same tick.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class SendEventAction : ActionNode
    {
        private readonly EventDispatcher _dispatcher;
        private readonly object _data;
        private readonly string _eventType;

        public SendEventAction(EventDispatcher dispatcher, string eventType, object data)
        {
            _dispatcher = dispatcher;
            _data = data;
            _eventType = eventType;
            name = "SendEvent " + eventType;
        }

        protected override BTNodeStatus OnExecute()
        {
            _dispatcher.DispatchEvent(_eventType, this, _data);
            return BTNodeStatus.Success;
        }
    }
}
