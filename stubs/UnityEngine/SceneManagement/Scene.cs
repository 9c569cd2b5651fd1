// Stand-in for Unity's UnityEngine.SceneManagement.Scene (the engine is not here): a handle to a
// loaded scene, known by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded (or missing) scene.</summary>
    public struct Scene : IEquatable<Scene>
    {
        private readonly int handleValue;

        internal Scene(int handle)
        {
            handleValue = handle;
        }

        public int handle
        {
            get { return handleValue; }
        }

        public string name
        {
            get { return SceneManager.NameOf(handleValue); }
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(handleValue); }
        }

        public bool IsValid()
        {
            return handleValue != 0;
        }

        /// <summary>The root objects: the stand-in keeps one scene tree, so these are all roots.</summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.AllObjects())
            {
                if (go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }
        public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }
        public bool Equals(Scene other) { return handleValue == other.handleValue; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return handleValue; }
    }
}
