namespace Scripts.Hotfix
{
    /// <summary>
    /// The popup that asks before the Python hardware IDE closes; it is shown with the exit
    /// action, whether the lesson is skipped and whether this is a retry.
    /// </summary>
    public static class PopupPythonConfirmExitViewController
    {
        /// <summary>The popup's view name (package guessed after the other IDE popups).</summary>
        public const string ViewName = "PopupPythonConfirmExit.Morton";
    }
}
