namespace Scripts.Hotfix
{
    /// <summary>
    /// Values of a code question's hardwareMode: how the learner's program reaches the board
    /// (0, the default, means no board).
    /// </summary>
    public static class HARDWARE_TYPE
    {
        /// <summary>The program runs in the app and drives the board live.</summary>
        public const int REALTIME = 1;

        /// <summary>The program is downloaded to the board and runs there.</summary>
        public const int DOWNLOAD = 2;
    }
}
