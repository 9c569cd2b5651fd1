using Scripts.Hotfix;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One OJ test case; the type and sampleType numbers follow the meanings given on each field.
    /// </summary>
    public class CppOjSample
    {
        /// <summary>
        /// 编程ID
        /// </summary>
        public int problemId { get; set; }
        /// <summary>
        /// 输入
        /// </summary>
        public string input { get; set; }
        /// <summary>
        /// 输出
        /// </summary>
        public string output { get; set; }
        /// <summary>
        /// 输入URL
        /// </summary>
        public string inurl { get; set; }
        /// <summary>
        /// 输出URL
        /// </summary>
        public string outurl { get; set; }
        /// <summary>
        /// 1,判题数据，2，样例数据 ；3，学生输入数据
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 样例题类型 0，预选样例默认每传；1，是隐藏样例；2，是扩展样例，3，本地样例数据
        /// </summary>
        public int sampleType { get; set; }
    }
}
