namespace Scripts.Hotfix
{
    public partial class CppNewCodeCommonQuickInput
    {
        /// <summary>The app's state that the quick input was last told of.</summary>
        public AppStatus appStatus;

        /// <summary>Takes the app's state (in class, in the IDE, ...).</summary>
        public void OnAppStateChange(AppStatus status)
        {
            appStatus = status;
        }
    }
}
