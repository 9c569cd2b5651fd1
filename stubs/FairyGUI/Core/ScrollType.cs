// Stand-in for FairyGUI's ScrollType (the UI library is not here): the directions a scroll pane scrolls in.
namespace FairyGUI
{
    public enum ScrollType
    {
        Horizontal,
        Vertical,
        Both
    }
}
