namespace Scripts.Hotfix
{
    /// <summary>
    /// Pages of the Python screen's "pythonMode" controller. Only the member used is here; its
    /// number is the natural order (the first page, the plain code view).
    /// </summary>
    public enum PythonMortonBtnSwitchType
    {
        /// <summary>The plain code page.</summary>
        COMMON = 0,
    }
}
