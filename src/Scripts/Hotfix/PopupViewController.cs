using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>A popup shown over an IDE view.</summary>
    public class PopupViewController
    {
        /// <summary>The popup's view name.</summary>
        public string ViewName;

        /// <summary>The popup.</summary>
        public UIPopup Popup;
    }
}
