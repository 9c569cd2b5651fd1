// Stand-in for FairyGUI's TweenPropType (the UI library is not here): which property of the target a tween sets.
namespace FairyGUI
{
    public enum TweenPropType
    {
        None,
        X,
        Y,
        Z,
        XY,
        Position,
        Width,
        Height,
        Size,
        ScaleX,
        ScaleY,
        Scale,
        Rotation,
        RotationX,
        RotationY,
        Alpha,
        Progress
    }
}
