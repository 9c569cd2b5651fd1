using System;
using System.Collections.Generic;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// The view controllers of the facade by name (e.g. an IDE's "Code" controller). Nothing in
    /// this assembly registers one, so a lookup finds none.
    /// </summary>
    public static class VeryFacadeViewControllerExtensions
    {
        private static readonly Dictionary<string, object> Controllers = new Dictionary<string, object>();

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
