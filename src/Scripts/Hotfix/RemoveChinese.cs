namespace Scripts.Hotfix
{
    /// <summary>Cleans code typed with a Chinese keyboard before it is saved or run.</summary>
    public static class RemoveChinese
    {
        /// <summary>
        /// Turns Chinese punctuation and full-width characters into their ASCII forms (see
        /// <see cref="PythonSoftUtil.ReplaceChineseSymbol"/>); null or empty code comes back as is.
        /// </summary>
        public static string RemoveChineseCodes(string codes)
        {
            return PythonSoftUtil.ReplaceChineseSymbol(codes);
        }
    }
}
