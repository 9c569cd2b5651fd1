namespace Scripts.Hotfix
{
    /// <summary>A prefab type of the IDE's machine: its name.</summary>
    public class PriFabTypeBean
    {
        public string name = string.Empty;
    }
}
