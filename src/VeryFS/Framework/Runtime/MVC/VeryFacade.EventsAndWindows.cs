using System;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime.MVC
{
    public partial class VeryFacade
    {
        /// <summary>
        /// Sends the event <paramref name="eventName"/> to the views named by
        /// <paramref name="target"/> (the notification's type; "all" or null for every listener).
        /// </summary>
        public FSTask SendEvent(string eventName, object body = null, string target = null)
        {
            SendNotification(eventName, body, target);
            return FSTask.CompletedTask;
        }

        /// <summary>Shows the popup that <typeparamref name="T"/> names; the handle tells when it has gone.</summary>
        public T ShowWindow<T>(params object[] args) where T : WindowHandle, new()
        {
            T handle = new T();
            handle.Open(this, args);
            return handle;
        }
    }
}
