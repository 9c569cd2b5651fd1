namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads the learner's raw code into its <see cref="RawCodeBook"/>.
    /// </summary>
    public class ExecutionController
    {
        public MotionBook RawCodeBook;

        /// <summary>Splits the code into lines (any line ending) and adds them to the book.</summary>
        public void HandleRawCode(string code)
        {
            if (RawCodeBook == null)
            {
                RawCodeBook = new MotionBook();
            }
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            RawCodeBook.Lines.AddRange(code.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
        }
    }
}
