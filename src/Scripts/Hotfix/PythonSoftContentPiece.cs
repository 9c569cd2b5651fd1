using FairyGUI;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    /// <summary>Python 软件版代码内容片段；复用通用层内容片段行为。</summary>
    public class PythonSoftContentPiece : CodeCommonPiece
    {
    }
}
