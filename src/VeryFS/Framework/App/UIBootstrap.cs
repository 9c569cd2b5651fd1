namespace VeryFS.Framework.App
{
    /// <summary>
    /// The boot screen (the app's loading cover) as a view: what it says and how far its bar is,
    /// kept by <see cref="AppModule"/> (BootProgressText, BootProgress).
    /// </summary>
    public class UIBootstrap
    {
        private UIBootstrap()
        {
        }

        /// <summary>The one boot screen.</summary>
        public static UIBootstrap Instance { get; } = new UIBootstrap();

        /// <summary>Shows <paramref name="text"/> on the boot screen (the bar stays where it is).</summary>
        public void SetText(string text)
        {
            AppModule.SetBootProgress(text, AppModule.BootProgress);
        }

        /// <summary>Moves the boot screen's bar to <paramref name="progress"/> (0 to 1; the text stays).</summary>
        public void SetProgress(float progress)
        {
            AppModule.SetBootProgress(AppModule.BootProgressText, progress);
        }
    }
}
