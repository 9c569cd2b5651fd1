/*
 * Plain data holder with identifying numbers, a mistake total, a last-modified time and a list of
 * exam data. The list starts empty, so it is never null after construction.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    // 课后错题状态.
    public class QuestMistakeContext
    {
        public int templateId;

        public int levelSeq;

        public int unitSeq;

        public int subjectId;

        public int categoryId;

        // 错题本题目总数.
        public int totalMistakeCount;

        // 最后一次做题的时间.
        public long latestModifyTime;

        // 练习的练习题列表（仅包含错题本部分题目）.
        public List<UserMistakeExamData> examDatas = new List<UserMistakeExamData>();
    }
}
