using System;
using UnityEngine;

namespace VeryFS.Utilities
{
    /// <summary>
    /// One shared instance of <typeparamref name="T"/>, made on first use with its parameterless
    /// constructor (public or not); an engine component is instead added to a new game object of
    /// its name that survives scene loads.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly object Gate = new object();
        private static T _instance;

        protected Singleton()
        {
        }

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (Gate)
                    {
                        if (_instance == null)
                        {
                            _instance = Create();
                        }
                    }
                }
                return _instance;
            }
        }

        private static T Create()
        {
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                var holder = new GameObject(typeof(T).Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                return (T)(object)holder.AddComponent(typeof(T));
            }
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
