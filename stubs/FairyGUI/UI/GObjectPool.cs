// Stand-in for FairyGUI's GObjectPool (the UI library is not here): reuses objects made from urls.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A pool of UI objects, one queue per url.</summary>
    public class GObjectPool
    {
        private readonly Dictionary<string, Queue<GObject>> _pool = new Dictionary<string, Queue<GObject>>();

        public GObjectPool(Transform manager)
        {
        }

        public GObjectPool()
        {
        }

        /// <summary>A pooled object of this url, or a new one.</summary>
        public GObject GetObject(string url)
        {
            url = UIPackage.NormalizeURL(url);
            if (url == null)
            {
                return null;
            }

            Queue<GObject> q;
            if (_pool.TryGetValue(url, out q) && q.Count > 0)
            {
                return q.Dequeue();
            }

            GObject obj = UIPackage.CreateObjectFromURL(url);
            if (obj != null)
            {
                obj.poolURL = url;
            }

            return obj;
        }

        public void ReturnObject(GObject obj)
        {
            if (obj == null || obj.poolURL == null)
            {
                return;
            }

            Queue<GObject> q;
            if (!_pool.TryGetValue(obj.poolURL, out q))
            {
                q = new Queue<GObject>();
                _pool[obj.poolURL] = q;
            }

            if (!q.Contains(obj))
            {
                q.Enqueue(obj);
            }
        }

        public void Clear()
        {
            foreach (Queue<GObject> q in _pool.Values)
            {
                foreach (GObject obj in q)
                {
                    obj.Dispose();
                }
            }

            _pool.Clear();
        }
    }
}
