/*
 * Numbers each unit type with writable static ints rather than constants. The values skip 1, 2 and
 * 5.
 */
namespace Scripts.Hotfix
{
    public static class UnitTypeDefine
    {
        public static int Normal = 0; // 普通课（用于存储上课记录用）
        public static int Parent = 3;// 家长会（用于存储上课记录用）             
        public static int CePing = 4; // 测评课（用于存储上课记录用）
        public static int ExamPaper = 6;//试卷（用于存储上课记录用）
        public static int Assessment = 7; // 测评课

    }
}
