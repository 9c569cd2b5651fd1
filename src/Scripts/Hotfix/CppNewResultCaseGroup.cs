/*
 * Holds one group of judged result cases with its group number and score.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 判题结果用例分组
    /// </summary>
    public class CppNewResultCaseGroup
    {
        public int groupNum;
        public float groupScore;
        public List<CppNewResultCases> resultCaseGroup;
    }
}
