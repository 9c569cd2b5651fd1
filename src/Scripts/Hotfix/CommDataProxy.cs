using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>Shared data of the current course.</summary>
    public class CommDataProxy : VeryProxy
    {
        /// <summary>Whether a course is playing now.</summary>
        public bool IsCurrentCancerCourse()
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy<CourseProxy>();
            return courseProxy != null && courseProxy.Player != null;
        }
    }
}
