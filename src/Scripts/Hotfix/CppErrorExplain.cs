namespace Scripts.Hotfix
{
    /// <summary>
    /// A local explanation of a C++ error: advice (may be empty) and the info line.
    /// </summary>
    public class CppErrorExplain
    {
        public string Adv;
        public string Info;
    }
}
