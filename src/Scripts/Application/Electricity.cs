namespace Scripts.Application
{
    /// <summary>
    /// The battery levels a board reports, as <see cref="HardwareManager.Electricity"/> holds them
    /// (the screens compare that number with these values).
    /// </summary>
    public enum Electricity
    {
        /// <summary>No level reported yet.</summary>
        Unknown = 0,

        /// <summary>Good.</summary>
        Normal = 1,

        /// <summary>Middle.</summary>
        Low = 2,

        /// <summary>Too low to run a downloaded program fully.</summary>
        VeryLow = 3,
    }
}
