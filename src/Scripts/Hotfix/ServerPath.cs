namespace Scripts.Hotfix
{
    /// <summary>The server path the code IDE judges through; <see cref="WebCodeType"/> names it (e.g. CppConstDefine.WebCodeType).</summary>
    public static class ServerPath
    {
        public static string WebCodeType { get; set; } = string.Empty;
    }
}
