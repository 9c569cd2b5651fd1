namespace Scripts.Hotfix
{
    /// <summary>
    /// Subjects by role, valued with their subject ids (see SubjectsDefine).
    /// </summary>
    public enum SubjectIdDefine
    {
        /// <summary>The controller (Python) subject, whose units are hardware or soft Python
        /// projects.</summary>
        Controller = SubjectsDefine.PYTHON,
    }
}
