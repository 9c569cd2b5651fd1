namespace Scripts.Hotfix
{
    /// <summary>
    /// How the code of an OJ question is being opened: not yet known, the question's first load,
    /// or the first load of its task after a draft was found.
    /// </summary>
    public enum PythonEditType
    {
        None,
        OJ_FirstLoad,
        OJ_TaskFirstLoad,
    }
}
