using System.Collections.Generic;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learner's raw code as a book of lines, for sending as JSON.
    /// </summary>
    public class MotionBook
    {
        public List<string> Lines = new List<string>();

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
