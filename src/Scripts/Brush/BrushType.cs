namespace Scripts.Brush
{
    /// <summary>The pen a stroke is drawn with.</summary>
    public enum BrushType
    {
        /// <summary>A sketching pencil (points along the track).</summary>
        Pencil = 0,

        /// <summary>A plain line whose track is sent while it is drawn.</summary>
        Line = 1,

        /// <summary>The double-edged eraser pen.</summary>
        DoubleRetainer = 2,
    }
}
