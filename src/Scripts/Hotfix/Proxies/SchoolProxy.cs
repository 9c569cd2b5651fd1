using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The school and class (ErKe) that the current lesson was entered from; 0 when the lesson
    /// did not come from a school class.
    /// </summary>
    public class SchoolProxy : VeryProxy
    {
        public const string Name = "SchoolProxy";

        public override string ProxyName { get; } = Name;

        /// <summary>The registered proxy, registered here the first time it is asked for.</summary>
        public static SchoolProxy Instance
        {
            get
            {
                var proxy = VeryFacade.Instance.RetrieveProxy(Name) as SchoolProxy;
                if (proxy == null)
                {
                    proxy = new SchoolProxy();
                    VeryFacade.Instance.RegisterProxy(proxy);
                }
                return proxy;
            }
        }

        /// <summary>The school id of the current class.</summary>
        public int CurClassSchoolId { get; set; }

        /// <summary>The id of the current (ErKe) class.</summary>
        public int CurClassErKeID { get; set; }
    }
}
