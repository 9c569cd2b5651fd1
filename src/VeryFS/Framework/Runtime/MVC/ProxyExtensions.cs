using PureMVC.Interfaces;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>Helpers on the proxies that the facade hands out.</summary>
    public static class ProxyExtensions
    {
        /// <summary>The proxy as <typeparamref name="T"/>, or null when it is another kind.</summary>
        public static T As<T>(this IProxy proxy) where T : class
        {
            return proxy as T;
        }
    }
}
