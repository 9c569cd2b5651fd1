using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The lobby's state events: others wait on <see cref="LoadingEnd"/> (raised when entering
    /// the lobby has finished, well or not) through the command kept by
    /// <see cref="VeryFS.Framework.Runtime.MVC.VeryFacade.GetController{T}"/>.
    /// </summary>
    public partial class EnterLobbyCommand
    {
        /// <summary>The mediator of the lobby (home) screen; while it exists the lobby is loaded.</summary>
        public static string NAME
        {
            get { return GlobalDefine.UseUniversal ? "HomepageMediator" : "MainMediator"; }
        }

        /// <summary>Raised once entering the lobby has finished (the waiting popup is closed).</summary>
        public const string LoadingEnd = "LoadingEnd";

        private static readonly Dictionary<string, Action> unityActionEvents = new Dictionary<string, Action>();
        private static readonly HashSet<string> raisedEvents = new HashSet<string>();

        /// <summary>
        /// Adds a handler of a lobby event. An event that was already raised (the lobby is
        /// loaded) calls the handler at once, so a late waiter is not left waiting.
        /// </summary>
        public void AddUnityActionEvent(string eventName, Action handler)
        {
            if (string.IsNullOrEmpty(eventName) || handler == null)
            {
                return;
            }
            Action handlers;
            unityActionEvents.TryGetValue(eventName, out handlers);
            unityActionEvents[eventName] = handlers + handler;
            if (raisedEvents.Contains(eventName))
            {
                handler();
            }
        }

        /// <summary>Removes a handler added by <see cref="AddUnityActionEvent"/>.</summary>
        public void RemoveUnityActionEvent(string eventName, Action handler)
        {
            Action handlers;
            if (eventName != null && handler != null && unityActionEvents.TryGetValue(eventName, out handlers))
            {
                handlers -= handler;
                if (handlers == null)
                {
                    unityActionEvents.Remove(eventName);
                }
                else
                {
                    unityActionEvents[eventName] = handlers;
                }
            }
        }

        /// <summary>Calls every handler of a lobby event and remembers that it was raised.</summary>
        private static void RaiseUnityActionEvent(string eventName)
        {
            raisedEvents.Add(eventName);
            Action handlers;
            if (unityActionEvents.TryGetValue(eventName, out handlers))
            {
                handlers?.Invoke();
            }
        }
    }
}
