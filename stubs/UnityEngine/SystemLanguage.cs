// Stand-in for Unity's UnityEngine.SystemLanguage (the engine is not here): the user's system language.
namespace UnityEngine
{
    /// <summary>The language of the operating system.</summary>
    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Japanese = 22,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 43
    }
}
