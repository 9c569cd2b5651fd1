namespace Scripts.Hotfix
{
    /// <summary>Python 软件版代码模板；复用通用层模板模型。</summary>
    public class PythonCodeTemplate : CodeCommonTemplate
    {
    }
}
