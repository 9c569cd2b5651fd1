namespace Scripts.Hotfix
{
    /// <summary>The code editor of the IDE's web page, as the app talks to it.</summary>
    public class ScratchMortonMonacoEditor
    {
        /// <summary>Where the editor's cursor goes (row from 0, column from 1).</summary>
        public class SetCursorModel
        {
            public int row;
            public int column;
        }
    }
}
