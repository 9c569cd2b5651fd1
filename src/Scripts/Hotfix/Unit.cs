namespace Scripts.Hotfix
{
    /// <summary>
    /// One course unit as chosen in a subject: its template, level and unit ids.
    /// </summary>
    public class Unit
    {
        public int TemplateId { get; }

        public int LevelId { get; }

        public int UnitId { get; }

        public Unit(int templateId, int levelId, int unitId)
        {
            TemplateId = templateId;
            LevelId = levelId;
            UnitId = unitId;
        }
    }
}
