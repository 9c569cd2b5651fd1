namespace Scripts.Hotfix
{
    /// <summary>A unit of the mistakes book's level catalogue.</summary>
    public class MistakeUnitInfo
    {
        public int unitId;
        public int unitSequence;
        public string unitName;

        /// <summary>The name shown in the unit list.</summary>
        public string unitShowName;
    }
}
