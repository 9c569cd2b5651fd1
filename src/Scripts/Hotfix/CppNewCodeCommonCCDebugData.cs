using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's debug data: one for the app, bound to the IDE view that shows it.</summary>
    public class CppNewCodeCommonCCDebugData
    {
        private static CppNewCodeCommonCCDebugData _instance;

        public static CppNewCodeCommonCCDebugData GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CppNewCodeCommonCCDebugData();
            }
            return _instance;
        }

        public CppNewCodeViewController Controller { get; private set; }
        public GComponent RootView { get; private set; }

        /// <summary>Binds the debug data to an IDE view and its root component.</summary>
        public void Init(CppNewCodeViewController controller, GComponent rootView)
        {
            Controller = controller;
            RootView = rootView;
        }
    }
}
