namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's Scratch stage part: built at registration with its view.</summary>
    public class CppNewCodeCommonScratch
    {
        /// <summary>The C++ IDE view this part serves.</summary>
        public CppNewCodeViewController Controller { get; }

        public CppNewCodeCommonScratch(CppNewCodeViewController controller)
        {
            Controller = controller;
        }
    }
}
