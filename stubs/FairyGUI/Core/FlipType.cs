// Stand-in for FairyGUI's FlipType (the UI library is not here): how an image is flipped.
namespace FairyGUI
{
    public enum FlipType
    {
        None,
        Horizontal,
        Vertical,
        Both
    }
}
