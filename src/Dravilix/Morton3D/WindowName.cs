namespace Dravilix.Morton3D
{
    /// <summary>
    /// View names of the course player's windows, as their mediators' [View] attributes give them.
    /// </summary>
    public static class WindowName
    {
        /// <summary>The upload result popup (PopupUploadResultMediator).</summary>
        public const string PopupUploadResultView = "PopupUploadResult.Morton";
    }
}
