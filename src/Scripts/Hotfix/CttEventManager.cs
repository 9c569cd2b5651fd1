using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>Events by number (e.g. 101000: a question's answer is compared), with listeners.</summary>
    public static class CttEventManager
    {
        private static readonly Dictionary<int, Action<object>> Listeners = new Dictionary<int, Action<object>>();

        public static void FireEvent(int eventId, object data)
        {
            if (Listeners.TryGetValue(eventId, out Action<object> listener))
                listener?.Invoke(data);
        }
    }
}
