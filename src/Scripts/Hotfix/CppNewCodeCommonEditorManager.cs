namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the C++ editor's current text. ReloadCode asks the controller's editor for it again;
    /// the editor's answer lands in userInput.
    /// </summary>
    public class CppNewCodeCommonEditorManager
    {
        private static CppNewCodeCommonEditorManager _instance;

        public static CppNewCodeCommonEditorManager Instance => _instance ??= new CppNewCodeCommonEditorManager();

        /// <summary>The code last read from the editor.</summary>
        public string userInput = string.Empty;

        /// <summary>Reads the editor's code again into userInput.</summary>
        public void ReloadCode()
        {
            var controller = PopupCppNewCodeIDEMediator.CppNewController;
            controller?.CallJsCodeCallback("GetEditorCode", string.Empty, code => userInput = code ?? string.Empty);
        }
    }
}
