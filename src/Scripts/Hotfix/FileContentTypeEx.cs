namespace Scripts.Hotfix
{
    /// <summary>The kind of a code file's content (its first byte). Values follow the natural order.</summary>
    public enum FileContentTypeEx
    {
        None,
        Python,
        FloatPython,
        Cpp,
    }
}
