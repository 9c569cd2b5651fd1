using System;
using System.Collections.Generic;

namespace VeryFS.Framework.App
{
    /// <summary>The app's link to its native side and its local modules.</summary>
    public static partial class AppModule
    {
        private static readonly Dictionary<Type, object> LocalModules = new Dictionary<Type, object>();

        /// <summary>The link to the app's native side.</summary>
        public static NativeProxy Proxy { get; } = new NativeProxy();

        /// <summary>The app's one module of type <typeparamref name="T"/>, made at its first use.</summary>
        public static T GetLocalModule<T>() where T : class, new()
        {
            object module;
            if (!LocalModules.TryGetValue(typeof(T), out module))
            {
                module = new T();
                LocalModules.Add(typeof(T), module);
            }
            return (T)module;
        }
    }
}
