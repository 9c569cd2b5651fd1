using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The open popups that are kept by their type (one of each type at a time).
    /// </summary>
    public static class UIEntity
    {
        private static readonly Dictionary<Type, object> Open = new Dictionary<Type, object>();

        /// <summary>Whether a <typeparamref name="T"/> is open.</summary>
        public static bool Exists<T>() where T : class
        {
            return Open.ContainsKey(typeof(T));
        }

        /// <summary>The open <typeparamref name="T"/>; null when none is.</summary>
        public static T Get<T>() where T : class
        {
            return Open.TryGetValue(typeof(T), out var entity) ? (T)entity : null;
        }

        /// <summary>Records <paramref name="entity"/> as the open one of its type.</summary>
        public static void Add(object entity)
        {
            Open[entity.GetType()] = entity;
        }

        /// <summary>Forgets <paramref name="entity"/> if it is the open one of its type.</summary>
        public static void Remove(object entity)
        {
            if (Open.TryGetValue(entity.GetType(), out var open) && ReferenceEquals(open, entity))
            {
                Open.Remove(entity.GetType());
            }
        }
    }
}
