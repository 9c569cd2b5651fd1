namespace Scripts.Hotfix
{
    /// <summary>
    /// The scenes the C++ IDE asks the judge in. The value goes in the requests' wait (seconds),
    /// where the judge run of CppNewCodeViewController.js.cs polls with 20.
    /// </summary>
    public static class CppOJScense
    {
        /// <summary>A run or submission judged from the IDE's OJ terminal.</summary>
        public const int CPP_OJ_LOCAL_JUDGE = 20;
    }
}
