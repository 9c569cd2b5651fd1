namespace Dravilix.Morton3D.Player
{
    public partial class Question
    {
        /// <summary>The question's last saved work (its code's hash key); null until loaded.</summary>
        public QuestionSaveInfo SaveInfo { get; set; }
    }
}
