namespace Scripts.Hotfix
{
    /// <summary>Saves the screen for a log upload. Nothing is drawn here, so there is no screen to save.</summary>
    public class PlayerLogScreenShot
    {
        /// <summary>Saves the screen as <paramref name="gameId"/>'s picture; gives its path, empty when nothing was saved.</summary>
        public string UploadScreen(string gameId)
        {
            return string.Empty;
        }
    }
}
