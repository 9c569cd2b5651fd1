namespace Scripts.Hotfix
{
    /// <summary>
    /// How a failed syntax analysis is shown in the terminal: with the coloured hint (None, the
    /// default), not at all (Empty), or as a plain hint with the error line (Normal).
    /// </summary>
    public enum PbdDisplayShowMode
    {
        None,
        Empty,
        Normal,
    }
}
