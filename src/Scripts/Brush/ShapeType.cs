namespace Scripts.Brush
{
    /// <summary>The shape a <see cref="OperateType.Shape"/> operation draws.</summary>
    public enum ShapeType
    {
        None = 0,

        /// <summary>A free-hand curve along the track.</summary>
        Curve = 1,

        Line = 2,

        /// <summary>A dashed line with an arrow head.</summary>
        Dash = 3,

        Triangle = 4,

        Rectangle = 6,

        Ellipse = 7,

        /// <summary>A text box.</summary>
        Text = 8,
    }
}
