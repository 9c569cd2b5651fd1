using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A plain service locator: services are registered by their interface and resolved by it.
    /// </summary>
    public static class IOC
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        /// <summary>The registered service; throws when none is registered.</summary>
        public static T Resolve<T>() where T : class
        {
            if (Services.TryGetValue(typeof(T), out object service))
            {
                return (T)service;
            }
            throw new InvalidOperationException("No service registered for " + typeof(T).Name);
        }
    }
}
