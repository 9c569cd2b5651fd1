namespace Scripts.Hotfix
{
    /// <summary>
    /// The values of <c>CodeCommonInfo.hardwareMode</c> (an int): no board, simulation on the
    /// stage, or download to the board (the hardware template sets 2 for "download", else 1).
    /// </summary>
    public static class HardwareMode
    {
        public const int none = 0;
        public const int simulation = 1;
        public const int download = 2;
    }
}
