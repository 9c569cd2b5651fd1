// Stand-in for Unity's UnityEngine.GameObject (the engine is not here): a node of the scene with a
// name, an active flag, a Transform and a list of components found by type.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A scene object: a Transform plus components.</summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        private bool activeSelfFlag = true;
        private Transform ownTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.AttachTo(this);
            components.Add(ownTransform);
            roots.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal List<Component> ComponentList
        {
            get { return components; }
        }

        /// <summary>Every live GameObject in the scene (roots and their descendants).</summary>
        internal static List<GameObject> AllObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
            {
                Collect(root, all);
            }
            return all;
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            if (go.destroyed)
            {
                return;
            }
            all.Add(go);
            foreach (Transform child in go.ownTransform.Children)
            {
                Collect(child.gameObject, all);
            }
        }

        internal static void SetRoot(GameObject go, bool isRoot)
        {
            roots.Remove(go);
            if (isRoot)
            {
                roots.Add(go);
            }
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which keeps a layer in the range 0 to 31 and
        /// refuses other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when a tag that is not
        /// defined in its tag manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene
        {
            // Every object reports the active scene in this stub, unlike Unity, where an object
            // reports the scene it belongs to.
            get { return SceneManager.GetActiveScene(); }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag)
                {
                    return false;
                }
                Transform parent = ownTransform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>Turns the object on or off, calling OnEnable/OnDisable on its behaviours.</summary>
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                NotifyActiveChanged(isActive);
            }
        }

        /// <summary>Tells this object's behaviours and its children's that the hierarchy activity changed.</summary>
        internal void NotifyActiveChanged(bool isActive)
        {
            foreach (Component c in components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    b.HierarchyActiveChanged(isActive);
                }
            }
            foreach (Transform child in ownTransform.Children.ToArray())
            {
                if (child.gameObject.activeSelfFlag)
                {
                    child.gameObject.NotifyActiveChanged(isActive);
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                if (componentType == typeof(RectTransform) && !(ownTransform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return ownTransform;
            }
            // Only RequireComponent is honoured. DisallowMultipleComponent is not checked, so a
            // second copy of such a component is added where Unity refuses it.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.AttachTo(this);
            components.Add(c);
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                b.Attached();
            }
            return c;
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = ownTransform;
            replacement.AttachTo(this);
            replacement.TakeOver(old);
            components[components.IndexOf(old)] = replacement;
            ownTransform = replacement;
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.ownTransform.Children)
            {
                CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// Inactive objects are searched too in this stub, unlike Unity's GetComponentInParent
        /// without includeInactive, which skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            Transform t = ownTransform;
            while (t != null)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
                t = t.parent;
            }
            return default(T);
        }

        /// <summary>Finds an active object by name, or by a path "a/b/c" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') >= 0)
            {
                string trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                string rootName = slash < 0 ? trimmed : trimmed.Substring(0, slash);
                foreach (GameObject root in roots)
                {
                    if (!root.destroyed && root.name == rootName && root.activeInHierarchy)
                    {
                        if (slash < 0)
                        {
                            return root;
                        }
                        Transform t = root.transform.Find(trimmed.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in AllObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal override void OnDestroyedInternal()
        {
            foreach (Transform child in ownTransform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                c.DestroyNow();
            }
            Transform parent = ownTransform.parent;
            if (parent != null)
            {
                parent.RemoveChild(ownTransform);
            }
            roots.Remove(this);
        }

        /// <summary>Copies this object, its components and its children (for Instantiate).</summary>
        internal GameObject CloneHierarchy(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
            copy.layer = layer;
            copy.tag = tag;
            copy.activeSelfFlag = activeSelfFlag;
            if (ownTransform is RectTransform)
            {
                copy.ReplaceTransform(new RectTransform());
            }
            copy.ownTransform.CopyFrom(ownTransform);
            foreach (Component c in components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)c.CloneObject();
                cc.AttachTo(copy);
                copy.components.Add(cc);
                Behaviour b = cc as Behaviour;
                if (b != null)
                {
                    b.ResetLifecycle();
                    b.Attached();
                }
            }
            if (parent != null)
            {
                copy.ownTransform.SetParent(parent, false);
            }
            foreach (Transform child in ownTransform.Children.ToArray())
            {
                child.gameObject.CloneHierarchy(copy.ownTransform);
            }
            return copy;
        }
    }
}
