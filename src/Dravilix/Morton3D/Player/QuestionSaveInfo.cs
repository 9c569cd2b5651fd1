namespace Dravilix.Morton3D.Player
{
    /// <summary>What is known of a question's last saved work.</summary>
    public class QuestionSaveInfo
    {
        /// <summary>The hash key of the code as last saved; null when nothing was saved.</summary>
        public string saveHashKey;
    }
}
