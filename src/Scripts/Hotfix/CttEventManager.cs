using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>Events by number (e.g. 101000: a question's answer is compared), with listeners.</summary>
    public static class CttEventManager
    {
        private static readonly Dictionary<int, Action<object>> Listeners = new Dictionary<int, Action<object>>();

        /// <summary>Calls <paramref name="listener"/> with the data of every later <paramref name="eventId"/>.</summary>
        public static void AddListener(int eventId, Action<object> listener)
        {
            Listeners.TryGetValue(eventId, out Action<object> listeners);
            Listeners[eventId] = listeners + listener;
        }

        public static void RemoveListener(int eventId, Action<object> listener)
        {
            if (Listeners.TryGetValue(eventId, out Action<object> listeners))
                Listeners[eventId] = listeners - listener;
        }

        public static void FireEvent(int eventId, object data)
        {
            if (Listeners.TryGetValue(eventId, out Action<object> listener))
                listener?.Invoke(data);
        }
    }
}
