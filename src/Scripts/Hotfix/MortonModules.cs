using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The course player's services by interface: <see cref="Resolve{T}"/> hands out what was
    /// registered for T. <see cref="IAeromics"/> is registered from the start.
    /// </summary>
    public class MortonModules
    {
        private static MortonModules _instance;

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static MortonModules Instance
        {
            get { return _instance ?? (_instance = new MortonModules()); }
        }

        private MortonModules()
        {
            Register<IAeromics>(new Aeromics());
        }

        /// <summary>Makes <paramref name="service"/> the one handed out for T.</summary>
        public void Register<T>(T service) where T : class
        {
            _services[typeof(T)] = service;
        }

        /// <summary>The service registered for T, or null.</summary>
        public T Resolve<T>() where T : class
        {
            return _services.TryGetValue(typeof(T), out var service) ? (T)service : null;
        }
    }
}
