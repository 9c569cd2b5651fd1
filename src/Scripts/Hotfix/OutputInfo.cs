namespace Scripts.Hotfix
{
    /// <summary>
    /// One line of program output; isError marks error text.
    /// </summary>
    public class OutputInfo
    {
        public bool isError;
        public string txt;
    }
}
