namespace Scripts.Hotfix
{
    /// <summary>
    /// Pages of the Python screen's "isTeacherMode" controller: the pupil's layout is the first.
    /// </summary>
    public enum PythonMortonUserType
    {
        /// <summary>A pupil (not teacher mode).</summary>
        STUDENT = 0,
        /// <summary>A teacher.</summary>
        TEACHER = 1,
    }
}
