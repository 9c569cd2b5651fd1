using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>One shared instance per type, made on first use, for holders that are not proxies.</summary>
    public static class FacadeExtension
    {
        private static readonly Dictionary<Type, object> Singletons = new Dictionary<Type, object>();

        /// <summary>The one <typeparamref name="T"/>, made on first call.</summary>
        public static T RetrieveSingleton<T>() where T : class, new()
        {
            lock (Singletons)
            {
                object instance;
                if (!Singletons.TryGetValue(typeof(T), out instance))
                {
                    instance = new T();
                    Singletons[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }
}
