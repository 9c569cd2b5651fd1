namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's data part: built at registration with its view.</summary>
    public class CppNewCodeCommonIDEData
    {
        /// <summary>The C++ IDE view this part serves.</summary>
        public CppNewCodeViewController Controller { get; }

        public CppNewCodeCommonIDEData(CppNewCodeViewController controller)
        {
            Controller = controller;
        }
    }
}
