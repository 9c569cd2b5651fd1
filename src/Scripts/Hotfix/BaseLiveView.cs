namespace Scripts.Hotfix
{
    /// <summary>
    /// Base of the live-room views: the one open now is <see cref="Instance"/> (null when none).
    /// </summary>
    public class BaseLiveView
    {
        /// <summary>The live view open now, or null.</summary>
        public static BaseLiveView Instance { get; protected set; }

        /// <summary>True while the view shows a show (director) panel.</summary>
        public bool IsShowExist { get; protected set; }
    }
}
