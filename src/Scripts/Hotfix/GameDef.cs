namespace Scripts.Hotfix
{
    /// <summary>Definitions of the code games.</summary>
    public static class GameDef
    {
        /// <summary>How a code question uses a hardware board (CodeCommonInfo.hardwareMode).</summary>
        public static class HardwareMode
        {
            /// <summary>No hardware.</summary>
            public const int None = 0;

            /// <summary>The code is downloaded to the board and runs there.</summary>
            public const int HardwareDownloadRun = 2;
        }
    }
}
