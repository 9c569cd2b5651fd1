/*
 * Keeps a list of child models addressed by runtime type. Set replaces all children of a type with
 * one instance, while Get and GetList look children up by type. ExistAnyNetwork reports whether
 * any filled child is a network model. Subclasses steer that check by overriding isNetwork and
 * isFilled, which both default to true.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class Model
    {
        /// <summary>
        /// Insertion order is kept, so Get and GetList return matches in the order they were added.
        /// </summary>
        private List<Model> children = new List<Model>();

        public int numChildren => children.Count;

        public virtual bool isNetwork => true;

        public virtual bool isFilled => true;

        public bool ExistAny()
        {
            return children.Count > 0;
        }

        public bool ExistAnyNetwork()
        {
            if (children == null)
            {
                return false;
            }

            for (int i = 0; i < children.Count; i++)
            {
                Model child = children[i];
                // Null and unfilled children are skipped, so a parent holding only local models
                // (isNetwork false) or unfilled ones reports false.
                if (child == null || !child.isFilled)
                {
                    continue;
                }

                if (child.isNetwork)
                {
                    return true;
                }
            }

            return false;
        }

        public void Remove<T>() where T : Model
        {
            // Matches with "is", so removing a base type also removes every child of a derived
            // type.
            children.RemoveAll(x => x is T);
        }

        /// <summary>
        /// A null argument leaves children untouched instead of clearing that type.
        /// </summary>
        public void Set<T>(T model) where T : Model
        {
            if (model == null)
            {
                return;
            }

            Remove<T>();
            Add(model);
        }

        public T Get<T>() where T : Model
        {
            // Returns the first child of type T, or null when none matches.
            return children.Find(x => x is T) as T;
        }

        public T[] GetList<T>() where T : Model
        {
            List<T> list = new List<T>();
            for (int i = 0; i < children.Count; i++)
            {
                T model = children[i] as T;
                if (model != null)
                {
                    list.Add(model);
                }
            }

            return list.ToArray();
        }

        public T GetAt<T>(int index) where T : Model
        {
            if (index < 0 || index >= children.Count)
            {
                return null;
            }

            // An index in range whose child is not a T also returns null.
            return children[index] as T;
        }

        public void Add(Model model)
        {
            // Adding an instance that is already present is ignored.
            if (children.Contains(model))
            {
                return;
            }

            children.Add(model);
        }

        public void Clear()
        {
            children.Clear();
        }
    }
}
