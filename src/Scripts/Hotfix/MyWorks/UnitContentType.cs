namespace Scripts.Hotfix
{
    /// <summary>
    /// Kind of a unit's content, as the works list asks for it by number; the kinds that are not
    /// lessons (projects and contests) get their works grouped by item instead of by unit.
    /// </summary>
    public enum UnitContentType
    {
        HardwareProject = 1,
        SoftProject = 2,
        Contest = 3
    }
}
