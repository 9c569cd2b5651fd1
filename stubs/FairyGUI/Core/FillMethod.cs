// Stand-in for FairyGUI's FillMethod (the UI library is not here): how an image is partly filled.
namespace FairyGUI
{
    public enum FillMethod
    {
        None,
        Horizontal,
        Vertical,
        Radial90,
        Radial180,
        Radial360
    }
}
