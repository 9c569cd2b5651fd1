namespace Scripts.Hotfix
{
    /// <summary>
    /// The kinds of Scratch 2D units, as a unit's unitType numbers them: a unit to study
    /// (<see cref="UnitTypeDefine.Normal"/>) and a unit of homework only.
    /// </summary>
    public enum EUnitType
    {
        STUDY = 0,
        HOMEWORK = 1,
    }
}
