using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>The root of an IDE view: the popups shown over it.</summary>
    public class IdeViewRoot
    {
        /// <summary>Starts with the popups showing now (the view's own among them), bottom first.</summary>
        public IdeViewRoot()
        {
            for (int i = 0; i < GRoot.inst.numChildren; i++)
            {
                if (GRoot.inst.GetChildAt(i) is PopupWindow window && window.Popup != null && window.isShowing)
                {
                    WindowPopupStack.Push(new PopupViewController { ViewName = window.Popup.ViewName, Popup = window.Popup });
                }
            }
            UIPopup.OnPopupShow += OnPopupShow;
        }

        /// <summary>The popups over the view, the top one last pushed.</summary>
        public Stack<PopupViewController> WindowPopupStack { get; } = new Stack<PopupViewController>();

        /// <summary>The prefab name of the view.</summary>
        public string PrefabName = "CppNewCodeView";

        public string ViewPrefabName()
        {
            return PrefabName;
        }

        // A popup shown goes on top; one hidden leaves the stack.
        private void OnPopupShow(UIPopup popup, bool show)
        {
            List<PopupViewController> others = WindowPopupStack.Where(p => p.Popup != popup).Reverse().ToList();
            WindowPopupStack.Clear();
            foreach (PopupViewController other in others)
            {
                WindowPopupStack.Push(other);
            }
            if (show)
            {
                WindowPopupStack.Push(new PopupViewController { ViewName = popup.ViewName, Popup = popup });
            }
        }
    }
}
