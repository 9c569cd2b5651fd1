// Stand-in for the block IDE's Hetu.IDE.PropertyIndex (the block IDE is not here): the built-in
// rows of a sprite's property panel.
namespace Hetu.IDE
{
    /// <summary>The built-in rows of a sprite's property panel.</summary>
    public enum PropertyIndex
    {
        Name,
        Locked,
        Visible,
        Scale,
        Pos,
        Rotation,
        Layer,
        Transparency,
        Tintcolor,
        AutoSizePivot,
        TargetAnchor,
    }
}
