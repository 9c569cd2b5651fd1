// Stand-in for Unity's UnityEngine.Events.UnityEvent (the engine is not here): a list of listeners
// called in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{

    /// <summary>An event with one argument.</summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
            {
                a(arg0);
            }
        }
    }

    /// <summary>An event with three arguments.</summary>
    [Serializable]
    public class UnityEvent<T0, T1, T2>
    {
        private readonly List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();

        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> a in listeners.ToArray())
            {
                a(arg0, arg1, arg2);
            }
        }
    }
}
