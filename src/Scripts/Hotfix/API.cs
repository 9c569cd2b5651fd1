using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's view layer as the controller pieces reach it: API.View.GetPrefabLoader(),
    /// API.View.APP.UIModule, API.View.APP.UIApplicationSetting.
    /// </summary>
    public static class API
    {
        public static readonly ViewApi View = new ViewApi();

        /// <summary>The view layer: the sprite loader and the app's UI parts.</summary>
        public class ViewApi
        {
            public readonly AppApi APP = new AppApi();

            public PrefabLoader GetPrefabLoader()
            {
                return PrefabLoader.Instance;
            }
        }

        /// <summary>The app's UI module and UI settings.</summary>
        public class AppApi
        {
            public readonly AppUIModule UIModule = new AppUIModule();
            public readonly UIApplicationSetting UIApplicationSetting = new UIApplicationSetting();
        }

        /// <summary>The message box and the gold dialog of a question's screen.</summary>
        public class AppUIModule
        {
            /// <summary>Shows a message box (the framework's UIModule.MsgBox); the answer is the button pressed.</summary>
            public FSTask<int> MsgBox(string title, string desc)
            {
                return VeryFS.Framework.Runtime.UIModule.MsgBox(title, desc);
            }

            /// <summary>Pops the gold dialog of a question screen: its question-finish gold display.</summary>
            public FSTask HandlePopGoldDialog(IQuestionGold gold)
            {
                return gold == null ? FSTask.CompletedTask : gold.ShowQuestionFinish();
            }
        }

        /// <summary>UI settings of the app.</summary>
        public class UIApplicationSetting
        {
            /// <summary>
            /// From how many code errors the H5 help is shown. (The real number comes from the app's
            /// settings, not in this code; 3 is a guess.)
            /// </summary>
            public int CommonCodeH5ErrorCount { get; set; } = 3;

            /// <summary>Whether the H5 help shows for <paramref name="errorCount"/> errors of code in <paramref name="codeLang"/>.</summary>
            public bool IsCommonCodeH5ShowErrorCount(string codeLang, int errorCount)
            {
                return errorCount >= CommonCodeH5ErrorCount;
            }
        }
    }
}
