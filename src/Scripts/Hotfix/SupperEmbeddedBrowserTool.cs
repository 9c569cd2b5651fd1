namespace Scripts.Hotfix
{
    /// <summary>Which web view kind is current, for the views that share the preloaded browsers.</summary>
    public static class SupperEmbeddedBrowserTool
    {
        /// <summary>The kind of web view last switched to the engine's own web view.</summary>
        public static CreateWebBroswrState CurrentUnityWebState { get; private set; } = CreateWebBroswrState.None;

        /// <summary>Marks the <paramref name="state"/> view as one that uses the engine's web view.</summary>
        public static void SwitchToHasUnityWeb(CreateWebBroswrState state)
        {
            CurrentUnityWebState = state;
        }
    }
}
