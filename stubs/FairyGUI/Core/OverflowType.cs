// Stand-in for FairyGUI's OverflowType (the UI library is not here): what a component does with content beyond its size.
namespace FairyGUI
{
    public enum OverflowType
    {
        Visible,
        Hidden,
        Scroll
    }
}
