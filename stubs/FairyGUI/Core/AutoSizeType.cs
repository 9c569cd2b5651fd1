// Stand-in for FairyGUI's AutoSizeType (the UI library is not here): how a text field sizes itself to its text.
namespace FairyGUI
{
    public enum AutoSizeType
    {
        None,
        Both,
        Height,
        Shrink,
        Ellipsis
    }
}
