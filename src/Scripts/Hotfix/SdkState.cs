namespace Scripts.Hotfix
{
    /// <summary>
    /// Whether the app's native SDK (which serves homework papers and takes answers) is ready. A
    /// build without the native side has nothing to wait for, so it starts ready.
    /// </summary>
    public class SdkState
    {
        private bool _ready = true;

        public bool IsSdkStateReady()
        {
            return _ready;
        }

        /// <summary>Marks the SDK ready (after it started) or not (while it starts again).</summary>
        public void SetReady(bool ready)
        {
            _ready = ready;
        }
    }
}
