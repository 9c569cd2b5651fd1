using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Cpp配置规则
    /// </summary>
    public class CPPNewRegConfig : CodeCommonRegConfig
    {
    }
}
