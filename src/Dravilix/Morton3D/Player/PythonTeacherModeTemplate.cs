/*
 * Opens the Python IDE window in teacher mode with a new PythonCommonInfo, first showing the
 * common loading popup unless it is already visible.
 */
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Python教师模式
    /// </summary>
    public class PythonTeacherModeTemplate :ICodeCommonTeacherTemplate
    {
        public CodeCommonInfo commonInfo { get; set; }

        public PythonTeacherModeTemplate()
        {
            commonInfo = new PythonCommonInfo();
            commonInfo.isTeacherMode = true;
        }

        public async void ShowQuestionUI()
        {
            if (!PopupLoadingMediator.IsVisible)
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            // The common info is the window's only argument.
            VeryFacade.Instance.ShowWindowAsync("PopupPythonSoftIDE.PythonIDE", new object[] { commonInfo }, false);
        }

    }
}
