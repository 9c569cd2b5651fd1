// Stand-in for PureMVC's PureMVC.Patterns.Proxy.Proxy: a named data holder.
using PureMVC.Interfaces;
using PureMVC.Patterns.Observer;

namespace PureMVC.Patterns.Proxy
{
    public class Proxy : Notifier, IProxy
    {
        public const string NAME = "Proxy";

        private readonly string _proxyName;

        public Proxy(string proxyName = null, object data = null)
        {
            _proxyName = proxyName ?? NAME;
            Data = data;
        }

        public virtual string ProxyName
        {
            get { return _proxyName; }
        }

        public virtual object Data { get; set; }

        public virtual void OnRegister()
        {
        }

        public virtual void OnRemove()
        {
        }
    }
}
