using System;
using System.Collections.Generic;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A cached, reference-counted loader: one per (type, url). Holders take it with each start
    /// and give it back with <see cref="Release"/>; loaders nobody holds are freed by
    /// <see cref="ReleaseNow"/>.
    /// </summary>
    public abstract class AbstractResourceLoader
    {
        /// <summary>Called when a load ends: whether it worked and what it gives (per loader type).</summary>
        public delegate void FinishCallback(bool isOk, object resultObject);

        private static readonly Dictionary<Type, Dictionary<string, AbstractResourceLoader>> Caches = new Dictionary<Type, Dictionary<string, AbstractResourceLoader>>();

        private int _refCount;

        protected AbstractResourceLoader(string url)
        {
            this.url = url;
        }

        /// <summary>The address loaded.</summary>
        public string url { get; }

        public bool isCompleted { get; protected set; }

        public bool isSuccess { get; protected set; }

        /// <summary>Why the load failed (null if it worked).</summary>
        public string error { get; protected set; }

        /// <summary>The cached loaders of one loader type, by url.</summary>
        public static Dictionary<string, AbstractResourceLoader> GetTypeDict(Type type)
        {
            Dictionary<string, AbstractResourceLoader> dict;
            if (!Caches.TryGetValue(type, out dict))
            {
                dict = new Dictionary<string, AbstractResourceLoader>();
                Caches[type] = dict;
            }
            return dict;
        }

        /// <summary>Frees every cached loader that nobody holds.</summary>
        public static void ReleaseNow()
        {
            foreach (Dictionary<string, AbstractResourceLoader> dict in Caches.Values)
            {
                List<string> free = new List<string>();
                foreach (KeyValuePair<string, AbstractResourceLoader> pair in dict)
                {
                    if (pair.Value._refCount <= 0 && pair.Value.isCompleted)
                    {
                        free.Add(pair.Key);
                    }
                }
                foreach (string key in free)
                {
                    dict[key].DoDispose();
                    dict.Remove(key);
                }
            }
        }

        /// <summary>Sets how many holders have it.</summary>
        public void SetRefCount(int count)
        {
            _refCount = count;
        }

        /// <summary>A holder takes it.</summary>
        protected void Retain()
        {
            _refCount++;
        }

        /// <summary>A holder gives it back; it is freed by the next <see cref="ReleaseNow"/> once nobody holds it.</summary>
        public virtual void Release()
        {
            if (_refCount > 0)
            {
                _refCount--;
            }
        }

        /// <summary>Frees what the load gave.</summary>
        protected virtual void DoDispose()
        {
        }
    }
}
