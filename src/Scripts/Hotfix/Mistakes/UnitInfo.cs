namespace Scripts.Hotfix
{
    /// <summary>A unit (lesson) in the mistakes book's catalogue, under its level.</summary>
    public class UnitInfo
    {
        /// <summary>The unit id in the subject catalogue (same as unitId there).</summary>
        public int id;
        public string name;
        /// <summary>The level the unit is under.</summary>
        public int parentId;
        public int unitId;
        public string unitName;
        /// <summary>Name shown instead of unitName when set.</summary>
        public string unitShowName;
        public int unitSequence;
        public int subjectId;
        public int templateId;
        public int levelId;
        public int levelSequence;
    }
}
