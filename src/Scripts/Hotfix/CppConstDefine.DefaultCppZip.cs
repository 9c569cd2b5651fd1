namespace Scripts.Hotfix
{
    public partial class CppConstDefine
    {
        /// <summary>The sample project that a new C++ project is copied from on the server.</summary>
        public static readonly string DefaultCppZipName = "defaultCpp.zip";
    }
}
