/*
 * A small-window Scratch-style soft keyboard for the C++ course that only forwards the view
 * controller and component to its base constructor.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// C++课 小窗口Scratch虚拟软键盘
    /// </summary>
    public class CppCodeWindowedScratchVirtualKeyboard : CodeCommonWindowedScratchVirtualKeyboard
    {
        public CppCodeWindowedScratchVirtualKeyboard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
