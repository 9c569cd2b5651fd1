namespace Scripts.Hotfix
{
    /// <summary>The layout sizes that the code editor's page is given from outside (body debug area, gutter).</summary>
    public class ScratchExternalManager
    {
        public static readonly ScratchExternalManager Instance = new ScratchExternalManager();

        public int BodyDebugWidth { get; private set; }
        public int BodyDebugHeight { get; private set; }
        public int GutterWidth { get; private set; }

        public void SetBodyDebug(int width, int height)
        {
            BodyDebugWidth = width;
            BodyDebugHeight = height;
        }

        public void SetGutterWidth(int width)
        {
            GutterWidth = width;
        }
    }
}
