using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>Sends app messages that the client side listens to, as notifications.</summary>
    public static class MessageManager
    {
        public static void DispatcherMessage(string name, Dictionary<string, object> args)
        {
            VeryFacade.Instance.SendNotification(name, args);
        }
    }
}
