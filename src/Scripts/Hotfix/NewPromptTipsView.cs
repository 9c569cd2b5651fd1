using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The prompt tips of the new class view, whose video tips list stands beside the tips view
    /// (a child of the class view) rather than inside it.
    /// </summary>
    public class NewPromptTipsView : PromptTipsView
    {
        public NewPromptTipsView(GComponent view, GList videoTipsList) : base(view, videoTipsList, null)
        {
        }
    }
}
