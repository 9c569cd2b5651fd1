using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the interactive questions being loaded share: the question bank settings of their
    /// course.
    /// </summary>
    public static class LoadInteractContext
    {
        /// <summary>The question bank settings of the course being loaded.</summary>
        public static IConfig questionBankConfig;
    }
}
