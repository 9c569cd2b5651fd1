using System.Collections.Generic;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// Helpers of the robot-led (recorded) classes.
    /// </summary>
    public static class RobotClassProxy
    {
        /// <summary>
        /// The extra headers of a course request: whether the course is taken offline. The common
        /// headers (user, token) are added by HttpRequest itself.
        /// </summary>
        public static Dictionary<string, string> GetCourseReqHeader(bool isOffline = false)
        {
            return new Dictionary<string, string>
            {
                { "offline", isOffline ? "1" : "0" }
            };
        }
    }
}
