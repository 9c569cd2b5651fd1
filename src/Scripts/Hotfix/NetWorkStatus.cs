namespace Scripts.Hotfix
{
    /// <summary>
    /// Thresholds of the network quality the live player reports (the RTC engine's quality: 1
    /// excellent, 2 good, 3 poor, 4 bad and worse above).
    /// </summary>
    public enum NetWorkStatus
    {
        /// <summary>Good enough: this value and better show the good signal.</summary>
        Staff = 2,

        /// <summary>Poor: shows the middle signal.</summary>
        Warn = 3,

        /// <summary>Bad: this value and worse show the weak signal.</summary>
        Bad = 4,
    }
}
