namespace Scripts.Hotfix
{
    /// <summary>The virtual (design) screen the app lays out on.</summary>
    public partial class VirtualConst
    {
        /// <summary>The design width in pixels (a guess: the common 1920 x 1080 design size).</summary>
        public const float VIRTUAL_WIDTH = 1920f;

        /// <summary>The design height in pixels.</summary>
        public const float VIRTUAL_HEIGHT = 1080f;
    }
}
