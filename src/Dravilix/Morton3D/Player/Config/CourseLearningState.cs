namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>What the course being learned asks of the progress requests.</summary>
    public class CourseLearningState
    {
        /// <summary>Whether the chapter progress should carry the number of gradings (clap info).</summary>
        public bool IsQueryClapInfo { get; set; }
    }
}
