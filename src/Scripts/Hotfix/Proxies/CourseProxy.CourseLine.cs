using System.Collections.Generic;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy
    {

        /// <summary>The line (track) of the current course, as answers carry it; empty when none is known.</summary>
        public string CourseLine = string.Empty;

        public string GetLine()
        {
            return CourseLine;
        }
    }
}
