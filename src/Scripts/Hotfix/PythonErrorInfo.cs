using VeryFS.Framework.App;


namespace Scripts.Hotfix
{
    /// <summary>Python 软件版校验规则结果；复用通用层错误数据结构。</summary>
    public class PythonErrorInfo : CodeCommonErrorInfo
    {
    }
}
