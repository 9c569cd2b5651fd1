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
    }
}
