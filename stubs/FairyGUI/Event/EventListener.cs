// Stand-in for FairyGUI's EventListener (the UI library is not here): the handlers of one event
// type on one dispatcher; Call() fires them, BubbleCall() fires them and then the parents'.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>The list of handlers of one event type on one dispatcher.</summary>
    public class EventListener
    {
        private readonly List<Delegate> _callbacks = new List<Delegate>();
        private readonly List<Delegate> _captures = new List<Delegate>();
        private readonly List<EventCallback1> _internal = new List<EventCallback1>();

        public EventListener(EventDispatcher owner, string type)
        {
            this.owner = owner;
            this.type = type;
        }

        public EventDispatcher owner { get; private set; }

        public string type { get; private set; }

        public bool isEmpty
        {
            get { return _callbacks.Count == 0 && _captures.Count == 0; }
        }

        public bool isDispatching { get; private set; }

        /// <summary>Adds a handler. (The unused optional argument only ranks this below Add(EventCallback0)
        /// for an anonymous "delegate { }" that fits both.)</summary>
        public void Add(EventCallback1 callback, bool unused = false)
        {
            AddDelegate(_callbacks, callback);
        }

        public void Add(EventCallback0 callback)
        {
            AddDelegate(_callbacks, callback);
        }

        public void Remove(EventCallback1 callback)
        {
            _callbacks.Remove(callback);
        }

        public void Remove(EventCallback0 callback)
        {
            _callbacks.Remove(callback);
        }

        /// <summary>Replaces every handler by this one (null clears). (The unused optional argument
        /// only ranks this below Set(EventCallback0) for a "delegate { }" that fits both.)</summary>
        public void Set(EventCallback1 callback, bool unused = false)
        {
            _callbacks.Clear();
            if (callback != null)
            {
                _callbacks.Add(callback);
            }
        }

        /// <summary>Replaces every handler by this one (null clears).</summary>
        public void Set(EventCallback0 callback)
        {
            _callbacks.Clear();
            if (callback != null)
            {
                _callbacks.Add(callback);
            }
        }

        public void Clear()
        {
            _callbacks.Clear();
            _captures.Clear();
        }

        /// <summary>Fires the handlers of this dispatcher only.</summary>
        public bool Call()
        {
            return Call(null);
        }

        /// <summary>Fires the handlers of this dispatcher only, with data.</summary>
        public bool Call(object data)
        {
            return owner.DispatchEvent(type, data);
        }

        /// <summary>Fires the handlers here and then on each parent, until one stops it.</summary>
        public bool BubbleCall()
        {
            return BubbleCall(null);
        }

        public bool BubbleCall(object data)
        {
            return owner.BubbleEvent(type, data);
        }

        internal void AddInternal(EventCallback1 callback)
        {
            if (!_internal.Contains(callback))
            {
                _internal.Add(callback);
            }
        }

        internal void Invoke(EventContext context)
        {
            isDispatching = true;
            try
            {
                foreach (EventCallback1 cb in _internal.ToArray())
                {
                    cb(context);
                }

                foreach (Delegate d in _captures.ToArray())
                {
                    InvokeOne(d, context);
                }

                foreach (Delegate d in _callbacks.ToArray())
                {
                    InvokeOne(d, context);
                }
            }
            finally
            {
                isDispatching = false;
            }
        }

        private static void InvokeOne(Delegate d, EventContext context)
        {
            if (d is EventCallback1 one)
            {
                one(context);
            }
            else if (d is EventCallback0 zero)
            {
                zero();
            }
        }

        private static void AddDelegate(List<Delegate> list, Delegate callback)
        {
            if (callback != null && !list.Contains(callback))
            {
                list.Add(callback);
            }
        }
    }
}
