/*
 * Python soft-version virtual keyboard that forwards its view controller and view component to the
 * shared keyboard base.
 */
using FairyGUI;


namespace Scripts.Hotfix
{
    /// <summary>Python 软件版虚拟键盘；复用通用层键盘行为。</summary>
    public class PythonIDESoftVirtualKeyboard : CodeCommonVirtualKeyboard
    {
        public PythonIDESoftVirtualKeyboard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
