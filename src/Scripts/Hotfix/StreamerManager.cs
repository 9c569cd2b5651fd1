namespace Scripts.Hotfix
{
    /// <summary>
    /// Mirrors the student's editor to a watching teacher: whether the mirror simulates the
    /// editor, which line is locked, and where the cursor stands.
    /// </summary>
    public class StreamerManager
    {
        public bool IsOpenSimulate;

        /// <summary>The locked line; -1 when none is.</summary>
        public int LockedLine { get; private set; } = -1;

        /// <summary>The last cursor sent.</summary>
        public ScratchMortonMonacoEditor.SetCursorModel Cursor { get; private set; }

        public void Lock(int line)
        {
            LockedLine = line;
        }

        public void Unlock()
        {
            LockedLine = -1;
        }

        public void SetCursor(ScratchMortonMonacoEditor.SetCursorModel cursor)
        {
            Cursor = cursor;
        }
    }
}
