namespace Scripts.Hotfix
{
    /// <summary>Holds the AI plugin in use (null: none chosen).</summary>
    public class AIModuleProxy
    {
        private AIItemInfo _current;

        /// <summary>The AI plugin in use, or null.</summary>
        public AIItemInfo GetAIItemInfo()
        {
            return _current;
        }
    }
}
