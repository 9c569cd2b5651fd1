using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>Drives the turtle stage: its sprite map (the grid the turtle draws on) and redraws.</summary>
    public class TurtleStageController
    {
        /// <summary>The stage component.</summary>
        public GComponent Stage { get; }

        /// <summary>The grid that the turtle draws on.</summary>
        public TurtleSpriteMap SpriteMap { get; } = new TurtleSpriteMap();

        /// <summary>How redraws are done.</summary>
        public TurtleRedrawHelper RedrawHelper { get; } = new TurtleRedrawHelper();

        public TurtleStageController(GComponent stage)
        {
            Stage = stage;
        }

        /// <summary>Moves the stage.</summary>
        public void SetPosition(float x, float y)
        {
            if (Stage != null) Stage.SetXY(x, y);
        }
    }

    /// <summary>The turtle's pixel grid.</summary>
    public class TurtleSpriteMap
    {
        public int Width = 653;
        public int Height = 424;
        public int size;
        public int unitPx = 15;
        public ushort[,] PixelColorMask;
        public Vec2 middleVector;
        /// <summary>Whether the grid lines are drawn.</summary>
        public bool GridShown { get; private set; }
        /// <summary>How many times the map was redrawn.</summary>
        public int RedrawCount { get; private set; }

        public void redraw()
        {
            RedrawCount++;
        }

        public void DrawGrid()
        {
            GridShown = true;
        }
    }

    /// <summary>Whether the turtle redraws off the main frame.</summary>
    public class TurtleRedrawHelper
    {
        public bool IsAnsyc;
    }
}
