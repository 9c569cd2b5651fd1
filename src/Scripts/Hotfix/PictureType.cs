namespace Scripts.Hotfix
{
    /// <summary>
    /// Kinds of picture the IDE's picture panel shows. The numbers follow the members' order
    /// (the server's own numbers are not known here).
    /// </summary>
    public enum PictureType
    {
        /// <summary>The result of a failed test run: printed error, test description, wrong count.</summary>
        TypeTest = 0,
    }
}
