namespace Scripts.Hotfix
{
    /// <summary>How a code question shows the syntax analyser's failure in its output.</summary>
    public enum PbdDisplayShowMode
    {
        /// <summary>The failure with its exception name, coloured as an error.</summary>
        None = 0,

        /// <summary>Nothing is shown.</summary>
        Empty = 1,

        /// <summary>The failure with the offending code.</summary>
        Normal = 2,
    }
}
