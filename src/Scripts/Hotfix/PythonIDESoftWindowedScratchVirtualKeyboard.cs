/*
 * Python soft-version windowed keyboard; its constructor forwards the IDE view controller and view
 * component to the shared windowed base, adding nothing.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    /// <summary>Python 软件版窗口化键盘；复用通用层窗口化键盘行为。</summary>
    public class PythonIDESoftWindowedScratchVirtualKeyboard : CodeCommonWindowedScratchVirtualKeyboard
    {
        public PythonIDESoftWindowedScratchVirtualKeyboard(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
