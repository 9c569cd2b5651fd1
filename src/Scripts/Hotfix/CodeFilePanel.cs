using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The file panel of a code IDE screen: the title that shows the open file's name. Without
    /// a title field in the layout, a detached one keeps the name.
    /// </summary>
    public class CodeFilePanel
    {
        public CodeFilePanel(GComponent view)
        {
            GObject title = view?.GetChild("curFileTitle");
            curFileTitleTxt = title != null ? title.asTextField : null;
            if (curFileTitleTxt == null)
            {
                curFileTitleTxt = new GTextField();
            }
        }

        /// <summary>The open file's name.</summary>
        public GTextField curFileTitleTxt;
    }
}
