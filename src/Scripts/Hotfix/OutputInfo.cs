namespace Scripts.Hotfix
{
    /// <summary>
    /// One line of program output; isError marks error text.
    /// </summary>
    public class OutputInfo
    {
        public bool isError;
        public string txt;

        /// <summary>Drops the line's text once the terminal is cleared.</summary>
        public void Destroy()
        {
            txt = null;
        }
    }
}
