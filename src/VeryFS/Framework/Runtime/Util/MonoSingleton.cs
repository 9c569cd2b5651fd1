using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A behaviour of which there is one: <see cref="Instance"/> finds it, or makes a game object
    /// of its type's name that holds it and survives scene changes.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        /// <summary>The one instance (made on first use).</summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Object.FindObjectOfType<T>();
                }
                if (_instance == null)
                {
                    GameObject holder = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(holder);
                    _instance = holder.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}
