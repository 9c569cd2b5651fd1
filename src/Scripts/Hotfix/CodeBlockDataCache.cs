namespace Scripts.Hotfix
{
    /// <summary>The last code an IDE screen looked at, with its SHA-256 (lower-case hex).</summary>
    public class CodeBlockDataCache
    {
        public string code;
        public string sha256;
    }
}
