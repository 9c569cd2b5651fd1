/*
 * Wraps a component from a named UI package as a window whose close button removes it from the
 * stage. The modal flag is only stored here. The component must contain a button child named
 * closeButton.
 */
using FairyGUI;


namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 窗口元素
    /// </summary>
    public class WindowElement : GUIElement
    {
        protected readonly bool _modal;
        protected readonly GComponent _contentPane;
        protected readonly GButton _closeButton;

        public WindowElement(string resName, string packageName, bool modal) : base(UIPackage.CreateObject(packageName, resName).asCom)
        {
            _modal = modal;
            _contentPane = go.asCom;
            _closeButton = _contentPane.GetChild("closeButton").asButton;
            // Clicking the close button calls the base RemoveFromStage, so the window needs no
            // separate close handler.
            _closeButton.onClick.Add(RemoveFromStage);
        }
    }

}
