/*
 * Four string constants that name judge clusters; the exact text of each value is the identifier,
 * and the inline comments give each cluster's use.
 */
namespace Scripts.Hotfix
{
    public class OnlineCompileJudgeClusterDef
    {
        public const string JudgeCluster_RalvarixRealTimeJudge = "ralvarixRealTimeJudge"; //算法题判题集群
        public const string JudgeCluster_RalvarixDelayJudge = "ralvarixDelayJudge"; //算法题延时判题集群
        public const string JudgeCluster_StudentRealTimeJudge = "studentRealTimeJudge"; //课程中的判题集群
        public const string JudgeCluster_ContestRealTimeJudge = "contestRealTimeJudge"; //作业比赛中的判题集群
    }
}
