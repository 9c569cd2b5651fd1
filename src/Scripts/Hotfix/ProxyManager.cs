using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>The app's proxies by name, registered on first use where they can be made here.</summary>
    public static class ProxyManager
    {
        public static AppProxy AppProxy
        {
            get { return AppProxy.Instance; }
        }

        public static AIDogProxy AIDogProxy
        {
            get { return AIDogProxy.Instance; }
        }

        public static CommDataProxy CommDataProxy
        {
            get
            {
                var proxy = VeryFacade.Instance.RetrieveProxy<CommDataProxy>();
                if (proxy == null)
                {
                    proxy = new CommDataProxy();
                    VeryFacade.Instance.RegisterProxy(proxy);
                }
                return proxy;
            }
        }
    }
}
