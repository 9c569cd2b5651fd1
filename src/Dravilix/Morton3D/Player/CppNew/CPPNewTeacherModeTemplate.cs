/*
 * Teacher-mode entry that builds a CPPNewCommonInfo flagged as teacher mode. ShowQuestionUI shows
 * a loading popup if none is visible, then opens the new C++ IDE window with that commonInfo.
 */
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.CppNew
{   
    //授课模式
    public class CppNewTeacherModeTemplate : ICodeCommonTeacherTemplate
    {
        public CodeCommonInfo commonInfo { get; set; }

        public CppNewTeacherModeTemplate()
        {
            commonInfo = new CPPNewCommonInfo();
            commonInfo.isTeacherMode = true;
        }
        public async void ShowQuestionUI()
        {
            //ui
            if (!PopupLoadingMediator.IsVisible)
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            // Sets the flag again before opening, because commonInfo has a public setter and may
            // have been replaced after construction.
            commonInfo.isTeacherMode = true;
            VeryFacade.Instance.ShowWindowAsync("PopupCppNewCodeIDE.CppNewIDE", new object[] { commonInfo }, false);
        }
    }
}
