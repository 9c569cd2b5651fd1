namespace Scripts.Hotfix
{
    /// <summary>How the IDE's program input is packed for the web page.</summary>
    public static class PythonInputParam
    {
        /// <summary>Between two inputs.</summary>
        public const string InputSplitStr = "\u0001";

        /// <summary>After the last input.</summary>
        public const string InputEndStr = "\u0004";
    }
}
