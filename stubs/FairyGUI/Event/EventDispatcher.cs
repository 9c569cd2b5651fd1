// Stand-in for FairyGUI's EventDispatcher (the UI library is not here): named events with
// listeners, fired directly, bubbled to the parents or broadcast to the descendants.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>Something that owns event listeners by type name.</summary>
    public class EventDispatcher
    {
        private Dictionary<string, EventListener> _listeners;

        /// <summary>Any data the caller keeps on the object.</summary>
        public object data;

        /// <summary>The dispatcher that a bubbling event goes on to (the parent), or null.</summary>
        internal virtual EventDispatcher bubbleParent
        {
            get { return null; }
        }

        /// <summary>The dispatchers that a broadcast event goes on to (the children).</summary>
        internal virtual IEnumerable<EventDispatcher> broadcastChildren
        {
            get { yield break; }
        }

        /// <summary>The dispatcher whose listeners this one uses (itself; a UI object's display node
        /// uses its owner's, so both see the same events).</summary>
        internal virtual EventDispatcher listenerHost
        {
            get { return this; }
        }

        /// <summary>The listener of this event type, made on first use.</summary>
        protected EventListener GetListener(string type)
        {
            EventDispatcher host = listenerHost;
            if (host != this)
            {
                return host.GetListener(type);
            }

            if (_listeners == null)
            {
                _listeners = new Dictionary<string, EventListener>();
            }

            EventListener listener;
            if (!_listeners.TryGetValue(type, out listener))
            {
                listener = new EventListener(this, type);
                _listeners[type] = listener;
            }

            return listener;
        }

        internal EventListener GetEventListener(string type)
        {
            return GetListener(type);
        }

        public void RemoveEventListeners()
        {
            EventDispatcher host = listenerHost;
            if (host != this)
            {
                host.RemoveEventListeners();
                return;
            }

            if (_listeners != null)
            {
                foreach (EventListener l in _listeners.Values)
                {
                    l.Clear();
                }
            }
        }

        public bool DispatchEvent(string strType)
        {
            return DispatchEvent(strType, null, null);
        }

        public bool DispatchEvent(string strType, object data)
        {
            return DispatchEvent(strType, data, null);
        }

        /// <summary>Fires the listeners of this type here; true if a handler prevented the default.</summary>
        public bool DispatchEvent(string strType, object data, object initiator)
        {
            EventContext context = NewContext(strType, data, initiator ?? this);
            Fire(context);
            return context._defaultPrevented;
        }

        public bool BubbleEvent(string strType, object data)
        {
            EventContext context = NewContext(strType, data, this);
            EventDispatcher node = this;
            while (node != null && !context._stopsPropagation)
            {
                node.Fire(context);
                node = node.bubbleParent;
            }

            return context._defaultPrevented;
        }

        private static EventContext NewContext(string type, object data, object initiator)
        {
            EventContext context = new EventContext();
            context.type = type;
            context.data = data;
            context.initiator = initiator;
            context.inputEvent = Stage.inst.lastInput;
            return context;
        }

        private void Fire(EventContext context)
        {
            EventDispatcher host = listenerHost;
            if (host != this)
            {
                host.Fire(context);
                return;
            }

            EventListener listener;
            if (_listeners == null || !_listeners.TryGetValue(context.type, out listener))
            {
                return;
            }

            EventDispatcher oldSender = context.sender;
            context.sender = this;
            listener.Invoke(context);
            context.sender = oldSender ?? this;
        }
    }
}
