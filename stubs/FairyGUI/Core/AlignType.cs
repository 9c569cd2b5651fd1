// Stand-in for FairyGUI's AlignType (the UI library is not here): the horizontal alignment of text or content.
namespace FairyGUI
{
    public enum AlignType
    {
        Left,
        Center,
        Right
    }
}
