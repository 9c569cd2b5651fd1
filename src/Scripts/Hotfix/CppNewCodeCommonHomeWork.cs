namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's homework part: built at registration with its view.</summary>
    public class CppNewCodeCommonHomeWork
    {
        /// <summary>The C++ IDE view this part serves.</summary>
        public CppNewCodeViewController Controller { get; }

        public CppNewCodeCommonHomeWork(CppNewCodeViewController controller)
        {
            Controller = controller;
        }
    }
}
