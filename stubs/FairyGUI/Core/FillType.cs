// Stand-in for FairyGUI's FillType (the UI library is not here): how a loader fits its content.
namespace FairyGUI
{
    public enum FillType
    {
        None,
        Scale,
        ScaleMatchHeight,
        ScaleMatchWidth,
        ScaleFree,
        ScaleNoBorder
    }
}
