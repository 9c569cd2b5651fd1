using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>A popup of the app's common kinds (answer result, input panel, source request).</summary>
    public class BasePopupViewController : UIPopup
    {
        public const string s_view_source_request = "PopupSourceRequest";
        public const string s_view_answer_result = "PopupAnswerResult";
        public const string s_view_input_panel = "PopupInputPanel";

        /// <summary>What the popup was opened for (e.g. "source_request").</summary>
        public string _jType;

        public BasePopupViewController(string viewName, PopupWindow window) : base(viewName, window)
        {
        }
    }
}
