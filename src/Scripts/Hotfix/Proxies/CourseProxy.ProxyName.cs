namespace Scripts.Hotfix.Proxies
{
    /// <summary>The selected course and its class-track state, as the C++ IDE reads them.</summary>
    public partial class CourseProxy
    {

        /// <summary>The name the callers retrieve this proxy by: PureMVC's inherited Proxy.NAME ("Proxy") would find nothing.</summary>
        public new const string NAME = Name;
    }
}
