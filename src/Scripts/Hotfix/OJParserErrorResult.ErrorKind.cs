namespace Scripts.Hotfix
{
    public partial class OJParserErrorResult
    {
        /// <summary>
        /// The kind of OJ error found while parsing (e.g. "SpaceOutput"); empty when the output
        /// held no error.
        /// </summary>
        public string Error = string.Empty;
    }
}
