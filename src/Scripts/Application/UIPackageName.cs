namespace Scripts.Application
{
    /// <summary>
    /// Names of the UI packages loaded at start-up; a view named "Resource.Package" lives in the
    /// package of that name.
    /// </summary>
    public static class UIPackageName
    {
        public const string Debug = "Debug";
        public const string Main = "Main";
        public const string Emoji = "Emoji";
        public const string PythonIDE = "PythonIDE";
        public const string QuickInput = "QuickInput";
        /// <summary>Loading screens; low-memory devices load it when first needed instead.</summary>
        public const string CommonForLoading = "CommonForLoading";
        public const string AIDog = "AIDog";
        public const string QuestionGold = "QuestionGold";
    }
}
