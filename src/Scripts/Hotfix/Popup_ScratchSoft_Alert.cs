namespace Scripts.Hotfix
{
    /// <summary>The IDE's alert popup: shown with the text and the kind of IDE it comes from.</summary>
    public static class Popup_ScratchSoft_Alert
    {
        /// <summary>The popup's view name ("Resource.Package").</summary>
        public const string ResName = "Popup_ScratchSoft_Alert.Morton";

        /// <summary>The kind of IDE that shows the alert.</summary>
        public enum Type
        {
            Scratch,
            Python,
            Cpp,
        }
    }
}
