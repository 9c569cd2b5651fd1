// Stand-in for FairyGUI's ScrollBarDisplayType (the UI library is not here): when a scroll pane shows its bars.
namespace FairyGUI
{
    public enum ScrollBarDisplayType
    {
        Default,
        Visible,
        Auto,
        Hidden
    }
}
