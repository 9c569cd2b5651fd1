namespace Scripts.Hotfix
{
    /// <summary>
    /// Subject kinds the works requests filter on. AC is the subject whose soft-project and
    /// contest units the Python filter hides, the Python subject (<see cref="SubjectsDefine.PYTHON"/>).
    /// </summary>
    public enum eSubjectType
    {
        AC = SubjectsDefine.PYTHON,
    }

    /// <summary>Unit show types a works request can keep; Normal is a unit's plain show type (0).</summary>
    public enum eFilterUnitShowType
    {
        Normal = 0,
    }
}
