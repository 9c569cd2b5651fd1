using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Cpp规则标签
    /// </summary>
    public class CPPNewRegItem: CodeCommonRegItem
    {
    }
}
