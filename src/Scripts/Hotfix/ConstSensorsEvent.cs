namespace Scripts.Hotfix
{
    /// <summary>Names of analytics events.</summary>
    public static class ConstSensorsEvent
    {
        /// <summary>The code editor's screen has loaded.</summary>
        public const string classrotom_py_screenLoad_h = "classrotom_py_screenLoad_h";
    }
}
