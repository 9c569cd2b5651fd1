namespace VeryFS.Framework.Runtime
{
    /// <summary>The buttons of a message box shown with a message alone.</summary>
    public enum MsgBoxButton
    {
        /// <summary>One confirm button.</summary>
        YES,
    }
}
