namespace Scripts.Brush
{
    /// <summary>What a touch on the drawing board does; sent as a number in the live-room brush messages.</summary>
    public enum OperateType
    {
        /// <summary>Pointing only; nothing is drawn.</summary>
        Point = 0,

        /// <summary>A brush stroke (removed a few seconds after it ends).</summary>
        Brush = 1,

        /// <summary>A shape or a lasting stroke (see <see cref="ShapeType"/>).</summary>
        Shape = 2,

        /// <summary>Erases what the touch goes over.</summary>
        Eraser = 3,

        /// <summary>Clears the board.</summary>
        Clear = 4,

        /// <summary>Selects a drawn item.</summary>
        Select = 5,

        /// <summary>Takes back the last own item.</summary>
        Undo = 6,

        /// <summary>Deletes the selected item.</summary>
        Delete = 7,
    }
}
