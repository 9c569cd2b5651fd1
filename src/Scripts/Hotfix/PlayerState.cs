using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Named values of the learner's state in the running course (e.g. "CurrentNodeId", quest
    /// variables by their full names).
    /// </summary>
    public class PlayerState
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The value named <paramref name="name"/>, or the type's default when it is unset or of another type.</summary>
        public T GetValue<T>(string name)
        {
            object value;
            if (name != null && _values.TryGetValue(name, out value) && value is T typed)
            {
                return typed;
            }
            return default(T);
        }

        /// <summary>Sets the value named <paramref name="name"/>.</summary>
        public void SetValue<T>(string name, T value)
        {
            _values[name] = value;
        }
    }
}
