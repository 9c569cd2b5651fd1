using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The IDE's shared services by type: each made on first use and kept.</summary>
    public class IdeWorld
    {
        public static readonly IdeWorld Instance = new IdeWorld();

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public T Get<T>() where T : class, new()
        {
            if (!_services.TryGetValue(typeof(T), out object service))
            {
                service = new T();
                _services[typeof(T)] = service;
            }
            return (T)service;
        }
    }
}
