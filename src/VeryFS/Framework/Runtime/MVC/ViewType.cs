namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>The kind of a view: a screen, a popup, or a popup in its own window.</summary>
    public enum ViewType
    {
        UI = 0,
        Popup = 1,
        PopupWindow = 2,
    }
}
