namespace Scripts.Hotfix
{
    /// <summary>The mission text of a recorded answer ([img]/[audio] lines name its media).</summary>
    public class MissionConfigModel
    {
        public string mission;
    }
}
