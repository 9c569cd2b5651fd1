using System;
using System.Collections.Generic;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The app's shared services by type: the first <see cref="Get{T}"/> of a type makes its one
    /// instance, later calls return that instance.
    /// </summary>
    public static class AppContext
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>The one instance of service <typeparamref name="T"/>.</summary>
        public static T Get<T>() where T : class, new()
        {
            if (!services.TryGetValue(typeof(T), out object service))
            {
                service = new T();
                services[typeof(T)] = service;
            }
            return (T)service;
        }
    }
}
