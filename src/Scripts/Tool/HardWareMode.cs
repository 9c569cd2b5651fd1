namespace Scripts.Tool
{
    /// <summary>
    /// A code question's hardwareMode as an enum (the same numbers as Scripts.Hotfix.HARDWARE_TYPE;
    /// 0 means no board).
    /// </summary>
    public enum HardWareMode
    {
        /// <summary>The program runs in the app and drives a connected board live.</summary>
        SoftwareWithHardwareConnect = 1,
    }
}
