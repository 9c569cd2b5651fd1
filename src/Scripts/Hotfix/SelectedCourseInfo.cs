using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A selected course: its id and the hardware it uses on each platform.</summary>
    public class SelectedCourseInfo
    {
        /// <summary>The hardware code (see <see cref="Const.HardwareType"/>) by platform type.</summary>
        public Dictionary<int, string> hardwareCodes = new Dictionary<int, string>();

        /// <summary>The course's hardware code on a platform (empty when it uses none there).</summary>
        public string HardwareCode(int platformType)
        {
            string code;
            return hardwareCodes.TryGetValue(platformType, out code) ? code : string.Empty;
        }
    }
}
