namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's part that applies the page's requests: built at registration with its view.</summary>
    public class CppNewCodeCommonIDEWebApply
    {
        /// <summary>The C++ IDE view this part serves.</summary>
        public CppNewCodeViewController Controller { get; }

        public CppNewCodeCommonIDEWebApply(CppNewCodeViewController controller)
        {
            Controller = controller;
        }
    }
}
