// Stand-in for Unity's UnityEngine.UI.GridLayoutGroup (the engine is not here): grid layout settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Lays children out in a grid (settings only; no layout pass runs).</summary>
    public class GridLayoutGroup : UIBehaviour
    {
        /// <summary>Which corner the first element goes in.</summary>
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        /// <summary>Along which axis elements are placed first.</summary>
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        /// <summary>What limits the grid's rows or columns.</summary>
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        public Corner startCorner { get; set; }

        public Axis startAxis { get; set; }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }
}
