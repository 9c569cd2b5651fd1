using System.Collections.Generic;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy
    {
        private readonly Dictionary<string, object> _courseProperties = new Dictionary<string, object>();

        /// <summary>The line (track) of the current course, as answers carry it; empty when none is known.</summary>
        public string CourseLine = string.Empty;

        public string GetLine()
        {
            return CourseLine;
        }

        public bool ContainsProperty(string key)
        {
            return _courseProperties.ContainsKey(key);
        }

        public object GetProperty(string key)
        {
            return _courseProperties.TryGetValue(key, out object value) ? value : null;
        }
    }
}
