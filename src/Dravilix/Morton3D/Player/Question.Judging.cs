namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
        /// <summary>Score of the last judged answer (1 full, 0 none).</summary>
        public int Score;

        /// <summary>Reference codes the answer is compared with.</summary>
        public string[] Codes;

        /// <summary>Whether and how the answer is to be shown: 0 no, 1 in a question, 2 in homework.</summary>
        public int IsNeedAnswer;
    }
}
