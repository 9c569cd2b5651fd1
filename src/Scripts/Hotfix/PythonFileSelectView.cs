using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The Python IDE's file chooser: one text row a file of the tree it shows, in tree order
    /// (folders first as they come).
    /// </summary>
    public class PythonFileSelectView : GComponent
    {
        /// <summary>The tree whose files are listed.</summary>
        public PythonFileNode Root;

        /// <summary>Lists the files of <see cref="Root"/> again.</summary>
        public void UpdateContent()
        {
            RemoveChildren();
            if (Root != null)
            {
                AddRows(Root);
            }
        }

        private void AddRows(PythonFileNode folder)
        {
            foreach (var child in folder.Children)
            {
                if (child.IsDirectory)
                {
                    AddRows(child);
                    continue;
                }
                var row = new GTextField();
                row.name = child.RelativePath;
                row.text = child.RelativePath;
                AddChild(row);
            }
        }
    }
}
