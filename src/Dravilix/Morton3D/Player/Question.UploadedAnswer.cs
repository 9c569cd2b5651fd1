namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
        /// <summary>The student's answer to this question, as the JSON text that is uploaded.</summary>
        public string answer;
    }
}
