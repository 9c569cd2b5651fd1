using PureMVC.Patterns.Proxy;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// A proxy of the app: a named holder of data and the requests that fill it. Registered with
    /// <see cref="VeryFacade"/> and found again by <see cref="ProxyName"/>.
    /// </summary>
    public class VeryProxy : Proxy
    {
        public VeryProxy()
            : base(null, null)
        {
        }

        public VeryProxy(string proxyName, object data = null)
            : base(proxyName, data)
        {
        }

        /// <summary>The name the proxy is registered and retrieved by (its class name by default).</summary>
        public override string ProxyName
        {
            get { return GetType().Name; }
        }

        /// <summary>The app's facade.</summary>
        public new VeryFacade Facade
        {
            get { return VeryFacade.Instance; }
        }

        /// <summary>Queues a notification for the next frame (see <see cref="VeryFacade.SendNotification"/>).</summary>
        public override void SendNotification(string notificationName, object body = null, string type = null)
        {
            VeryFacade.Instance.SendNotification(notificationName, body, type);
        }
    }
}
