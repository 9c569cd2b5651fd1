namespace Scripts.Hotfix
{
    /// <summary>The AI plugin in use: its id, the user's state for it and where work is submitted.</summary>
    public class AIItemInfo
    {
        public string pluginId;
        public AIItemInfoState state;
        public string submitUrl;
    }
}
