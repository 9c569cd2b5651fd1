namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>The layers of the home page's screens, bottom first.</summary>
    public enum LayerType
    {
        /// <summary>The home page and the screens in its tabs.</summary>
        HomeBase = 0,
    }
}
