using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The root of an IDE view: the popups shown over it.</summary>
    public class IdeViewRoot
    {
        /// <summary>The popups over the view, the top one last pushed.</summary>
        public Stack<PopupViewController> WindowPopupStack { get; } = new Stack<PopupViewController>();

        /// <summary>The prefab name of the view.</summary>
        public string PrefabName = "CppNewCodeView";

        public string ViewPrefabName()
        {
            return PrefabName;
        }
    }
}
