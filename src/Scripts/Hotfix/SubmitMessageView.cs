using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A status line shown over the screen while work is submitted: a title, a detail line and
    /// whether it is still busy. Its "title" and "desc" children show the texts when present.
    /// </summary>
    public class SubmitMessageView : GComponent
    {
        public string Title { get; private set; } = string.Empty;
        public string Desc { get; private set; } = string.Empty;
        public bool IsBusy { get; private set; }

        public SubmitMessageView()
        {
            name = "submitMessageView";
        }

        public void UpdateStatus(string title, string desc, bool isBusy)
        {
            Title = title ?? string.Empty;
            Desc = desc ?? string.Empty;
            IsBusy = isBusy;
            var titleText = GetChild("title");
            if (titleText != null) titleText.text = Title;
            var descText = GetChild("desc");
            if (descText != null) descText.text = Desc;
        }
    }
}
