namespace Scripts.Hotfix
{
    /// <summary>A unit of a level in the mistake book's catalogue.</summary>
    public class MistakeUnitInfo
    {
        public int unitId;
        public string unitName;
        /// <summary>The unit's place in its level.</summary>
        public int unitSequence;
        /// <summary>The name to show; empty means <see cref="unitName"/> is shown.</summary>
        public string unitShowName;
    }
}
