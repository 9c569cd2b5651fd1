namespace Scripts.Hotfix
{
    /// <summary>One course node of a chapter.</summary>
    public class MortonUnitNode
    {
        public int nodeId;
    }
}
