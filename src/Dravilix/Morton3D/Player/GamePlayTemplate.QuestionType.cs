namespace Dravilix.Morton3D.Player
{
    public abstract partial class GamePlayTemplate
    {
        /// <summary>The kind of question this template plays (e.g. "base_code").</summary>
        public string question_type;
    }
}
