using FairyGUI;

namespace Scripts.Brush
{
    /// <summary>
    /// The drawing board: whether the local user is drawing, and the loader that shows the
    /// canvas over the live picture.
    /// </summary>
    public class DrawBoard
    {
        private static DrawBoard s_instance;

        private bool _drawing;

        /// <summary>The board.</summary>
        public static DrawBoard Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DrawBoard();
                }
                return s_instance;
            }
        }

        /// <summary>The loader the canvas is shown in.</summary>
        public GLoader RenderTarget { get; private set; }

        /// <summary>Whether the canvas is shown in the UI (the local user may draw).</summary>
        public bool FguiCanvasIsShow
        {
            get { return RenderTarget != null && RenderTarget.visible; }
            set
            {
                if (RenderTarget != null)
                {
                    RenderTarget.visible = value;
                }
            }
        }

        public void SetRenderTarget(GLoader loader)
        {
            RenderTarget = loader;
        }

        /// <summary>Starts drawing: touches on the board draw with the current tool.</summary>
        public void EnterDraw()
        {
            _drawing = true;
        }

        /// <summary>Stops drawing: touches go to the UI again.</summary>
        public void ExitDraw()
        {
            _drawing = false;
            DrawCanvas.Instance.CancelSelect(true);
        }

        public bool IsInDrawingState()
        {
            return _drawing;
        }
    }
}
