using LitJson;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Running counts and flags for a class exam.
    /// </summary>
    public class ScratchExamStat
    {
        public int wrongNum;
        public int rightNum;
        public int score;
        public bool finished;
        public bool shownResult;
    }

}
