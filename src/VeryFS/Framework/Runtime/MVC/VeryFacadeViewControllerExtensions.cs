using System;
using System.Collections.Generic;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// The view controllers of the facade by name (e.g. an IDE's "Code" controller), registered
    /// by whoever makes them.
    /// </summary>
    public static class VeryFacadeViewControllerExtensions
    {
        private static readonly Dictionary<string, object> Controllers = new Dictionary<string, object>();

        /// <summary>Registers <paramref name="controller"/> under <paramref name="name"/> (replacing any before it).</summary>
        public static void RegisterViewController(this VeryFacade facade, string name, object controller)
        {
            if (name == null)
            {
                return;
            }
            Controllers[name] = controller;
        }

        /// <summary>Removes the view controller registered under <paramref name="name"/>.</summary>
        public static void RemoveViewController(this VeryFacade facade, string name)
        {
            if (name != null)
            {
                Controllers.Remove(name);
            }
        }

        /// <summary>The view controller registered under <paramref name="name"/> if it is a <typeparamref name="T"/>, else null.</summary>
        public static T ViewController<T>(this VeryFacade facade, string name) where T : class
        {
            object controller;
            if (name != null && Controllers.TryGetValue(name, out controller))
            {
                return controller as T;
            }
            return null;
        }
    }
}
