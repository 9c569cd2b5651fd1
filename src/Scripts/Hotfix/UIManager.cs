/*
 * Keeps one lazily created instance per requested type in a shared singleton: the first
 * GetUIComponentFromCache call for a type constructs it, and later calls return that same object.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The UI components kept for reuse, one per type.</summary>
    public class UIManager
    {
        public static readonly UIManager Instance = new UIManager();

        private readonly Dictionary<Type, object> _cache = new Dictionary<Type, object>();

        public T GetUIComponentFromCache<T>() where T : class, new()
        {
            if (!_cache.TryGetValue(typeof(T), out object component))
            {
                component = new T();
                _cache[typeof(T)] = component;
            }
            return (T)component;
        }
    }
}
