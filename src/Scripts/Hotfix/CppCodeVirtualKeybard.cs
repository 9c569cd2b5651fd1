/*
 * A C++ course soft keyboard that adds nothing to CodeCommonVirtualKeyboard and passes its
 * arguments straight through.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// C++课 虚拟软键盘
    /// </summary>
    public class CppCodeVirtualKeybard : CodeCommonVirtualKeyboard
    {
        public CppCodeVirtualKeybard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
