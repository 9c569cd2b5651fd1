// Stand-in for FairyGUI's VertAlignType (the UI library is not here): the vertical alignment of text or content.
namespace FairyGUI
{
    public enum VertAlignType
    {
        Top,
        Middle,
        Bottom
    }
}
