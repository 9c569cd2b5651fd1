namespace Scripts.Hotfix.Proxies
{
    /// <summary>The name the course proxy is registered and retrieved by.</summary>
    public partial class CourseProxy
    {

        /// <summary>The name the callers retrieve this proxy by: PureMVC's inherited Proxy.NAME ("Proxy") would find nothing.</summary>
        public new const string NAME = Name;
    }
}
